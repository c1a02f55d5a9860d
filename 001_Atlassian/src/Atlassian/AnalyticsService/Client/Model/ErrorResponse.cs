/*
 * Error details handed to callers: HTTP status, reason text and any parsed body.
 */
using Refit;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class ErrorResponse 
    {
        public ErrorResponse(int statusCode, string reason, BatchResponse response)
        {
            StatusCode = statusCode;
            Reason = reason;
            Response = response;
        }

        public ErrorResponse(int statusCode, string reason) : this(statusCode, reason, null)
        {
        }
        
        /// <summary>
        /// Uses -1 as the status code when there is no HTTP response; Response stays null.
        /// </summary>
        public ErrorResponse(string reason) : this(-1, reason)
        {
        }

        public BatchResponse Response { get; }

        public string Reason { get; }

        public int StatusCode { get; }
    }
}
