/*
 * Data format failure for a REST call. Constructors map one-to-one onto RestApiException, so each
 * instance is logged when built. Wrapper is set only by the overloads that receive one.
 */
using System;

namespace SourceTree.Exceptions
{
    public class DataFormatException : RestApiException
    {
        public DataFormatException(string message) : base(message)
        {
        }

        public DataFormatException(string message, Exception inner) : base(message, inner)
        {
        }

        public DataFormatException(string message, IRestApiImplementationExceptionWrapper wrapper) : base(message,
            wrapper)
        {
        }

        public DataFormatException(string message, string details,
            IRestApiImplementationExceptionWrapper wrapper) : base(message, details, wrapper)
        {
        }

        public DataFormatException(string message, string details, string advice,
            IRestApiImplementationExceptionWrapper wrapper) : base(message, details, advice, wrapper)
        {
        }

        public DataFormatException(string message, IRestApiImplementationExceptionWrapper wrapper, Exception inner) :
            base(message,
                wrapper,
                inner)
        {
        }
    }
}
