/*
 * Declares a two-step token exchange over a credentials-server configuration: get an
 * ISecurityToken, cancellable through the token, or trade a refresh secret for a new one.
 */
namespace SourceTree.Accounts
{
    using System.Threading;
    using System.Threading.Tasks;
    using Atlassian.Utilities.Attributes;
    using Model;

    [ExperimentalApi]
    public interface IRemoteHostAuthenticationInteractionsManager<T> where T : ICredentialsServerConfiguration
    {
        Task<ISecurityToken> GetSecret(T bitbucketOAuthConfiguration, CancellationToken token);

        Task<ISecurityToken> RefreshSecret(string refreshSecret, T credentialsServerConfiguration);
    }
}
