/*
 * Supplies Azure DevOps basic credentials from personal access tokens. It is exported under the
 * VstsCredentialsAdapter name, which VstsHost imports, and it in turn imports the secret manager
 * registered as windowscredentialmanager. GetCredentials takes a token that is passed in or reads
 * the stored one, then pairs it with the account's username. Accounts without credentials, or with
 * credentials of another kind, get an empty anonymous credential instead of an error.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Services.Common;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using Sourcetree.Api.Account.Pat;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;
using System.Composition;
using System.Threading.Tasks;

namespace Sourcetree.Host.Msft.TeamServices
{
    [Export("VstsCredentialsAdapter", typeof(ICredentialsAdapter<VssBasicCredential>))]
    [Export("VstsCredentialsAdapter")]
    public class VstsCredentialsAdapter : ICredentialsAdapter<VssBasicCredential>
    {
        /// <summary>
        /// Personal access tokens are the only sign-in scheme offered.
        /// </summary>
        private static readonly IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemesCollection =
            new List<IAuthenticationScheme>
            {
                new PersonalAccessTokenAuthenticationScheme()
            };

        private ISecretManager _secretManager;

        private ILogger Logger { get; } = ApplicationLogging.CreateLogger<VstsCredentialsAdapter>();

        [ImportingConstructor]
        public VstsCredentialsAdapter([Import("windowscredentialmanager")] ISecretManager secretManager)
        {
            _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));
        }

        public IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes => SupportedAuthorizationSchemesCollection;

        public async Task<VssBasicCredential> GetCredentials(IAccount account)
        {
            return await GetCredentials(account, null);
        }

        public async Task<VssBasicCredential> GetCredentials(IAccount account, string secret)
        {
            if (account == null)
            {
                Logger.LogDebug("Account is null. Defaulting to anonymous.");
                return await Task.FromResult(new VssBasicCredential());
            }

            if (account.Credentials == null)
            {
                Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
                return await Task.FromResult(new VssBasicCredential());

            }

            var credentials = account.Credentials;

            switch (credentials)
            {
                case PersonalAccessTokenCredentials pat:
                    // A supplied secret wins; the stored one is read only when none is given.
                    if (string.IsNullOrWhiteSpace(secret))
                    {
                       // The key is built from the host base URL and the username with '@' turned
                       // into '_', the same substitution AbstractMsftInstance uses for its keys;
                       // the null-conditional call turns a missing entry into null.
                       secret = _secretManager.ReadSecretByCategory(
                                                    account.HostInstance.RestCredentialsCategory,
                                                    pat.GetSecretKey(
                                                        account.HostInstance.BaseUrl,
                                                        account.Credentials.Username.Replace("@", "_")
                                                    )
                                                 )?.ToUnsecureString();
                    }

                    // Covers both a missing stored entry and a blank one, raising an error with a
                    // label, details naming the user and domain, and advice text.
                    if (string.IsNullOrWhiteSpace(secret))
                    {
                        throw new PATAuthAuthenticationException(
                            Labels.PATUnableToFindSecret,
                            string.Format(
                                            Messages.PATUnableToFindSecretDetailsFormat,
                                            pat.Username,
                                            account.HostInstance.Domain),
                            Messages.PATUnableToFindSecretAdvice);
                    }

                    // The token travels as the basic-auth password beside the username.
                    return await Task.FromResult(new VssBasicCredential(pat.Username, secret));

                // Credentials of any other type do not fail; they fall back to anonymous.
                default:
                    return await Task.FromResult(new VssBasicCredential());
            }
        }

        /// <summary>
        /// Every scheme gets the same basic-auth configuration for the given instance.
        /// </summary>
        public ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme, IHostInstance hostInstance)
        {
            return new BasicAuthServerConfiguration(hostInstance);
        }
    }
}
