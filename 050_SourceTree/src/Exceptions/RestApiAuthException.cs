/*
 * REST authentication failure. Constructors forward to RestApiException, with Wrapper set only by
 * the two overloads that take one.
 */
using System;

namespace SourceTree.Exceptions
{
    public class RestApiAuthException : RestApiException
    {
        public RestApiAuthException(string message) : base(message)
        {
        }

        public RestApiAuthException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Details comes with the inner exception, while Advice stays null.
        /// </summary>
        public RestApiAuthException(string message, string details, Exception inner) : base(message, details, inner)
        {
        }

        public RestApiAuthException(string message, string details) : base(message, details)
        {
        }

        public RestApiAuthException(string message, IRestApiImplementationExceptionWrapper wrapper) : base(message,
            wrapper)
        {
        }

        public RestApiAuthException(string message, IRestApiImplementationExceptionWrapper wrapper, Exception inner) :
            base(message,
                wrapper, inner)
        {
        }
    }
}
