/*
 * Client environment sent with every batch. The constructor fills it from the current culture, the
 * local time zone and a default Library.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using Atlassian.AnalyticsService.Client.Converters;
using Newtonsoft.Json;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class Context
    {
        public Context()
        {
            Library = new Library();
            Locale = CultureInfo.CurrentCulture;
            Timezone = TimeZoneInfo.Local;
            // ProductHeaderValue formats this as "name/version", taken from Library.
            UserAgent = new ProductHeaderValue(Library.Name, Library.Version.ToString()).ToString();
        }

        [JsonProperty("userAgent")]
        public string UserAgent { get; set; }

        [JsonProperty("library")]
        public Library Library { get; set; }

        [JsonProperty("locale")]
        public CultureInfo Locale { get; set; }

        /// <summary>
        /// Written as an IANA zone id, or left out when the zone has no mapping.
        /// </summary>
        [JsonProperty("timezone")]
        [JsonConverter(typeof(IanaTimezoneConverter))]
        public TimeZoneInfo Timezone { get; set; }
    }
}
