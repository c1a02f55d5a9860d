/*
 * Turns a caught exception into a RestApiException that carries the caller's message, with the
 * original exception inside a BaseExceptionWrapper. CanRetry always returns false, so no failure
 * is offered for retry.
 */
using System;
using SourceTree.Exceptions;
using SourceTree.Model;


namespace Sourcetree.Host.Msft.TeamServices
{
    // There is no specific Microsoft exception wrapper.
    // It has worded them in a more generic way.
    public class RestApiExceptionGenerator : IRestApiExceptionGenerator
    {
        public RestApiException GenerateException(string message, Exception exception, IAccount account)
        {
            return GenerateFromBaseException(message, exception, account);
        }

        public bool CanRetry(Exception exception, IAccount account)
        {
            return false;
        }

        private RestApiException GenerateFromBaseException(string message, Exception exception, IAccount account)
        {
            BaseExceptionWrapper baseExceptionWrapper = new BaseExceptionWrapper(exception);

            return new RestApiException(message, baseExceptionWrapper);
        }
    }
}
