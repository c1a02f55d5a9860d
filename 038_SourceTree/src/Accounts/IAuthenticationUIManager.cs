/*
 * Declares listing of authentication options for the UI, either for all hosts or for one host, and
 * lookup of the authentication manager for an account.
 */
namespace SourceTree.Accounts
{
    using System.Collections.ObjectModel;
    using Api.Host;
    using Atlassian.Utilities.Attributes;
    using Model;

    [ExperimentalApi]
    public interface IAuthenticationUIManager
    {
        ObservableCollection<IAuthenticationUIOption> GetAuthenticationUiOptions();

        ObservableCollection<IAuthenticationUIOption> GetAuthenticationUiOptions(IHost host);

        IRemoteHostAuthenticationManager GetAuthenticationManager(IAccount account);
    }
}
