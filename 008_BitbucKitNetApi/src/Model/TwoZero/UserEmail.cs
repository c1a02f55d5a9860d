/*
 * Holds one email address of a user, along with whether it is confirmed and whether it is primary.
 */
using Newtonsoft.Json;
using System;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Object representing users' emails in a UserProfile
    /// </summary>
    public class UserEmail
    {
        [JsonProperty("email",NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; }

        /// <summary>
        /// Non-nullable, so the null-skipping setting never applies and false is always written; a
        /// value missing from the input JSON reads as false.
        /// </summary>
        [JsonProperty("is_confirmed", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsConfirmed { get; }

        [JsonProperty("is_primary", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsPrimary { get; }

        public UserEmail(string email, bool isConfirmed, bool isPrimary)
        {
            Email = email;
            IsConfirmed = isConfirmed;
            IsPrimary = isPrimary;
        }
    }
}
