/*
 * Turns the authentication managers imported as IRemoteHostAuthenticationManager into UI options
 * and finds the manager for an account's scheme. Managers are matched to schemes with Equals,
 * which for the scheme types shown here compares only the type.
 */
namespace SourceTree.Accounts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Api.Host;
    using Model;

    /// <summary>
    /// Offers the authentication managers as UI choices, matched to schemes by equality.
    /// </summary>
    [Export(typeof(IAuthenticationUIManager))]
    public class AuthenticationUIManager : IAuthenticationUIManager
    {
        private readonly IEnumerable<IRemoteHostAuthenticationManager> _managers;

        [ImportingConstructor]
        public AuthenticationUIManager([ImportMany] IEnumerable<IRemoteHostAuthenticationManager> managers)
        {
            Require.ArgumentNotNull(() => managers);
            _managers = managers;
        }

        public ObservableCollection<IAuthenticationUIOption> GetAuthenticationUiOptions()
        {
            // One option per imported manager, in import order, with no filtering by host.
            return new ObservableCollection<IAuthenticationUIOption>(_managers.Select(m => new AuthenticationUiOption(m)));
        }

        /// <summary>
        /// In the order of the host's supported schemes; a scheme with no manager is left out.
        /// </summary>
        public ObservableCollection<IAuthenticationUIOption> GetAuthenticationUiOptions(IHost host)
        {
            // For example, supported schemes [PAT, OAuth] with only a PAT manager imported give
            // one option, and a scheme listed twice gives the same manager twice.
            return new ObservableCollection<IAuthenticationUIOption>(host.SupportedAuthSchemes
                .Select(s => _managers.FirstOrDefault(m => m.AuthenticationScheme.Equals(s)))
                .Where(m => m != null)
                .Select(m => new AuthenticationUiOption(m)));
        }

        public IRemoteHostAuthenticationManager GetAuthenticationManager(IAccount account)
        {
            // Null when no imported manager handles the account's scheme, so callers must check
            // the result.
            return _managers.FirstOrDefault(m => m.AuthenticationScheme.Equals(account.Credentials.AuthenticationScheme));
        }
    }
}
