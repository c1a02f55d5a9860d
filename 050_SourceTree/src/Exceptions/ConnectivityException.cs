/*
 * Connectivity failure for a REST call. Each constructor passes through to the RestApiException
 * overload of the same shape. Wrapper is set only by the overloads that take one, and Details and
 * Advice only where they are supplied.
 */
using System;

namespace SourceTree.Exceptions
{
    public class ConnectivityException : RestApiException
    {
        public ConnectivityException(string message) : base(message)
        {
        }

        public ConnectivityException(string message, Exception inner) : base(message, inner)
        {
        }

        public ConnectivityException(string message, IRestApiImplementationExceptionWrapper wrapper) : base(message,
            wrapper)
        {
        }

        public ConnectivityException(string message, string details,
            IRestApiImplementationExceptionWrapper wrapper) : base(message, details, wrapper)
        {
        }

        public ConnectivityException(string message, string details, string advice,
            IRestApiImplementationExceptionWrapper wrapper) :
            base(message, details, advice, wrapper)
        {
        }

        /// <summary>
        /// The only overload here with a remedial command, which is stored as
        /// RemoteHostException.RemedialCommand.
        /// </summary>
        public ConnectivityException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand, IRestApiImplementationExceptionWrapper wrapper) :
            base(message, details, advice, remedialCommand, wrapper)
        {
        }

        /// <summary>
        /// Wrapper plus inner exception, while Details and Advice stay null.
        /// </summary>
        public ConnectivityException(string message, IRestApiImplementationExceptionWrapper wrapper, Exception inner) :
            base(message,
                wrapper,
                inner)
        {
        }
    }
}
