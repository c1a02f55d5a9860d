/*
 * Turns any exception thrown while posting into an ErrorResponse. Refit ApiExceptions keep their
 * HTTP status and any body, read as a BatchResponse. Any other exception becomes status -1 with
 * its message as the reason.
 */
using System;
using System.Net.Http;
using System.Text;
using Atlassian.AnalyticsService.Client.Model;
using Refit;

namespace Atlassian.AnalyticsService.Client.Utils
{
    public class ErrorResponseHelper
    {
        public static ErrorResponse GetErrorResponse(Exception ex)
        {
            if (ex is ApiException apiException)
            {
                var reason = GetReason(apiException);
                if (apiException.HasContent)
                {
                    // Parses the error body as a BatchResponse so the server's validation errors
                    // reach the caller.
                    var batchResponse = apiException.GetContentAs<BatchResponse>();
                    return new ErrorResponse((int) apiException.StatusCode, reason, batchResponse);
                }
                else
                {
                    return new ErrorResponse((int) apiException.StatusCode, reason);
                }
            }
            else
            {
                return new ErrorResponse(ex.Message);
            }
        }

        /// <summary>
        /// Joins Message and ReasonPhrase with one space, skipping blank parts. Message "A" and
        /// ReasonPhrase "B" give "A B". When only one is non-blank, it is returned alone; when both
        /// are blank, the result is empty.
        /// </summary>
        private static string GetReason(ApiException apiEx)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(apiEx.Message))
            {
                sb.Append(apiEx.Message);
            }
            if (!string.IsNullOrWhiteSpace(apiEx.ReasonPhrase))
            {
                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }
                sb.Append(apiEx.ReasonPhrase);
            }
            return sb.ToString();
        }

        public static bool IsApiException(Exception exception)
        {
            return exception is ApiException;
        }
    }
}
