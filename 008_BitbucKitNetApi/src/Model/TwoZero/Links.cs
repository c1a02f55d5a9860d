/*
 * An immutable set of named links attached to repositories, user profiles and owners. Each one is
 * a single Link, except Clone, which is an array.
 */
using Newtonsoft.Json;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// Contains properly typed links. Used in entities not just top-level entities.
    /// </summary>
    public class Links
    {
        /// <summary>
        /// No JsonProperty attributes are present, so the serializer's default naming applies to
        /// these properties and to the parameter names.
        /// </summary>
        public Links(Link watchers, Link commits, Link self, Link html, Link avatar, Link forks, Link pullrequests, Link[] clone)
        {
            Watchers = watchers;
            Commits = commits;
            Self = self;
            Html = html;
            Avatar = avatar;
            Forks = forks;
            PullRequests = pullrequests;
            Clone = clone;
        }

        public Link Watchers { get; }
        public Link Commits { get; }
        public Link Self { get; }
        public Link Html { get; }
        public Link Avatar { get; }
        public Link Forks { get; }
        public Link PullRequests { get; }
        public Link[] Clone { get; }
        
    }
}
