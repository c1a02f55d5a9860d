/*
 * Immutable user model built by Json.NET through its constructor; it has no links and no
 * AbstractObject base.
 */
using Newtonsoft.Json;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class User
    {
        /// <summary>
        /// Id and Active aren't nullable, so absent keys give 0 and false.
        /// </summary>
        public User(int id, string name, string emailAddress, string displayName, bool active, string slug, string type)
        {
            Id = id;
            Name = name;
            EmailAddress = emailAddress;
            DisplayName = displayName;
            Active = active;
            Slug = slug;
            Type = type;
        }

        /// <summary>
        /// Without an attribute this is written as Name, but reading name still binds
        /// case-insensitively.
        /// </summary>
        public string Name { get; }

        [JsonProperty("displayName")]
        public string DisplayName { get; }

        [JsonProperty("slug")]
        public string Slug { get; }

        [JsonProperty("active")]
        public bool Active { get; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; }

        [JsonProperty("type")]
        public string Type { get; }

        [JsonProperty("id")]
        public int Id { get; }
    }

}
