/*
 * Request body: the events, serialized under "batch", plus a send time and one Context shared by
 * all events.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class Batch
    {
        [JsonProperty("batch")]
        public List<Event> Events { get; set; }

        [JsonProperty("sentAt")]
        public DateTime SentAt { get; set; }

        [JsonProperty("context")]
        public Context Context { get; set; }
    }
}
