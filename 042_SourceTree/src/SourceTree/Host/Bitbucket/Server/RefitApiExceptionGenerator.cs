/*
 * Turns exceptions from Refit REST calls into the RestApiException family. An ApiException is
 * wrapped in a RefitApiExceptionWrapper, which supplies the status code and parsed body message,
 * and the result type is chosen from those. Any other exception goes to the base
 * GenerateFromBaseException. CanRetry always returns false, whatever the exception or account.
 */
using System;

using Refit;

using SourceTree.Exceptions;
using SourceTree.Model;

#nullable enable
#pragma warning disable CS8618, CS8625
#pragma warning disable CS8600

namespace SourceTree.Host.Bitbucket.Server
{
    public class RefitApiExceptionGenerator : AbstractRestApiExceptionGenerator
    {
        /// <summary>
        /// The status checks come before the body check. A 401 whose body text is BAD CREDENTIALS
        /// therefore becomes a ConnectivityException, not a RestApiAuthException.
        /// </summary>
        private RestApiException? GenerateFromApiException(string message, ApiException apiException)
        {
            var bitbucketApiException = new RefitApiExceptionWrapper(apiException);
            if (System.Net.HttpStatusCode.NotFound.Equals(apiException.StatusCode))
            {
                var errorMessageString = string.Format("{0} : The URL '{1}' returned code '{2}'.", message, apiException.Uri, apiException.StatusCode);
                return new ConnectivityException(errorMessageString, bitbucketApiException);
            }
            else if (System.Net.HttpStatusCode.Unauthorized.Equals(apiException.StatusCode))
            {
                var errorMessageString = string.Format("{0} : You do not have permission to access URL '{1}' please check the user credentials associated with this account. The request returned with status code '{2}'.", message, apiException.Uri, apiException.StatusCode);
                return new ConnectivityException(errorMessageString, bitbucketApiException);
            }
            else if ("BAD CREDENTIALS".Equals(bitbucketApiException.ErrorMessage))
            {
                // The comparison is exact and case-sensitive, and a null ErrorMessage never
                // matches.
                return new RestApiAuthException(message + ": The user credentials need updating", bitbucketApiException);
            }
            else
            {
                // Every other case, such as a 403 or 500, ends here with this fixed text. The
                // parsed details stay reachable through the wrapper.
                return new RestApiException("Failed to list groupings for user", bitbucketApiException);
            }
        }

        public override RestApiException GenerateException(string message, Exception exception, IAccount account)
        {
            // IsAssignableFrom also accepts subclasses of ApiException, so the as-cast below never
            // yields null. A null exception makes GetType throw.
            if (typeof(ApiException).IsAssignableFrom(exception.GetType()))
            {
                return GenerateFromApiException(message, exception as ApiException);
            }

            return GenerateFromBaseException(message, exception, account);
        }

        public override bool CanRetry(Exception exception, IAccount account)
        {
            return false;
        }
    }
}
