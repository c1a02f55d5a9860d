/*
 * Immutable model of the version, display name, build number and build date, filled by Json.NET
 * through its constructor.
 */
using System;
using BitbucKitServer.Net.Api.Utils;
using Newtonsoft.Json;
using NuGet;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class ApplicationProperties
    {
        public ApplicationProperties(SemanticVersion version, string displayName, long buildNumber, DateTime buildDate)
        {
            Version = version;
            DisplayName = displayName;
            BuildNumber = buildNumber;
            BuildDate = buildDate;
        }

        [JsonProperty("version")]
        public SemanticVersion Version { get; }

        [JsonProperty("displayName")]
        public string DisplayName { get; }

        [JsonProperty("buildNumber")]
        public long BuildNumber { get; }

        /// <summary>
        /// buildDate arrives as a millisecond count since the Unix epoch, and TimestampConverter
        /// turns it into a UTC DateTime.
        /// </summary>
        [JsonProperty("buildDate")]
        [JsonConverter(typeof(TimestampConverter))]
        public DateTime BuildDate { get; }
    }
}
