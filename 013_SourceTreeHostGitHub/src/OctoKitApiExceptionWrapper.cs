/*
 * Adapts an Octokit ApiException to the application's REST error wrapper. It copies the HTTP
 * status code, the API error message and the documentation URL. ErrorDetails is always empty and
 * no remedial command is offered.
 */
using System;
using System.Net;

using Octokit;

using SourceTree.Exceptions;

namespace SourceTree.Host.GitHub
{
	public class OctoKitApiExceptionWrapper : IRestApiImplementationExceptionWrapper
	{
		public OctoKitApiExceptionWrapper(ApiException apiException)
		{
			this.InnerException = apiException;
			this.ErrorDetails = string.Empty;

			this.StatusCode = apiException.StatusCode;
			// Reads through apiException.ApiError, so the exception must carry an ApiError object.
			this.ErrorMessage = apiException.ApiError.Message;
			this.RemoteDocumentationUrl = apiException.ApiError.DocumentationUrl;
		}

		public string ErrorMessage { get; }

		public string ErrorDetails { get; }

		public HttpStatusCode StatusCode { get; }

		public string RemoteDocumentationUrl { get; }

		public Exception InnerException { get; }
		public Tuple<string, Func<bool>> RemedialCommand => null;
	}
}
