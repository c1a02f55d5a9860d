/*
 * Lets a user re-enter an API token for an account and keeps it only when the host accepts it. The
 * prompt text is built from the host's credentials-server base URI, and the interactions manager
 * shows it. The entered token is checked by asking the identity host for the current user's
 * details. Only when that check succeeds is the token saved through the base class's secret
 * manager. Both shorter overloads forward to the full prompt and take the host instance from the
 * account.
 */
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;
using Microsoft.Extensions.Logging;
using System;
using System.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace Sourcetree.Api.Account.APIToken
{
    [Export(typeof(IRemoteHostAuthenticationManager))]
    [Export("apitoken", typeof(IRemoteHostAuthenticationManager))]
    public class APITokenAuthenticationManager : AbstractRemoteHostAuthenticationManager
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(APITokenAuthenticationManager));
        private readonly IInteractionsManager _interactionsManager;

        /// <summary>
        /// MEF builds this with the secret manager exported under "windowscredentialmanager" and
        /// hands the base class a fresh API-token scheme; a null interactions manager throws at
        /// construction.
        /// </summary>
        [ImportingConstructor]
        public APITokenAuthenticationManager(IInteractionsManager interactionsManager, [Import("windowscredentialmanager")] ISecretManager secretManager)
            : base(secretManager, new APITokenAuthenticationScheme())
        {
            _interactionsManager = interactionsManager ?? throw new ArgumentNullException("interactionsManager");
        }

        /// <summary>
        /// Prompts the user for a new API token for the specified account.
        /// </summary>
        public override async Task<bool> PromptToRefreshSecretAsync(IAccount account, IHostInstance hostInstance, CancellationToken cancellationToken)
        {
            // The host is needed both for the prompt's base URI and for the identity check, so
            // without it the method returns false before showing anything.
            if (hostInstance == null)
            {
                Logger.LogDebug("Unable to refresh secret, hostInstance is null");
                return false;
            }

            var configuration = hostInstance.GetCredentialsServerConfiguration(AuthenticationScheme);

            var title = string.Format(Labels.SourcetreeSecretPromptTitle, Labels.APIToken);
            var refreshSecretMessage = string.Format(Messages.SourcetreeSecretPromptMessage, configuration.BaseUri, Labels.APIToken);

            var details = _interactionsManager.PromptForSecret(account.Credentials.Username, title, refreshSecretMessage);

            if (details.Success)
            {
                // A host that cannot report user identity gives false, and the token is neither
                // checked nor saved.
                var identityHost = hostInstance.Host as IIdentityHost;
                if (identityHost == null)
                    return false;

                // The account's host and username are changed before the check, and they stay
                // changed even when the identity call fails.
                account.HostInstance = hostInstance;
                account.Credentials.Username = details.User;
                var identityResult = await identityHost.GetCurrentUserDetails(account, details.Password.ToUnsecureString());

                if (identityResult.Success)
                {
                    // The stored username follows the email the host reports, so a token entered
                    // under an alias is saved under that email.
                    if (!account.Credentials.Username.Equals(identityResult.Result.Email))
                    {
                        account.Credentials.Username = identityResult.Result.Email;
                    }

                // The secret is saved only after a successful identity check, so a rejected token
                // never replaces the stored one.
                SaveSecret(account, details.Password);
                }
                return identityResult.Success;
            }

            return false; // login window not completed
        }

        public override async Task<bool> PromptToRefreshSecretAsync(IAccount account, CancellationToken token)
        {
            // When the account has no host instance, the full overload gets null and returns
            // false.
            return await PromptToRefreshSecretAsync(account, account.HostInstance, token);
        }

        public override async Task<bool> RefreshSecretAsync(IAccount account, string refreshSecret, CancellationToken token)
        {
            return await PromptToRefreshSecretAsync(account, account.HostInstance, token);
        }
    }
}
