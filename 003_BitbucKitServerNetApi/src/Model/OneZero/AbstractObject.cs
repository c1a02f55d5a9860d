/*
 * Base for deserialized objects holding either the links object or the older link map; IsLegacy is
 * true whenever that map is non-null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public abstract class AbstractObject
    {
        public AbstractObject(Links links, Dictionary<string, object> legacyLinks)
        {
            Links = links;
            LegacyLinks = legacyLinks;
        }

        [JsonProperty("links")]
        public Links Links { get; }

        [JsonProperty("link")]
        public Dictionary<string, object> LegacyLinks { get; }

        /// <summary>
        /// The attribute lets Json.NET set this private setter.
        /// </summary>
        [JsonProperty("id")]
        public int? Id { get; private set; }

        [JsonIgnore]
        public bool IsLegacy => LegacyLinks != null;
    }
}
