/*
 * One analytics event. A new event gets a fresh MessageId and the local creation time, and neither
 * can be changed by callers afterward. Its JSON "userId" is derived from two ignored properties
 * that the caller sets.
 */
using System;
using Atlassian.AnalyticsService.Client.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Atlassian.AnalyticsService.Client.Model
{
    public class Event
    {
        public Event()
        {
            MessageId = Guid.NewGuid();
            Timestamp = DateTime.Now;
        }

        [JsonProperty("messageId")]
        public Guid MessageId { get; private set; }

        [JsonProperty("anonymousId")]
        public Guid AnonymousId { get; set; }

        [JsonProperty("userId")]
        public string UserId
        {
            get
            {
                // A GUID takes priority, so if both are set, the email hash is never sent.
                if (UserIdGuid != null)
                {
                    return UserIdGuid.ToString();
                }
                else if(!string.IsNullOrWhiteSpace(UserIdEmailHash))
                {
                    return UserIdEmailHash;
                }
                // Returns null when neither is set, so the default null handling leaves "userId"
                // out.
                return null;
            }
            private set
            {
                // Newtonsoft can use this private setter during deserialization because of
                // JsonProperty. A parseable GUID string fills UserIdGuid, and any other non-blank
                // text fills UserIdEmailHash. Null or blank input changes nothing.
                if (Guid.TryParse(value, out var guid))
                {
                    UserIdGuid = guid;
                }
                else if(!string.IsNullOrWhiteSpace(value))
                {
                    UserIdEmailHash = value;
                }
            }
        }

        [JsonIgnore]
        public Guid? UserIdGuid { get; set; }

        [JsonIgnore]
        public string UserIdEmailHash { get; set; }

        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; private set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EventType Type { get; set; }

        [JsonProperty("event")]
        public string EventId { get; set; }

        [JsonProperty("properties")]
        public Properties Properties { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
