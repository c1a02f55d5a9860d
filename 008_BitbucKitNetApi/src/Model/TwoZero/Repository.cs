/*
 * Models a repository as read-only properties filled once through the constructor, which
 * Newtonsoft uses when reading JSON. Uuid and Links come from the base classes, and the rest are
 * assigned here. Every property is marked to be skipped when null on serialization, so a partly
 * filled Repository writes only the fields it has.
 */
using System;
using Newtonsoft.Json;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Bitbucket Repository entity
    /// </summary>
    public class Repository : AbstractLinkedBitbucketEntity
    {
        /// <summary>
        /// Property constructor. JsonConstructorAttribute marks it appropriately.
        /// </summary>
        /// <param name="uuid">GUID assigned to object or even null</param>
        [JsonConstructor]
        public Repository(Guid? uuid, string scm, bool? has_wiki, string description, string fork_policy, string name,
            string language, DateTime? created_on, string full_name, bool? has_issues, DateTime? updated_on, long? size,
            bool? is_private, Links links, Owner owner) : base(uuid, links)
        {
            // Parameter names keep the JSON keys' underscores, such as has_wiki, so they line up
            // with those keys when Newtonsoft binds constructor arguments by name.
            Scm = scm;
            HasWiki = has_wiki;
            Description = description;
            ForkPolicy = fork_policy;
            Name = name;
            Language = language;
            CreatedOn = created_on;
            FullName = full_name;
            HasIssues = has_issues;
            UpdatedOn = updated_on;
            Size = size;
            IsPrivate = is_private;
            Owner = owner;
        }

        [JsonProperty("scm", NullValueHandling = NullValueHandling.Ignore)]
        public string Scm { get; }

        /// <summary>
        /// Nullable, so a missing value stays null and is left out when written; with a plain bool,
        /// false would always be written.
        /// </summary>
        [JsonProperty("has_wiki", NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasWiki { get; }

        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; }

        [JsonProperty("fork_policy", NullValueHandling = NullValueHandling.Ignore)]
        public string ForkPolicy { get; }

        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; }

        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string Language { get; }

        [JsonProperty("created_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreatedOn { get; }

        [JsonProperty("updated_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? UpdatedOn { get; }

        [JsonProperty("full_name", NullValueHandling = NullValueHandling.Ignore)]
        public string FullName { get; }

        [JsonProperty("has_issues", NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasIssues { get; }

        /// <summary>
        /// A nullable long, so null means the field was absent, not that the size is zero.
        /// </summary>
        [JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
        public long? Size { get; }

        [JsonProperty("is_private", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsPrivate { get; }

        [JsonProperty("owner", NullValueHandling = NullValueHandling.Ignore)]
        public Owner Owner { get; }
    }
}
