/*
 * Turns a GitLab account into the secret string used for REST calls, reading it from the secret
 * manager imported under the "windowscredentialmanager" contract. GetCredentials first checks the
 * account and its credentials. It then looks up the stored secret by the host instance's REST
 * credentials category and a key built from the username and base URL. Basic-auth and
 * personal-access-token credentials take the same lookup path but throw different exceptions when
 * nothing is found, and any other case yields an empty string, treated as anonymous. The GitLab
 * host instances call GetCredentialsServerConfiguration to get the server configuration matching
 * an authentication scheme.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Threading.Tasks;
using GitLabApiClient;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Account.Basic;
using Sourcetree.Api.Account.Pat;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;

namespace Sourcetree.Host.GitLab
{
    /// <summary>
    /// Exported as ICredentialsAdapter&lt;string&gt; so composition can supply it to constructors
    /// importing that contract, such as the GitLab host constructors.
    /// </summary>
    [Export(typeof(ICredentialsAdapter<string>))]
    public class GitLabCredentialsAdapter : ICredentialsAdapter<string>
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.GetLogger(typeof(GitLabCredentialsAdapter));
        private readonly ISecretManager _secretManager;

        [ImportingConstructor]
        public GitLabCredentialsAdapter([Import("windowscredentialmanager")] ISecretManager secretManager)
        {
            // A missing secret manager fails here at construction instead of on the first
            // credential lookup.
            _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));
        }

        /// <summary>
        /// Static, so every adapter instance shares this one-entry list; GetCredentials still
        /// accepts basic-auth credentials that this list does not advertise.
        /// </summary>
        private static readonly IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemesCollection = new List<IAuthenticationScheme>
        {
            new PersonalAccessTokenAuthenticationScheme()
        };

        public IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes => SupportedAuthorizationSchemesCollection;

        public async Task<string> GetCredentials(IAccount account)
        {
            #region Account Pre-Checks
            // A null account is not an error: the empty string returned here means anonymous
            // access.
            if (account == null)
            {
                Logger.LogDebug("Account is null. Defaulting to anonymous.");
                return await Task.FromResult(string.Empty);
            }

            if (account.Credentials == null)
            {
                Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
                return await Task.FromResult(string.Empty);
            }
            #endregion

            #region BasicAuthAccount
            // Type patterns are checked in order, and each matching branch either returns a secret
            // or throws, so at most one branch runs.
            if (account.Credentials is BasicAuthCredentials basicAuth)
            {
                // The key pairs the username with the host's base URL, so the same user on two
                // hosts maps to two separate secrets; the stored value is converted to plain text
                // before it is checked.
                var basicAuthCleartext = _secretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey(basicAuth.Username, account.HostInstance.BaseUrl)).ToUnsecureString();
                // Whitespace-only secrets count as missing, so the caller gets an exception whose
                // details name the user and the host domain instead of an empty credential.
                if (string.IsNullOrWhiteSpace(basicAuthCleartext))
                {
                    throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret, string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat, basicAuth.Username, account.HostInstance.Domain), Messages.BasicAuthUnableToFindSecretAdvice);
                }

                return await Task.FromResult(basicAuthCleartext);
            }
            #endregion

            #region PersonalAccessToken
            if (account.Credentials is PersonalAccessTokenCredentials patAuth)
            {
                // Same lookup as the basic-auth branch; only the exception type and the localized
                // messages differ.
                var personalAccessTokenCleartext = _secretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey(patAuth.Username, account.HostInstance.BaseUrl)).ToUnsecureString();

                if (string.IsNullOrWhiteSpace(personalAccessTokenCleartext))
                {
                    throw new PATAuthAuthenticationException(Labels.PATUnableToFindSecret, string.Format(Messages.PATUnableToFindSecretDetailsFormat, patAuth.Username, account.HostInstance.Domain), Messages.PATUnableToFindSecretAdvice);
                }

                return await Task.FromResult(personalAccessTokenCleartext);
            }
            #endregion

            // Reached by any other credential type; the runtime type is logged and the call falls
            // back to anonymous.
            Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
            return await Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Passes the supplied secret straight through without touching the account or the secret
        /// manager.
        /// </summary>
        public async Task<string> GetCredentials(IAccount account, string secret)
        {
            return await Task.FromResult(secret);
        }

        public ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme, IHostInstance hostInstance)
        {

            switch (authenticationScheme)
            {
                case PersonalAccessTokenAuthenticationScheme personalAccessTokenAuthenticationScheme:
                {
                    // A personal access token is served with a basic-auth server configuration for
                    // the given host instance.
                    return new BasicAuthServerConfiguration(hostInstance);
                }

                // Any other scheme, including null, which matches no type pattern, is logged and
                // gets null, so callers must handle a missing configuration.
                default:
                    Logger.LogDebug(string.Format("Unable to idenfity [{0}] returning null", authenticationScheme));
                    return null;
            }
        }
    }
}
