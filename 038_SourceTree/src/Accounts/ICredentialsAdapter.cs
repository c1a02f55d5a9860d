/*
 * Declares a generic adapter that builds credentials of type T for an account, with or without a
 * caller-supplied secret, lists its supported schemes and gives server configuration per scheme
 * and host instance.
 */
namespace SourceTree.Accounts
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Api.Host;
    using Atlassian.Utilities.Attributes;
    using Model;
    using Web;

    [ExperimentalApi]
    public interface ICredentialsAdapter<T>
    {
        IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes { get; }

        Task<T> GetCredentials(IAccount account);

        Task<T> GetCredentials(IAccount account, string secret);

        ICredentialsServerConfiguration GetCredentialsServerConfiguration(
            IAuthenticationScheme authenticationScheme, IHostInstance hostInstance);
    }
}
