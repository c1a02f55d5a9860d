/*
 * Authentication failure for basic auth. Each constructor forwards unchanged to
 * RemoteHostException, so every instance is logged when built, and Details and Advice follow the
 * overload used.
 */
using System;

namespace SourceTree.Exceptions
{
    public class BasicAuthAuthenticationException : RemoteHostException
    {
        public BasicAuthAuthenticationException(string message) : base(message)
        {
        }

        public BasicAuthAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }

        public BasicAuthAuthenticationException(string message, string details, Exception inner) : base(message, details, inner)
        {
        }

        public BasicAuthAuthenticationException(string message, string details) : base(message, details)
        {
        }

        public BasicAuthAuthenticationException(string message, string details, string advice) : base(message, details, advice)
        {
        }
    }
}
