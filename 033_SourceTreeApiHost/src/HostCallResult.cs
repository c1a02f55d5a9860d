/*
 * Wraps a host call's value with a success flag, HTTP status, message and any exception, all fixed
 * once constructed.
 */
using System;
using System.Net;

namespace SourceTree.Api.Host
{
    public class HostCallResult<T>
    {
        /// <summary>
        /// Success shorthand: status OK, empty message, no exception.
        /// </summary>
        public HostCallResult(T result)
        {
            this.Result = result;
            this.Success = true;
            this.HttpStatusCode = HttpStatusCode.OK;
            this.Message = string.Empty;
        }

        /// <summary>
        /// The flags are stored as given, with no check that success and status agree.
        /// </summary>
        public HostCallResult(T result, bool success, HttpStatusCode statusCode, Exception ex, string msg)
        {
            this.Result = result;
            this.Success = success;
            this.Message = msg;
            this.HttpStatusCode = statusCode;
            this.UnderlyingException = ex;
        }

        public T Result { get; }

        public bool Success { get; }

        public Exception UnderlyingException { get; }

        public string Message { get; }

        public HttpStatusCode HttpStatusCode { get; }
    }
}
