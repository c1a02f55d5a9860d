namespace SourceTree.Accounts
{
    using System;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;
    using Api.Host;
    using Logging;
    using Microsoft.Extensions.Logging;
    using Model;
    using Security;
    using Web;

    /// <summary>
    /// Stores, reads and deletes account secrets in the secret manager, under every key variant the
    /// account reports.
    /// </summary>
    public abstract class AbstractRemoteHostAuthenticationManager : IRemoteHostAuthenticationManager
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractRemoteHostAuthenticationManager));
        private readonly ISecretManager _secretManager;

        protected AbstractRemoteHostAuthenticationManager(
            ISecretManager secretManager,
            IAuthenticationScheme authenticationScheme)
        {
            this._secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));

            this.AuthenticationScheme =
                authenticationScheme ?? throw new ArgumentNullException(nameof(authenticationScheme));
        }

        public IAuthenticationScheme AuthenticationScheme { get; }

        public abstract Task<bool> PromptToRefreshSecretAsync(
            IAccount account,
            IHostInstance hostInstance,
            CancellationToken cancellationToken);

        public abstract Task<bool> PromptToRefreshSecretAsync(
            IAccount account,
            CancellationToken token);

        public abstract Task<bool> RefreshSecretAsync(
            IAccount account,
            string refreshSecret,
            CancellationToken cancellationToken);

        /// <summary>
        /// True only when a secret can be read under the account's current id.
        /// </summary>
        public bool AccountHasSecret(IAccount account)
        {
            if (account == null)
            {
                Logger.LogDebug("Passed the null account");
                return false;
            }

            var secureString = this.ReadSecret(account);

            return secureString != null;
        }

        /// <summary>
        /// Writes the same password under every key so that a lookup with or without the category
        /// finds it. Throws if GetSecretKeys returns null.
        /// </summary>
        public void SaveSecret(IAccount account, SecureString password)
        {
            var keys = account.GetSecretKeys();

            // save as key | username
            // there may be multiple keys e.g. if there is a category
            foreach (var key in keys)
                this._secretManager.SaveSecretByCategory(key.Item1, key.Item2, account.Credentials.Username, password);
        }

        /// <summary>
        /// Reads only the single key built from the host's credential category and the account id;
        /// an empty id returns null.
        /// </summary>
        public SecureString ReadSecret(IAccount account)
        {
            if (account == null)
            {
                Logger.LogDebug("Account is null, returning null");
                return null;
            }

            var key = account.Id;
            if (string.IsNullOrWhiteSpace(key))
            {
                Logger.LogDebug("Key is empty returning null");
                return null;
            }

            // read with key. we expect that if there is a category, we have already converted it
            return this._secretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, key);
        }

        /// <summary>
        /// Deletes every variant so a stale entry does not survive a change of category, and the
        /// key ReadSecret reads. Throws if GetSecretKeys returns null.
        /// </summary>
        public void DeleteSecret(IAccount account)
        {
            var keys = account.GetSecretKeys();

            // delete all possible variants e.g. if there is a category
            foreach (var key in keys)
                this._secretManager.DeleteSecretByCategory(key.Item1, key.Item2);
            this._secretManager.DeleteSecretByCategory(account.HostInstance.RestCredentialsCategory, account.Id);
        }
    }
}
