/*
 * Declares per-scheme secret handling for accounts: three asynchronous refresh members and four
 * synchronous storage members. AbstractRemoteHostAuthenticationManager implements the storage
 * members over an ISecretManager and leaves the refresh members abstract, with the scheme fixed at
 * construction.
 */
namespace SourceTree.Accounts
{
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;
    using Api.Host;
    using Atlassian.Utilities.Attributes;
    using Model;
    using Web;

    [ExperimentalApi]
    public interface IRemoteHostAuthenticationManager
    {
        IAuthenticationScheme AuthenticationScheme { get; }

        Task<bool> PromptToRefreshSecretAsync(
            IAccount account,
            IHostInstance hostInstance,
            CancellationToken cancellationToken);

        Task<bool> PromptToRefreshSecretAsync(
            IAccount account,
            CancellationToken token);

        Task<bool> RefreshSecretAsync(
            IAccount account,
            string refreshSecret,
            CancellationToken cancellationToken);

        /// <summary>
        /// In AbstractRemoteHostAuthenticationManager a null account gives false, and any other
        /// account gives true only when ReadSecret returns a non-null value.
        /// </summary>
        bool AccountHasSecret(IAccount account);

        void SaveSecret(IAccount account, SecureString password);

        SecureString ReadSecret(IAccount account);

        void DeleteSecret(IAccount account);
    }
}
