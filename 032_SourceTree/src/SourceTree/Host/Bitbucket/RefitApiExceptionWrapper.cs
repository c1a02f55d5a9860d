using System;
using System.Net;
using Refit;
using SourceTree.Exceptions;

namespace SourceTree.Host.Bitbucket
{
    public class RefitApiExceptionWrapper : IRestApiImplementationExceptionWrapper
	{
		/// <summary>
		/// When the body is empty or whitespace, only InnerException is set: StatusCode stays at
		/// its default of zero and ErrorMessage stays null.
		/// </summary>
		public RefitApiExceptionWrapper(ApiException apiException)
		{
			InnerException = apiException;

			string content = apiException.Content;

			if (string.IsNullOrWhiteSpace(content))
			{
				return;
			}

			StatusCode = apiException.StatusCode;

			// Throws if the body is not JSON, or if it parses to a JSON value that cannot be
			// indexed by "error".
			dynamic response = Newtonsoft.Json.JsonConvert.DeserializeObject(content);
			if (response["error"] != null)
			{
				ErrorMessage = response["error"]["message"];
			}
		}

		public string ErrorMessage { get; }
		public string ErrorDetails { get; }
		public HttpStatusCode StatusCode { get; }
		public string RemoteDocumentationUrl { get; }
		public Exception InnerException { get; }
		public Tuple<string, Func<bool>> RemedialCommand
		{
			get
			{
				return null;
			}
		}
	}
}
