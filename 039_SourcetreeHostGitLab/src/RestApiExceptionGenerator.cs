/*
 * Turns failures from GitLab REST calls into RestApiException objects. Every exception, whatever
 * its type, goes through GenerateFromBaseException, and the account argument is ignored. CanRetry
 * reports false for every input, so no request is ever retried through this generator.
 */
using System;
using GitLabApiClient;
using SourceTree.Exceptions;
using SourceTree.Model;

namespace Sourcetree.Host.GitLab
{
    public class RestApiExceptionGenerator : IRestApiExceptionGenerator
    {
        public RestApiException GenerateException(string message, Exception exception, IAccount account)
        {
            return GenerateFromBaseException(message, exception);
        }

        public bool CanRetry(Exception exception, IAccount account)
        {
            return false;
        }


        #region RestApiException Generation
        /// <summary>
        /// The message becomes the RestApiException message, while the original exception travels
        /// inside a BaseExceptionWrapper.
        /// </summary>
        private RestApiException GenerateFromBaseException(string message, Exception exception)
        {
            var implementationException = new BaseExceptionWrapper(exception);
            return new RestApiException(message, implementationException);

        }

        private RestApiException GenerateFromApiException(string message, GitLabException gitlabException)
        { 
            var implementationException = new GitLabExceptionWrapper(gitlabException);

            if ("Bad Credentials".Equals(implementationException.ErrorMessage, StringComparison.InvariantCultureIgnoreCase))
            {
                return new RestApiAuthException($"{message}: The user credentials need updating", implementationException);
            }
            return new RestApiException(message, implementationException);
        }
        #endregion
    }
}
