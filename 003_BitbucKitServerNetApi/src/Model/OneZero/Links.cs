/*
 * Immutable set of named Link entries, where Self and Clone are arrays and the rest are single
 * links.
 */
using Newtonsoft.Json;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class Links
    {
        /// <summary>
        /// There are no JsonProperty attributes here, so Json.NET binds keys by name
        /// case-insensitively, for example pullrequests to this parameter.
        /// </summary>
        public Links(Link watchers, Link commits, Link[] self, Link html, Link avatar, Link forks, Link pullrequests, Link[] clone)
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
        public Link[] Self { get; }
        public Link Html { get; }

        public Link Avatar { get; }

        public Link Forks { get; }

        public Link PullRequests { get; }

        public Link[] Clone { get; }
    }
}
