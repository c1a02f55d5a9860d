/*
 * Converts between a DateTime and a JSON integer counting milliseconds since the Unix epoch in
 * UTC.
 */
using System;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Atlassian.AnalyticsService.Client.Converters
{
    public class TimestampConverter : JsonConverter
    {
        private DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // For example, 1500 gives 1970-01-01 00:00:01.5 UTC.
            var milliseconds = long.Parse(reader.Value.ToString());
            return _epoch.AddMilliseconds(milliseconds);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that is not a DateTime writes nothing at all.
            if (!(value is DateTime dateTime))
            {
                return;
            }
            // Subtract compares ticks without looking at Kind, and the cast drops fractional
            // milliseconds, so 00:00:01.9 UTC becomes 1900.
            var milliseconds = (long) dateTime.Subtract(_epoch).TotalMilliseconds;
            var token = JToken.FromObject(milliseconds);
            token.WriteTo(writer);
        }
    }
}
