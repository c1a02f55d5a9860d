/*
 * OAuth authentication failure. Every constructor forwards to the OAuthException overload of the
 * same shape. HttpStatusCode is set only by the four overloads that take a status code and
 * otherwise stays default(HttpStatusCode), 0. Details, Advice and RemedialCommand come from
 * RemoteHostException.
 */
using System;
using System.Net;

namespace SourceTree.Exceptions
{
    public class OAuthAuthenticationException : OAuthException
    {
        public OAuthAuthenticationException(string message, HttpStatusCode statusCode) :
            base(message, statusCode)
        {
        }

        public OAuthAuthenticationException(string message, HttpStatusCode statusCode, Exception inner) : base(message,
            statusCode, inner)
        {
        }

        public OAuthAuthenticationException(string message, string details, HttpStatusCode statusCode) :
            base(message, details, statusCode)
        {
        }

        public OAuthAuthenticationException(string message, string details, HttpStatusCode statusCode, Exception inner) :
            base(message, details, statusCode, inner)
        {
        }

        /// <summary>
        /// No status code is passed, so HttpStatusCode reads 0.
        /// </summary>
        public OAuthAuthenticationException(string message, string details, Exception inner) : base(message, details,
            inner)
        {
        }

        public OAuthAuthenticationException(string message, string details) : base(message, details)
        {
        }

        public OAuthAuthenticationException(string message, string details, string advice) : base(message, details,
            advice)
        {
        }

        /// <summary>
        /// The remedial command is a string paired with a Func&lt;bool&gt;, stored by
        /// RemoteHostException.
        /// </summary>
        public OAuthAuthenticationException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand) : base(message, details, advice, remedialCommand)
        {
        }

        public OAuthAuthenticationException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand, Exception inner) :
            base(message, details, advice, remedialCommand, inner)
        {
        }

        public OAuthAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
