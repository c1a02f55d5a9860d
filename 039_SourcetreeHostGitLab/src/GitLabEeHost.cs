/*
 * Registers a GitLab host type whose id, icon name and named IScmHost export are all "gitlab_ee".
 * Unlike GitLabHost, which ignores the URL, each CreateScmInstance call here returns a
 * GitLabEeHostInstance bound to the caller's own base URL and protocol.
 */
using System.Composition;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Web;

namespace Sourcetree.Host.GitLab
{
    [Export(typeof(IHost))]
    [Export(Name, typeof(IScmHost))]
    [Export(typeof(IScmHost))]
    public class GitLabEeHost : AbstractGitLabHost
    {
        public const string Name = "gitlab_ee";

        public GitLabEeHost() : base()
        { }

        /// <summary>
        /// Composition uses this constructor to hand the web manager, credentials adapter and
        /// configuration to the shared base class.
        /// </summary>
        [ImportingConstructor]
        public GitLabEeHost(IWebManager webManager,
            ICredentialsAdapter<string> credentialsAdapter,
            IConfigurationManager configurationManager) : base(webManager, credentialsAdapter, configurationManager) { }

        public override string Id => Name;

        public override string DisplayName => Labels.HostGitLabEeName;

        public override string IconName => Name;

        public override IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol)
        {
            return new GitLabEeHostInstance(this, baseUrl, protocol);
        }

    }
}
