/*
 * Turns exceptions from GitHub REST calls into RestApiException objects. An Octokit ApiException,
 * or a subclass, gets the Octokit wrapper; anything else, including null, gets the base wrapper. A
 * "Bad Credentials" message becomes a RestApiAuthException. Retrying is never offered.
 */
using System;

using SourceTree.Exceptions;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;

namespace SourceTree.Host.GitHub
{
	public class RestApiExceptionGenerator : IRestApiExceptionGenerator
	{
		#region Public Methods

		public RestApiException GenerateException(string message, Exception exception, IAccount account)
		{
			// IsAssignableFrom also matches subclasses of ApiException.
			if( exception != null && typeof(Octokit.ApiException).IsAssignableFrom(exception.GetType()))
			{
				return GenerateFromApiException(message, exception as Octokit.ApiException);
			}

			return GenerateFromBaseException(message, exception);
		}

		public bool CanRetry(Exception exception, IAccount account)
		{
			return false;
		}

		#endregion

		#region Private Methods

		private RestApiException GenerateFromBaseException(string message, Exception exception)
		{
			var exceptionWrapper = new BaseExceptionWrapper(exception);
			return new RestApiException(message, exceptionWrapper);
		}

		private RestApiException GenerateFromApiException(string message, Octokit.ApiException apiException)
		{
			var exceptionWrapper = new OctoKitApiExceptionWrapper(apiException);

			// The match is case-insensitive and must cover the whole message. The result gets a
			// suffix asking for updated credentials.
			if( "Bad Credentials".Equals(exceptionWrapper.ErrorMessage, StringComparison.InvariantCultureIgnoreCase) )
			{
				return new RestApiAuthException(message + ": The user credentials need updating", exceptionWrapper);
			}

			return new RestApiException(message, exceptionWrapper);
		}

		#endregion
	}
}
