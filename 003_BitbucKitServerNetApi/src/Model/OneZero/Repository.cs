/*
 * Immutable repository model, deserialized through its constructor and also buildable in code with
 * only the fields a caller needs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class Repository : AbstractObject
    {
        /// <summary>
        /// Every parameter defaults to null, so new Repository(name: "x") leaves links and
        /// legacyLinks null and IsLegacy false. Attributes on public, link and cloneUrl bind JSON
        /// keys that differ from the parameter names, while the other parameters bind by name.
        /// </summary>
        public Repository(string slug = null, string name = null, string scmId = null, string state = null, string statusMessage = null,
            bool? forkable = null, Project project = null, [JsonProperty("public")] bool? isPublic = null, Links links = null, [JsonProperty("link")] Dictionary<string, object> legacyLinks = null,
            [JsonProperty("cloneUrl")] string legacyCloneUrl = null, string description = null) : base(links, legacyLinks)
        {
            Slug = slug;
            Name = name;
            ScmId = scmId;
            State = state;
            StatusMessage = statusMessage;
            Forkable = forkable;
            Project = project;
            IsPublic = isPublic;
            LegacyCloneUrl = legacyCloneUrl;
            Description = description;
        }

        [JsonProperty("slug")]
        public string Slug { get; }

        [JsonProperty("name")]
        public string Name { get; }

        [JsonProperty("scmId")]
        public string ScmId { get; }

        [JsonProperty("state")]
        public string State { get; }

        [JsonProperty("statusMessage")]
        public string StatusMessage { get; }

        [JsonProperty("forkable")]
        public bool? Forkable { get; }

        [JsonProperty("project")]
        public Project Project { get; }

        [JsonProperty("public")]
        public bool? IsPublic { get; }

        /// <summary>
        /// Read from the top-level cloneUrl key, separate from the clone links held under
        /// Links.Clone.
        /// </summary>
        [JsonProperty("cloneUrl")]
        public string LegacyCloneUrl { get; }

        [JsonProperty("description")]
        public string Description { get; }
    }
}
