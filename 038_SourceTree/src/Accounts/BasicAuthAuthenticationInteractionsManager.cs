using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using slf4net;
using SourceTree.Security;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Host;
using SourceTree.Model;
using SourceTree.Web;
using SourceTree.Localisation;
using SourceTree.Shared;
using SourceTree.Utils;


namespace SourceTree.Accounts
{
    /// <summary>
    /// Basic Authentication credentials aspect of account management for repository hosting platforms.
    /// </summary>
    [Export(typeof(IRemoteHostAuthenticationManager))]
    [Export("basicauth", typeof(IRemoteHostAuthenticationManager))]
    public class BasicAuthAuthenticationManager : IRemoteHostAuthenticationManager
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        ///
        /// <exception cref="ArgumentNullException">
        /// Thrown when one or more required arguments are null.
        /// </exception>
        ///
        /// <param name="interactionsManager">Manager for interactions.</param>
        /// <param name="secretManager">Manager for secrets.</param>
        [ImportingConstructor]
        public BasicAuthAuthenticationManager(IInteractionsManager interactionsManager, [Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager)
        {
            // Each argument is checked before it is stored, so a missing import fails here at
            // composition time and not at first use.
            Require.ArgumentNotNull(() => interactionsManager);
            InteractionsManager = interactionsManager;

            Require.ArgumentNotNull(() => secretManager);
            SecretManager = secretManager;

            AuthenticationScheme = new BasicAuthAuthenticationScheme();
        }

        /// <summary>
        /// Gets the interactions manager.
        /// </summary>
        private IInteractionsManager InteractionsManager { get; }

        /// <summary>
        /// Gets the secret manager.
        /// </summary>
        private ISecretManager SecretManager { get; }

        /// <summary>
        /// Prompt to refresh secret asynchronous.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns></returns>
        public Task<bool> PromptToRefreshSecretAsync(IAccount account, CancellationToken token)
        {
            // The account's own host instance is used. A null account throws here, before the host
            // check in the overload runs.
            return this.PromptToRefreshSecretAsync(account, account.HostInstance, token);
        }

        /// <summary>
        /// Refresh secret asynchronous.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="refreshSecret">The refresh secret.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns></returns>
        public Task<bool> RefreshSecretAsync(IAccount account, string refreshSecret, CancellationToken token)
        {
            // refreshSecret is not used, because a password cannot be renewed without the user. A
            // refresh always means a new prompt.
            return this.PromptToRefreshSecretAsync(account, account.HostInstance, token);
        }

        /// <summary>
        /// Prompt to refresh secret asynchronously.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        /// <param name="hostInstance">The host instance.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        ///
        /// <returns></returns>
        public Task<bool> PromptToRefreshSecretAsync(IAccount account, IHostInstance hostInstance, CancellationToken cancellationToken)
        {
            // A missing host instance is reported as a declined prompt and not as an exception.
            if (hostInstance == null)
            {
                Logger.Debug("Unable to refresh secret, hostInstance is null");
                return Task.FromResult(false);
            }

            var credentialsServerConfiguration = hostInstance.GetCredentialsServerConfiguration(AuthenticationScheme);

            // The prompt runs on the calling thread and the task comes back already complete. It
            // never runs in the background.
            return Task.FromResult(PromptToRefreshSecret(account, credentialsServerConfiguration));
        }

        /// <summary>
        /// Prompts to and refreshes the secret associated with this account.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        /// <param name="credentialsServerConfiguration">The credentials server configuration.</param>
        ///
        private bool PromptToRefreshSecret(IAccount account, ICredentialsServerConfiguration credentialsServerConfiguration)
        {
            // The prompt only asks; the password is saved below under every key of the account.
            AuthenticationDetails details = this.InteractionsManager.PromptForSecret(account.Credentials.Username, string.Format(Labels.SourcetreeSecretPromptTitle, Labels.SchemeBasicAuth), string.Format(Messages.SourcetreeSecretPromptMessage, credentialsServerConfiguration.BaseUri, Labels.SchemeBasicAuth));

            // The password is stored only when the prompt succeeds. A cancelled prompt leaves any
            // stored secret as it was.
            if (details.Success)
            {
                this.SaveSecrets(account, details.Password);
            }

            return details.Success;
        }

        /// <summary>
        /// Save account secrets.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        /// <param name="password">The password.</param>
        public void SaveSecrets(IAccount account, SecureString password)
        {
            // Each item from account.GetSecretKeys() is a category and key pair, and the same
            // password is written under every pair.
            foreach (var secretKeys in account.GetSecretKeys())
            {
                SecretManager.SaveSecretByCategory(secretKeys.Item1, secretKeys.Item2, password);
            }
        }

        /// <summary>
        /// Returns true if this specific account has a secret. False otherwise.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        /// <returns>
        /// True if account has secret.
        /// </returns>
        public bool AccountHasSecret(IAccount account)
        {
            if (account == null)
            {
                Logger.Debug("Passed the null account");
                return false;
            }

            // This only reads the store. It does not prove the password is still accepted by the
            // server.
            return this.ReadSecret(account) != null;
        }

        /// <summary>
        /// The list of secret keys for this account.
        /// </summary>
        ///
        /// <param name="account">The account to get secret keys for.</param>
        /// <returns>
        /// The secret keys.
        /// </returns>
        public IEnumerable<string> GetSecretKeys(IAccount account)
        {
            // Every failure here returns null and not an empty list, so callers must check for
            // null before enumerating.
            if (account == null)
            {
                Logger.Debug("Account null, returning null");
                return null;
            }

            if (account.Credentials == null)
            {
                Logger.Debug("Passed the null account credentials");
                return null;
            }

            if (account.HostInstance == null)
            {
                Logger.Debug("Passed the null account host instance");
                return null;
            }

            var basicAuthCredentials = account.Credentials as BasicAuthCredentials;

            if (basicAuthCredentials == null)
            {
                Logger.Debug("Passed the wrong account type'{0}'", account.Credentials.GetType().Name);
                return null;
            }

            // For a valid basic account this yields one key, the account id, made from the
            // username and the host's domain.
            return new List<string>() { account.Id };
        }

        /// <summary>
        /// Save account secret.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        /// <param name="password">The password.</param>
        public void SaveSecret(IAccount account, SecureString password)
        {
            foreach (var secretKeys in account.GetSecretKeys())
            {
                SecretManager.SaveSecretByCategory(secretKeys.Item1, secretKeys.Item2, password);
            }
        }

        /// <summary>
        /// Returns this account's secret.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        ///
        /// <returns>
        /// The account secret.
        /// </returns>
        public SecureString ReadSecret(IAccount account)
        {
            if (account == null)
            {
                Logger.Debug("Account is null, returning null");
                return null;
            }

            // Read under the RestCredentialsCategory pair that saving writes: the host's URL with the username.
            var key = CredentialHelper.GenerateCredentialsKey(account.Credentials?.Username, account.HostInstance.BaseUrl);

            // An empty key (no base URL) never reaches the store and is treated as having no
            // secret.
            if (String.IsNullOrWhiteSpace(key))
            {
                Logger.Debug("Key is empty returning null");
                return null;
            }

            // A null HostInstance throws above. Only a null account or a blank key is checked.
            return SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, key);
        }

        /// <summary>
        /// Removes this account's secret.
        /// </summary>
        ///
        /// <param name="account">The account.</param>
        public void DeleteSecret(IAccount account)
        {
            // Every pair that saving wrote is deleted, so the two stay in step.
            foreach (var secretKeys in account.GetSecretKeys())
            {
                SecretManager.DeleteSecretByCategory(secretKeys.Item1, secretKeys.Item2);
            }
        }

        /// <summary>
        /// The authentication scheme being used.
        /// </summary>
        public IAuthenticationScheme AuthenticationScheme { get; }

        /// <summary>
        /// Our logger instance.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(BasicAuthAuthenticationManager));
    }
}
