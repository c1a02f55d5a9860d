/*
 * Failure during the OAuth flow. Constructors forward to OAuthException, so HttpStatusCode is set
 * only by the three overloads that take a status code and is 0 otherwise.
 */
using System;
using System.Net;

namespace SourceTree.Exceptions
{
    public class OAuthAuthenticationFlowException : OAuthException
    {
        public OAuthAuthenticationFlowException(string message, HttpStatusCode statusCode) : base(message, statusCode)
        {
        }

        public OAuthAuthenticationFlowException(string message, string details, HttpStatusCode statusCode) : base(
            message, details, statusCode)
        {
        }


        public OAuthAuthenticationFlowException(string message, string details, HttpStatusCode statusCode,
            Exception inner) : base(message, details, statusCode, inner)
        {
        }

        public OAuthAuthenticationFlowException(string message, string details) : base(message, details)
        {
        }

        public OAuthAuthenticationFlowException(string message, string details, Exception inner) : base(message, details,
            inner)
        {
        }
    }
}
