/*
 * Event details serialized under "properties". Platform defaults to "windows", and the other
 * fields start empty. TemporaryValidator requires Action and ActionSubject for track events.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class Properties
    {
        public const string DefaultPlatform = "windows";
        
        public Properties()
        {
            Platform = DefaultPlatform;
        }

        [JsonProperty("userIdType")]
        public string UserIdType { get; set; }

        [JsonProperty("tenantIdType")]
        public string TenantIdType { get; set; }

        [JsonProperty("eventType")]
        public string EventType { get; set; }

        /// <summary>
        /// Written as the EnumMember string, such as "prod", and not as a number.
        /// </summary>
        [JsonProperty("env")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EnvType Env { get; set; }

        [JsonProperty("product")]
        public string Product { get; set; }

        [JsonProperty("origin")]
        public string Origin { get; set; }

        /// <summary>
        /// Written as a dotted version string through VersionConverter.
        /// </summary>
        [JsonProperty("version")]
        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("actionSubject")]
        public string ActionSubject { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
