/*
 * Immutable project model deserialized through its constructor, with id and links inherited from
 * AbstractObject.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class Project : AbstractObject
    {
        /// <summary>
        /// The parameter attributes bind the JSON keys public and link, which don't match the
        /// parameter names, and the nullable bools stay null when a key is absent.
        /// </summary>
        public Project(string key, string name, string description, [JsonProperty("public")] bool? isPublic, string type, bool? isPersonal,
            Links links, [JsonProperty("link")] Dictionary<string, object> legacyLinks) : base(links, legacyLinks)
        {
            Key = key;
            Name = name;
            Description = description;
            IsPublic = isPublic;
            Type = type;
            IsPersonal = isPersonal;
        }

        [JsonProperty("key")]
        public string Key { get; }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("description")]
        public string Description { get; }

        /// <summary>
        /// Because public is a C# keyword, the property is named IsPublic and mapped back to the
        /// public key.
        /// </summary>
        [JsonProperty("public")]
        public bool? IsPublic { get; }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("isPersonal")]
        public bool? IsPersonal { get; }
    }
}
