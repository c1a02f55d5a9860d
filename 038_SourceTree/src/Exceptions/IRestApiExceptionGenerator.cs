/*
 * Declares how a failed REST call for an account becomes a RestApiException, and whether to retry
 * it.
 */
namespace SourceTree.Exceptions
{
    using System;
    using Model;

    public interface IRestApiExceptionGenerator
    {
        RestApiException GenerateException(
            string message,
            Exception exception,
            IAccount account);

        bool CanRetry(Exception exception, IAccount account);
    }
}
