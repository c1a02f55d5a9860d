/*
 * Server reply, whether it succeeded or failed. Error bodies are read into this type by
 * ErrorResponseHelper, so the success fields and the error fields may each be absent.
 */
using System;
using System.Collections.Generic;
using Atlassian.AnalyticsService.Client.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class BatchResponse 
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("validationErrors")]
        public Dictionary<string, string> ValidationErrors { get; set; }

        /// <summary>
        /// Read from epoch milliseconds by TimestampConverter, not from a date string.
        /// </summary>
        [JsonProperty("timestamp")]
        [JsonConverter(typeof(TimestampConverter))]
        public DateTime Timestamp { get; set; }
        
        [JsonProperty("status")]
        public int Status { get; set; }

        
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("exception")]
        public string Exception { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("path")]
        public Uri Path { get; set; }
    }
}
