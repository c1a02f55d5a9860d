/*
 * Identifies the sending library: a fixed name and the version of the assembly that contains
 * Library.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class Library
    {
        public const string DefaultLibraryName = "analytics-sourcetree-net";

        public Library()
        {
            var assembly = typeof(Library).Assembly;
            Name = DefaultLibraryName;
            Version = assembly.GetName().Version;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        [JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }
    }
}
