/*
 * REST failure that can carry an IRestApiImplementationExceptionWrapper on top of
 * RemoteHostException's message, details, advice and remedial command. Like its base, each
 * instance is logged when constructed.
 */
using System;

namespace SourceTree.Exceptions
{
    public class RestApiException : RemoteHostException
    {
        public RestApiException(string message) : base(message)
        {
        }

        public RestApiException(string message, Exception inner) : base(message, inner)
        {
        }

        public RestApiException(string message, string details, Exception inner) : base(message, details, inner)
        {
        }

        public RestApiException(string message, string details) : base(message, details)
        {
        }

        /// <summary>
        /// Wrapper overloads store it after the base constructor runs; the other overloads leave
        /// Wrapper null.
        /// </summary>
        public RestApiException(string message, IRestApiImplementationExceptionWrapper wrapper) : base(message)
        {
            Wrapper = wrapper;
        }

        public RestApiException(string message, string details,
            IRestApiImplementationExceptionWrapper wrapper) : base(message, details)
        {
            Wrapper = wrapper;
        }

        public RestApiException(string message, string details, string advice,
            IRestApiImplementationExceptionWrapper wrapper) : base(message, details, advice)
        {
            Wrapper = wrapper;
        }

        public RestApiException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand, IRestApiImplementationExceptionWrapper wrapper) : base(message,
            details, advice, remedialCommand)
        {
            Wrapper = wrapper;
        }

        /// <summary>
        /// The inner exception goes to the base, and Details stays null.
        /// </summary>
        public RestApiException(string message, IRestApiImplementationExceptionWrapper wrapper, Exception inner) :
            base(message, inner)
        {
            Wrapper = wrapper;
        }

        /// <summary>
        /// BaseExceptionWrapper reads RemedialCommand through this type when it wraps a
        /// RestApiException.
        /// </summary>
        public IRestApiImplementationExceptionWrapper Wrapper { get; }
    }
}
