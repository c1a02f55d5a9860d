using System;
using System.Linq;
using Newtonsoft.Json;
using TimeZoneConverter;

namespace Atlassian.AnalyticsService.Client.Converters
{
    /// <summary>
    /// CanConvert checks for DateTime, but the converter is only used through the attribute on a
    /// TimeZoneInfo property.
    /// </summary>
    public class IanaTimezoneConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Accepts Windows or IANA ids and throws on unknown or null values.
            return TZConvert.GetTimeZoneInfo(reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is TimeZoneInfo tz))
            {
                throw new JsonSerializationException($"value {value} is not an instance of {typeof(TimeZoneInfo)}");
            }

            try
            {
                // Throws for zones that have no IANA mapping; then nothing is written.
                // Off Windows the zone's id is already an IANA id.
                var iana = TZConvert.KnownIanaTimeZoneNames.Contains(tz.Id) ? tz.Id : TZConvert.WindowsToIana(tz.Id);
                writer.WriteValue(iana);
            }
            catch (Exception)
            {
                // do nothing as the serializer ignores null values by default
            }
        }
    }
}
