/*
 * Authentication failure for API-token auth. Each constructor forwards unchanged to
 * RemoteHostException, so every instance is logged when built, and Details and Advice follow the
 * chosen overload.
 */
using System;

namespace SourceTree.Exceptions
{
    public class APITokenAuthAuthenticationException : RemoteHostException
    {
        public APITokenAuthAuthenticationException(string message) : base(message)
        {
        }

        public APITokenAuthAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }

        public APITokenAuthAuthenticationException(string message, string details, Exception inner) : base(message, details, inner)
        {
        }

        public APITokenAuthAuthenticationException(string message, string details) : base(message, details)
        {
        }

        public APITokenAuthAuthenticationException(string message, string details, string advice) : base(message, details, advice)
        {
        }
    }
}
