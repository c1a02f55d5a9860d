/*
 * Models a user profile with read-only fields filled by the constructor, plus uuid and links
 * handled by the base class. Every attributed property is dropped from output when null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Bitbucket User Profile
    /// </summary>
    public class UserProfile : AbstractLinkedBitbucketEntity
    {
        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; }

        [JsonProperty("website", NullValueHandling = NullValueHandling.Ignore)]
        public string Website { get; }

        [JsonProperty("display_name", NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; }

        /// <summary>
        /// Nullable, so an absent date stays null and is left out when written.
        /// </summary>
        [JsonProperty("created_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreatedOn { get; }

        [JsonProperty("location", NullValueHandling = NullValueHandling.Ignore)]
        public string Location { get; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; }

        /// <summary>
        /// Has no JsonProperty attribute and is not set by the constructor, so it stays null until
        /// a caller or the serializer assigns it through the public setter.
        /// </summary>
        public List<string> Emails { get; set; }
    
        public UserProfile(Guid? uuid, string username, string website, string displayName, DateTime? createdOn, string location, string type, Links links) : base(uuid, links)
        {
            Username = username;
            Website = website;
            DisplayName = displayName;
            CreatedOn = createdOn;
            Location = location;
            Type = type;
        }

    }

}
