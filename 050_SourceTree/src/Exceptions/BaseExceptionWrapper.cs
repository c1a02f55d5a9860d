/*
 * Adapts any exception to IRestApiImplementationExceptionWrapper. The constructor builds
 * ErrorMessage from an optional prefix plus ExceptionHelper's details, and takes the help link
 * from the exception. It turns the exception's Data pairs into ErrorDetails. The remedial command
 * is read from the wrapped exception when that is a RestApiException.
 */
using System;
using System.Net;
using System.Text;
using SourceTree.Utils;

namespace SourceTree.Exceptions
{
    public class BaseExceptionWrapper : IRestApiImplementationExceptionWrapper
    {
        public BaseExceptionWrapper(Exception exception) : this(null, exception)
        {
        }

        /// <summary>
        /// exception must not be null, since HelpLink and Data are read from it directly.
        /// </summary>
        public BaseExceptionWrapper(string message, Exception exception)
        {
            InnerException = exception;
            // A null or whitespace-only message counts as absent; otherwise it heads ErrorMessage
            // on its own line.
            if (!string.IsNullOrWhiteSpace(message))
            {
                ErrorMessage = message + Environment.NewLine + ExceptionHelper.GetErrorDetails(InnerException);
            }
            else
            {
                ErrorMessage = ExceptionHelper.GetErrorDetails(InnerException);
            }

            RemoteDocumentationUrl = exception.HelpLink;

            // Create error details based on key and value pairs from Exception Data property
            var ed = new StringBuilder();

            if (exception.Data != null)
            {
                foreach (var key in exception.Data.Keys)
                {
                    // Each Data entry becomes one line; for example, key "repo" with value 5 gives
                    // "[repo]=[5]".
                    ed.AppendLine($"[{key}]=[{exception.Data[key]}]");
                }
            }

            ErrorDetails = ed.ToString();
        }

        public string ErrorMessage { get; }

        public string ErrorDetails { get; }

        /// <summary>
        /// Never assigned in this class, so it stays default(HttpStatusCode), which is 0.
        /// </summary>
        public HttpStatusCode StatusCode { get; }

        public string RemoteDocumentationUrl { get; }

        public Exception InnerException { get; }

        public Tuple<string, Func<bool>> RemedialCommand =>
            (InnerException as RestApiException)?.RemedialCommand;
    }
}
