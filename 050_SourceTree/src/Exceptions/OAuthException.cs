/*
 * Base for OAuth failures, adding an HTTP status code to RemoteHostException's message, details,
 * advice and remedial command. Only the four constructors that take a statusCode assign
 * HttpStatusCode. The others leave it at default(HttpStatusCode), 0, so callers cannot tell an
 * unset code from one passed as 0.
 */
using System;
using System.Net;

namespace SourceTree.Exceptions
{
    public class OAuthException : RemoteHostException
    {
        public OAuthException(string message, HttpStatusCode statusCode) : base(message)
        {
            HttpStatusCode = statusCode;
        }

        public OAuthException(string message, HttpStatusCode statusCode, Exception inner) : base(message, inner)
        {
            HttpStatusCode = statusCode;
        }

        public OAuthException(string message, string details, HttpStatusCode statusCode) : base(message, details)
        {
            HttpStatusCode = statusCode;
        }

        /// <summary>
        /// Details and inner go to the base first, and the status code is stored after it.
        /// </summary>
        public OAuthException(string message, string details, HttpStatusCode statusCode, Exception inner) : base(
            message, details, inner)
        {
            HttpStatusCode = statusCode;
        }

        /// <summary>
        /// No status code is passed, so HttpStatusCode stays 0.
        /// </summary>
        public OAuthException(string message, string details, Exception inner) : base(message, details, inner)
        {
        }

        public OAuthException(string message, string details) : base(message, details)
        {
        }

        public OAuthException(string message, string details, string advice) : base(message, details, advice)
        {
        }

        public OAuthException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand) : base(message, details, advice, remedialCommand)
        {
        }

        public OAuthException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand, Exception inner) : base(message, details, advice, remedialCommand,
            inner)
        {
        }

        public OAuthException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Read-only and set only in the constructors above.
        /// </summary>
        public HttpStatusCode HttpStatusCode { get; }
    }
}
