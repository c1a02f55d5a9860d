/*
 * GitLab Community Edition host instance: it inherits the credential categories and keys, can copy
 * itself, and gets its credentials server configuration from the owning host's credentials
 * adapter.
 */
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Web;
using System;

namespace Sourcetree.Host.GitLab
{
    public class GitLabCeHostInstance : AbstractGitLabHostInstance
    {
        public GitLabCeHostInstance()
        {
        }

        public GitLabCeHostInstance(IHost host, Uri baseUri, Protocol protocol) : base(host, baseUri.AbsoluteUri, protocol)
        {
        }

        public GitLabCeHostInstance(IHost host, string baseUri, Protocol protocol) : base(host, baseUri, protocol)
        {
        }

        /// <summary>
        /// Copies Host, BaseUrl and Protocol into a new instance through the string constructor.
        /// </summary>
        public override object Clone()
        {
            return new GitLabCeHostInstance(Host, BaseUrl, Protocol);
        }

        /// <summary>
        /// Returns null when Host is not a GitLabCeHost, a null Host included. Otherwise it asks
        /// that host's adapter for the configuration that matches this instance and scheme.
        /// </summary>
        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            var host = Host as GitLabCeHost;
            return host?.CredentialsAdapter.GetCredentialsServerConfiguration(authenticationScheme, this);
        }
    }
}
