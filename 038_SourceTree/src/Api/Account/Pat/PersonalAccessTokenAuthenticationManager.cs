/*
 * Gets a personal access token from the user through a secret prompt and saves it twice: once
 * through the base class for the account, and once under the host instance's REST category keyed
 * by account id. Both refresh overloads route to the three-argument prompt method.
 */
namespace Sourcetree.Api.Account.Pat
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading;
    using System.Threading.Tasks;
    using SourceTree.Accounts;
    using SourceTree.Api.Host;
    using SourceTree.Localisation;
    using SourceTree.Model;
    using SourceTree.Security;

    /// <summary>
    /// Asks the user for a personal access token and stores it; a token cannot be renewed, so a
    /// refresh asks again.
    /// </summary>
    [Export(typeof(IRemoteHostAuthenticationManager))]
    [Export("pat", typeof(IRemoteHostAuthenticationManager))]
    public class PersonalAccessTokenAuthenticationManager : AbstractRemoteHostAuthenticationManager
    {
        private readonly IInteractionsManager _interactionsManager;

        /// <summary>
        /// The same secret manager the base class receives, kept here for the category-keyed save.
        /// </summary>
        private readonly ISecretManager _secretManager;

        [ImportingConstructor]
        public PersonalAccessTokenAuthenticationManager(IInteractionsManager interactionsManager, [Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager)
            : base(secretManager, new PersonalAccessTokenAuthenticationScheme())
        {
            _interactionsManager = interactionsManager ?? throw new ArgumentNullException(nameof(interactionsManager));
            _secretManager = secretManager;
        }

        public override Task<bool> PromptToRefreshSecretAsync(IAccount account, IHostInstance hostInstance, CancellationToken cancellationToken)
        {
            // Without a host instance there is no URL to show in the prompt and no category to
            // save under, so the method returns false without asking.
            if (hostInstance == null)
            {
                return Task.FromResult(false);
            }

            var configuration = hostInstance.GetCredentialsServerConfiguration(AuthenticationScheme);
            var title = string.Format(Labels.SourcetreeSecretPromptTitle, Labels.PersonalAccessToken);
            // The message shows the credentials server's BaseUri when the host has a configuration
            // for this scheme, and otherwise the instance's BaseUrl.
            var message = string.Format(Messages.SourcetreeSecretPromptMessage, configuration?.BaseUri ?? hostInstance.BaseUrl, Labels.PersonalAccessToken);

            var details = _interactionsManager.PromptForSecret(account.Credentials.Username, title, message);
            // If the prompt is declined or fails, nothing is stored and the result is false.
            if (!details.Success)
            {
                return Task.FromResult(false);
            }

            // The hosts read the token under the account id; the other keys serve git and the
            // other readers.
            SaveSecret(account, details.Password);
            // The value is written under the host instance's REST category, keyed by account id
            // and username.
            _secretManager.SaveSecretByCategory(hostInstance.RestCredentialsCategory, account.Id, account.Credentials.Username, details.Password);
            return Task.FromResult(true);
        }

        public override Task<bool> PromptToRefreshSecretAsync(IAccount account, CancellationToken token)
        {
            return PromptToRefreshSecretAsync(account, account.HostInstance, token);
        }

        public override Task<bool> RefreshSecretAsync(IAccount account, string refreshSecret, CancellationToken cancellationToken)
        {
            // refreshSecret is not used, so this opens the same prompt.
            return PromptToRefreshSecretAsync(account, account.HostInstance, cancellationToken);
        }
    }
}
