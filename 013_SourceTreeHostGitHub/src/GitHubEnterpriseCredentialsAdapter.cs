/*
 * Provides the GitHub Enterprise credentials adapter, exported to composition under both the
 * generic ICredentialsAdapter<Credentials> contract and the named
 * "GitHubEnterpriseCredentialsAdapter" contract. It offers basic authentication and personal
 * access tokens, and otherwise relies on the base adapter, which receives the secret manager and
 * configuration manager.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Octokit;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Configuration;
using SourceTree.Security;
using SourceTree.Web;
using SourceTree.Localisation;
using SourceTree.Api.Account;

namespace SourceTree.Host.GitHub
{
    [Export(typeof(ICredentialsAdapter<Credentials>))]
    [Export("GitHubEnterpriseCredentialsAdapter", typeof(ICredentialsAdapter<Credentials>))]
    public class GitHubEnterpriseCredentialsAdapter 
        : AbstractGitHubCredentialsAdapter
    {
        /// <summary>
        /// Built once and shared by every instance: basic authentication first, then personal
        /// access tokens.
        /// </summary>
        private static readonly IEnumerable<IAuthenticationScheme>
            SupportedAuthorizationSchemesCollection =
                new List<IAuthenticationScheme>
                {
                    new BasicAuthAuthenticationScheme(),
                    new Sourcetree.Api.Account.Pat.PersonalAccessTokenAuthenticationScheme()
                };

        /// <summary>
        /// The secret manager is imported under the "windowscredentialmanager" contract name rather
        /// than by type alone.
        /// </summary>
        [ImportingConstructor]
        public GitHubEnterpriseCredentialsAdapter(
            [Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager,
            IConfigurationManager configurationManager)
                : base(secretManager, configurationManager)
        {
        }

        public override IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes => 
            SupportedAuthorizationSchemesCollection;
    }
}
