/*
 * Turns failures from Refit-based REST calls into the application's RestApiException types, and
 * decides whether a failed call may be retried. GenerateException sends ApiException instances to
 * the Refit-specific path and any other exception to the base class. CanRetry and the 401 path
 * both look for an expired access token. On a match they find the authentication manager whose
 * scheme equals the account's credential scheme and delete the account's stored secret. CanRetry
 * then reports true, while the 401 path attaches a command that prompts for a fresh secret. The
 * class is exported both under the interface and under a named contract.
 */
using System;
using System.Net;
using SourceTree.Exceptions;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using SourceTree.Model;
using SourceTree.Web;
using Microsoft.Extensions.Logging;
using System.Linq;
using SourceTree.Accounts;
using Refit;
using SourceTree.Logging;
using SourceTree.Localisation;
using Newtonsoft.Json.Linq;

namespace SourceTree.Host.Bitbucket
{
    [Export(typeof(IRestApiExceptionGenerator))]
    [Export("BitbucketRefitApiExceptionGenerator",typeof(IRestApiExceptionGenerator))]
    public class RefitApiExceptionGenerator : AbstractRestApiExceptionGenerator
	{
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RefitApiExceptionGenerator));

        [ImportingConstructor]
		public RefitApiExceptionGenerator([ImportMany] IEnumerable<IRemoteHostAuthenticationManager> remoteHostAuthenticationManagers)
        {
            Require.ArgumentNotNull(() => remoteHostAuthenticationManagers);
            RemoteHostAuthenticationManagers = remoteHostAuthenticationManagers;
        }

        /// <summary>
        /// Shared by CanRetry and the 401 path; if no manager matches the account's scheme, both
        /// give up on expired tokens.
        /// </summary>
        private IEnumerable<IRemoteHostAuthenticationManager> RemoteHostAuthenticationManagers { get; }

        public override RestApiException GenerateException(string message, Exception exception, IAccount account)
		{
			if (exception is ApiException)
			{
				return GenerateFromApiException(message, exception as ApiException, account);
			}

			return GenerateFromBaseException(message, exception, account);
		}

        public override bool CanRetry(Exception exception, IAccount account)
        {
            // Starts from the exception text; for an ApiException this is replaced by the message
            // parsed from the response body.
            string errorMessage = exception.Message;

            if (exception is ApiException apiException)
            {
                errorMessage = GetErrorMessage(apiException);
            }

            // Retry is considered only for token expiry: either known expiry text compared
            // ignoring case, or any message containing "access token expired" in any case.
            if (!("Access token expired. Use your refresh token to obtain a new access token.".Equals(errorMessage, System.StringComparison.OrdinalIgnoreCase) ||
                "OAuth2 access token expired. Use your refresh token to obtain a new access token.".Equals(errorMessage, System.StringComparison.OrdinalIgnoreCase) ||
                errorMessage.ToLowerInvariant().Contains("access token expired")))
            {
                Logger.LogInformation(exception.Message, exception);

                return false;
            }

            var authScheme = account.Credentials.AuthenticationScheme;
            var authenticationManager = RemoteHostAuthenticationManagers
                .FirstOrDefault(m => (m.AuthenticationScheme).Equals(authScheme));

            if (authenticationManager == null)
            {
                Logger.LogError("Unable to locate authenticationmanager for {0}",authScheme.Description);

                return false;
            }

            // Side effect: the stored secret is deleted before true is returned, so CanRetry is
            // not a read-only check.
            authenticationManager.DeleteSecret(account);
            return true;
        }

        /// <summary>
        /// Returns the body's error.message when the body is JSON, for example
        /// {"error":{"message":"Bad"}} gives "Bad". A blank body falls back to the exception
        /// message, or null if that is blank too. Any failure while parsing or reading gives the
        /// fixed text "Unable to parse response", which is never blank.
        /// </summary>
        private string GetErrorMessage(ApiException apiException)
        {
            var errorMessage = apiException.Content;
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                if (!string.IsNullOrWhiteSpace(apiException.Message))
                {
                    return apiException.Message;
                }
                return null;
            }

            try
            {
                var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(apiException.Content);
                return jsonObject["error"]["message"].Value<string>();
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to parse error message from JSON [{0}]", apiException.Content);
                return "Unable to parse response";
            }
        }

        private RestApiException GenerateFromApiException(string message, ApiException apiException, IAccount account)
        {

            Tuple<string, Func<bool>> remedialCommand = null;
            var innerExceptionWrapper = new RefitApiExceptionWrapper(apiException);

            var errorMessage = GetErrorMessage(apiException);

            // Reached only when the body and the exception message are both blank; the details are
            // then built from the URI, status code and content.
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                errorMessage = string.Format(Messages.RestErrorDetailsFormat,
                    apiException.Uri, apiException.StatusCode, apiException.Content);
            }

	        if (HttpStatusCode.NotFound.Equals(apiException.StatusCode))
	        {
	            return new ConnectivityException(message, errorMessage,innerExceptionWrapper);
	        }

	        if (HttpStatusCode.Unauthorized.Equals(apiException.StatusCode))
	        {
	            string advice = Messages.AuthErrorAdvice;

	            // Unlike CanRetry, this is an exact, case-sensitive match against the message the
	            // wrapper parsed from the body; only this one expiry text adds the refresh
	            // command.
	            if ("Access token expired. Use your refresh token to obtain a new access token.".Equals(innerExceptionWrapper.ErrorMessage))
	            {
	                advice = Messages.OAuthUnableToFindSecretAdvice;

	                var authScheme = account.Credentials.AuthenticationScheme;
	                var authenticationManager = RemoteHostAuthenticationManagers
	                    .FirstOrDefault(m => (m.AuthenticationScheme).Equals(authScheme));

	                if (authenticationManager == null)
	                {
	                    Logger.LogError("Unable to locate authenticationmanager for {0}",authScheme.Description);

	                    // With no matching manager, the result has neither advice nor remedial
	                    // command.
	                    return new ConnectivityException(message, errorMessage, innerExceptionWrapper);
	                }

	                authenticationManager.DeleteSecret(account);
	                // The button label names the scheme; the command blocks on the asynchronous
	                // prompt with no cancellation and returns its boolean result.
	                remedialCommand = new Tuple<string, Func<bool>>
	                    (
	                        string.Format(Labels.RefreshAuthenticationSecretButtonLabelFormat,
	                            authScheme.Description),
	                        () => System.Threading.Tasks.Task.Run(async () => await authenticationManager.PromptToRefreshSecretAsync(account,System.Threading.CancellationToken.None)).Result
	                    );
	            }
	            // For 401 the details show only the URI and status, not the parsed message; advice
	            // stays AuthErrorAdvice and the command stays null unless the expiry branch ran.
	            return new ConnectivityException(message,
	                string.Format(Messages.RestPermissionErrorDetailsFormat, apiException.Uri, apiException.StatusCode),
	                advice,
	                remedialCommand,
	                innerExceptionWrapper);
	        }

	        // Every status other than 404 and 401 becomes a plain RestApiException.
	        return new RestApiException(message, errorMessage, innerExceptionWrapper);
		}
	}
}
