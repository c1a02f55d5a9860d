/*
 * Json.NET converter between Unix-epoch millisecond counts and DateTime values, applied per
 * property such as ApplicationProperties.BuildDate.
 */
using Newtonsoft.Json;
using System;

namespace BitbucKitServer.Net.Api.Utils
{
    public class TimestampConverter : JsonConverter
    {
        private DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Parses the token's text as Int64 milliseconds and adds them to the UTC epoch, so
            // 1500 gives 1970-01-01 00:00:01.5 UTC.
            var timestampMs = Int64.Parse(reader.Value.ToString());
            //converting epoch time (milliseconds since 1970) to DateTime in C#
            return _epoch.AddMilliseconds(timestampMs);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that isn't a DateTime writes nothing. Otherwise the cast truncates
            // fractional milliseconds, so 1.7 ms past the epoch writes 1.
            DateTime? date = value as DateTime?;
            if (date == null) return;
            //converting DateTime to epoch time (milliseconds since 1970) in C#
            var millis = (long) (date.Value.Subtract(_epoch)).TotalMilliseconds;
            var o = Newtonsoft.Json.Linq.JToken.FromObject(millis);
            o.WriteTo(writer);
        }
    }
}
