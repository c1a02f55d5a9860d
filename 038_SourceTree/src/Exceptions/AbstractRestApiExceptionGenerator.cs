/*
 * Turns REST failures into exceptions. Subclasses define the final conversion and the retry
 * policy, and can delegate to GenerateFromBaseException. That helper dispatches on the exception's
 * runtime type. HTTP request and JSON reader failures end in a thrown ConnectivityException or
 * DataFormatException, each with a localized label, localized advice and the original exception
 * wrapped in BaseExceptionWrapper. Any other exception comes back as a returned RestApiException.
 */
namespace SourceTree.Exceptions
{
    using System;
    using System.Net.Http;
    using Localisation;
    using Model;
    using Newtonsoft.Json;

    public abstract class AbstractRestApiExceptionGenerator : IRestApiExceptionGenerator
    {
        public abstract RestApiException GenerateException(
            string message,
            Exception exception,
            IAccount account);

        public abstract bool CanRetry(Exception exception, IAccount account);

        protected RestApiException GenerateFromBaseException(string message, Exception exception, IAccount account)
        {
            // IsAssignableFrom on the runtime type also matches subclasses, so derived exceptions
            // take this branch. Exception must not be null, since GetType is called on it.
            if (typeof(HttpRequestException).IsAssignableFrom(exception.GetType()))
            {
                return this.GenerateFromHttpRequestException(message, exception as HttpRequestException, account);
            }

            if (typeof(JsonReaderException).IsAssignableFrom(exception.GetType()))
            {
                return this.GenerateFromJsonReaderException(message, exception as JsonReaderException, account);
            }

            return new RestApiException(message, exception);
        }

        private RestApiException GenerateFromJsonReaderException(
            string message,
            JsonReaderException jsonReaderException,
            IAccount account)
        {
            var formatException =
                new BaseExceptionWrapper(Messages.RemoteHostDataFormatErrorDetails, jsonReaderException);
            var advice = Messages.RestDataErrorAdvice;

            // This method throws instead of returning, so for JSON reader failures
            // GenerateFromBaseException propagates a DataFormatException rather than handing back
            // a value.
            throw new DataFormatException(message, Labels.RemoteHostDataFormatError, advice, formatException);
        }

        private RestApiException GenerateFromHttpRequestException(
            string message,
            HttpRequestException httpRequestExceptionxception,
            IAccount account)
        {
            var formatException = new BaseExceptionWrapper(httpRequestExceptionxception);
            var advice = Messages.RestConnectivityErrorAdvice;

            // This is also thrown rather than returned. Unlike the JSON case, the wrapper is built
            // from the exception alone, with no extra details message.
            throw new ConnectivityException(
                message,
                Labels.RemoteHostConnectivityError,
                advice,
                formatException);
        }
    }
}
