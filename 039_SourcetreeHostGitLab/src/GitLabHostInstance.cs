/*
 * Represents the single canonical GitLab instance. Its BaseUrl and Domain are read live from the
 * owning ISingleInstanceHost, so a change to the host's configured canonical address shows up
 * without recreating the instance. Attempts to set BaseUrl are logged and otherwise ignored.
 */
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Web;

namespace Sourcetree.Host.GitLab
{
    public class GitLabHostInstance : AbstractGitLabHostInstance
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitLabHostInstance));

        public GitLabHostInstance() : base()
        { }

        public GitLabHostInstance(IHost host) : this(host, Protocol.HTTPS)
        { }

        /// <summary>
        /// The base constructor receives the canonical URL, or null if the host is not an
        /// ISingleInstanceHost.
        /// </summary>
        public GitLabHostInstance(IHost host, Protocol protocol) : base(host,(host as ISingleInstanceHost)?.CanonicalUrl, protocol)
        { }

        /// <summary>
        /// Hard cast: BaseUrl and Domain throw InvalidCastException if the host is not an
        /// ISingleInstanceHost.
        /// </summary>
        private ISingleInstanceHost SingleInstanceHost => (ISingleInstanceHost) Host;

        public override string BaseUrl
        {
            get => SingleInstanceHost.CanonicalUrl;
            set => Logger.LogDebug("Attempt to set BaseUrl as [{0}] for GitLab instance", value);
        }

        public override string Domain => SingleInstanceHost.CanonicalDomain;

        public override object Clone()
        {
            return new GitLabHostInstance(Host, Protocol);
        }

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            // Yields null unless the owning host is a GitLabHost.
            return (Host as GitLabHost)?.CredentialsAdapter.GetCredentialsServerConfiguration(authenticationScheme, this);
        }
    }
}
