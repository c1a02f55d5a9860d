using System;
using System.Net;
using Refit;
using SourceTree.Exceptions;

namespace SourceTree.Host.Bitbucket
{
    public class RefitApiExceptionWrapper : IRestApiImplementationExceptionWrapper
	{
		/// <summary>
		/// When the body is empty or whitespace, only InnerException and StatusCode are set:
		/// ErrorMessage stays null.
		/// </summary>
		public RefitApiExceptionWrapper(ApiException apiException)
		{
			InnerException = apiException;
			StatusCode = apiException.StatusCode;

			string content = apiException.Content;

			if (string.IsNullOrWhiteSpace(content))
			{
				return;
			}

			// If the body is not JSON, or parses to a JSON value that cannot be indexed by
			// "error", ErrorMessage stays null.
			try
			{
				dynamic response = Newtonsoft.Json.JsonConvert.DeserializeObject(content);
				if (response["error"] != null)
				{
					ErrorMessage = response["error"]["message"];
				}
			}
			catch (Exception)
			{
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
