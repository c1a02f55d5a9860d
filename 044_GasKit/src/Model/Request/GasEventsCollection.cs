/*
 * Wraps events under an "events" JSON key, copying the sequence once into a read-only list; null
 * input throws.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace GasKit.Model.Request
{
    public class GasEventsCollection
    {
        public GasEventsCollection(IEnumerable<GasEvent> events)
        {
            Events = events.ToList().AsReadOnly();
        }

        [JsonProperty("events")]
        public IEnumerable<GasEvent> Events { get; }
    }
}
