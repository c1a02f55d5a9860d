/*
 * The owner embedded in a Repository: a uuid plus a username, display name and links, all
 * read-only.
 */
using Newtonsoft.Json;
using System;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Owner object embedded in Repository object
    /// </summary>
    public class Owner : AbstractBitbucketEntity
    {
        /// <summary>
        /// Takes a non-nullable Guid, so an Owner built here always has a Uuid, even though the
        /// base property is nullable.
        /// </summary>
        public Owner(Guid uuid, string username, string display_name, Links links) : base(uuid)
        {
            Username = username;
            DisplayName = display_name;
            Links = links;
        }
        public string Username { get; }
        public string DisplayName { get; }        
        public Links Links { get; }
    }
}
