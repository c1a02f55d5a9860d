/*
 * Registers the GitLab Community Edition host for composition under IHost, under IScmHost, and
 * under IScmHost with the name "gitlab_ce". It fills in what the abstract GitLab host leaves open:
 * an id and icon name that are both "gitlab_ce", a localised display name, and
 * GitLabCeHostInstance as the instance type. Composition supplies the web, credentials and
 * configuration services through the importing constructor.
 */
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using Sourcetree.Api.Account.Pat;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Web;
using System;
using System.Composition;

namespace Sourcetree.Host.GitLab
{
    [Export(typeof(IHost))]
    [Export(typeof(IScmHost))]
    [Export(Name, typeof(IScmHost))]
    public class GitLabCeHost : AbstractGitLabHost
    {
        public const string Name = "gitlab_ce";

        /// <summary>
        /// Leaves the base services null, unlike the importing constructor.
        /// </summary>
        public GitLabCeHost() : base()
        {
        }

        [ImportingConstructor]
        public GitLabCeHost(IWebManager webManager, ICredentialsAdapter<string> credentialsAdapter, IConfigurationManager configurationManager)
            : base(webManager, credentialsAdapter, configurationManager)
        {
        }

        public override string Id => Name;

        public override string DisplayName => Labels.HostGitLabCeName;

        public override string IconName => Name;

        public override IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol)
        {
            return new GitLabCeHostInstance(this, baseUrl, protocol);
        }

        /// <summary>
        /// Returns help text and the token page only for the personal access token scheme, and a
        /// pair of empty strings for any other scheme.
        /// </summary>
        public override Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme)
        {
            if (authScheme is PersonalAccessTokenAuthenticationScheme)
            {
                return new Tuple<string, string>(Messages.HelpPersonalAccessToken, GitLab_Help_AccessToken_Url);
            }

            return new Tuple<string, string>("", "");
        }
    }
}
