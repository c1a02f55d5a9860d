/*
 * Authentication failure for personal access token auth. Each constructor forwards unchanged to
 * RemoteHostException, so every instance is logged when built, and Details and Advice follow the
 * overload used.
 */
using System;

namespace SourceTree.Exceptions
{
    public class PATAuthAuthenticationException : RemoteHostException
    {
        public PATAuthAuthenticationException(string message) : base(message)
        {
        }

        public PATAuthAuthenticationException(string message, Exception inner) : base(message, inner)
        {
        }

        public PATAuthAuthenticationException(string message, string details, Exception inner) : base(message, details,
            inner)
        {
        }

        public PATAuthAuthenticationException(string message, string details) : base(message, details)
        {
        }

        public PATAuthAuthenticationException(string message, string details, string advice) : base(message, details,
            advice)
        {
        }
    }
}
