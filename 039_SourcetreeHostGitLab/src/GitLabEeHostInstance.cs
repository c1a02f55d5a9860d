/*
 * An instance of a GitLabEeHost at a caller-chosen base URL. Clone rebuilds it from its host, URL
 * and protocol, and credential server configuration is delegated to the owning host's credentials
 * adapter.
 */
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Model;
using SourceTree.Web;

namespace Sourcetree.Host.GitLab
{

    public class GitLabEeHostInstance : AbstractGitLabHostInstance
    {
        public GitLabEeHostInstance() : base()
        { }

        /// <summary>
        /// A Uri is reduced to its AbsoluteUri string before it reaches the base constructor.
        /// </summary>
        public GitLabEeHostInstance(IHost host, System.Uri baseUri, Protocol protocol) : base(host, baseUri.AbsoluteUri, protocol)
        { }

        public GitLabEeHostInstance(IHost host, string baseUri, Protocol protocol) : base(host, baseUri, protocol) { }
        
        public override object Clone()
        {
            return new GitLabEeHostInstance(Host,BaseUrl,Protocol);
        }

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            // Yields null when the owning host is not a GitLabEeHost.
            return (Host as GitLabEeHost)?.CredentialsAdapter.GetCredentialsServerConfiguration(authenticationScheme, this);
        }
    }
}
