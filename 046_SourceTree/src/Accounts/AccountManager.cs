/*
 * Keeps the in-memory list of hosted accounts. The list is loaded lazily from every persistence
 * service that allows loading, and after each add or remove the whole list is written back to
 * every service that allows saving. Adding a default account clears the default flag on the other
 * accounts of its runtime type, and removing a default account passes the flag to another account
 * of that type. The lookup methods query the same list by host, host instance, account type or id.
 * The dialog methods pass their results into add or replace, and GetDefaultUserInformation falls
 * back through several sources to find a name and an email.
 */
using System.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.Principal;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Identity.Model;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Instances;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.Hosted;
using SourceTree.ViewModel.Hosted;
using SourceTree.Web;

namespace SourceTree.Accounts
{
    [Export(typeof(IAccountManager))]
    public class AccountManager : IAccountManager
    {
        static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AccountManager));

        /// <summary>
        /// Backing field for HostedAccounts. It stays null until the first read, which loads it
        /// from the persistence services. Nothing in this class resets it, so later changes to the
        /// stores are not picked up. Every add, remove and save works on this one list instance.
        /// </summary>
        List<IAccount> _hostedAccounts;

        public IDvcsManager DvcsManager { get; }

        public IDispatcher Dispatcher { get; }

        public IInstanceManager InstanceManager { get; }

        public IWebManager WebManager { get; }

        public IInteractionsManager InteractionsManager { get; }

        public IConfigurationManager ConfigurationManager { get; }

        public IHostManager HostManager { get; }

        public IHostUiManager HostUiManager { get; }

        public IAuthenticationUIManager AuthenticationUiManager { get; }

        public INotificationsManager NotificationsManager { get; }

        /// <summary>
        /// Sorted by each service's concrete type name. This order decides which service's copy of
        /// a duplicate account survives loading, and the order in which saves run.
        /// </summary>
        public IEnumerable<IAccountPersistenceService> PersistenceServices { get; }

        /// <summary>
        /// Every dependency except the persistence services is checked for null before it is
        /// stored. The persistence services come from ImportMany and may be an empty set, in which
        /// case nothing is loaded or saved.
        /// </summary>
        [ImportingConstructor]
        public AccountManager(
                IDvcsManager dvcsManager,
                IDispatcher dispatcher,
                IInstanceManager instanceManager,
                IWebManager webManager,
                IInteractionsManager interactionsManager,
                IConfigurationManager configurationManager,
                IHostManager hostManager,
                IHostUiManager hostUiManager,
                IAuthenticationUIManager authenticationUiManager,
                INotificationsManager notificationsManager,
                [ImportMany] IEnumerable<IAccountPersistenceService> persistenceServices
            )
        {
            Require.ArgumentNotNull(() => dvcsManager);
            DvcsManager = dvcsManager;
            Require.ArgumentNotNull(() => dispatcher);
            Dispatcher = dispatcher;
            Require.ArgumentNotNull(() => instanceManager);
            InstanceManager = instanceManager;
            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;
            Require.ArgumentNotNull(() => interactionsManager);
            InteractionsManager = interactionsManager;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => hostManager);
            HostManager = hostManager;
            Require.ArgumentNotNull(() => hostUiManager);
            HostUiManager = hostUiManager;
            Require.ArgumentNotNull(() => authenticationUiManager);
            AuthenticationUiManager = authenticationUiManager;
            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
            // OrderBy is deferred, so the sort runs again each time PersistenceServices is
            // enumerated, once per load and once per save.
            PersistenceServices = persistenceServices.OrderBy(ps => ps.GetType().Name);
        }

        public List<IAccount> HostedAccounts
        {
            // The first access triggers LoadHostedAccounts, and later reads return the cached
            // list.
            get { return _hostedAccounts ?? (_hostedAccounts = LoadHostedAccounts()); }
        }

        public IEnumerable<T> GetAccounts<T>() where T : IAccount
        {
            // Filters the hosted list by runtime type, so subclasses of T are included.
            return HostedAccounts.OfType<T>().EmptyIfNull();
        }

        // return a set of default/fallback credentials
        public void GetDefaultUserInformation(out string fullname, out string email)
        {
            // Sources are tried in this order: the global config of each DVCS, then the first
            // identity account, then the DefaultFullName and DefaultEmail settings, then the
            // current Windows account name. The Windows fallback applies to the name only. Each
            // later source fills only a field that is still empty or whitespace.
            fullname = null;
            email = null;

            if (DvcsManager?.Dvcses == null)
            {
                // Returning here skips every later fallback, so both outputs stay null.
                Logger.LogError("DVCS list is null. returning null username and email");
                return;
            }

            // config.userInfo(for each dvcs)
            foreach (IDvcs dvcs in DvcsManager.Dvcses)
            {
                if (dvcs == null)
                {
                    Logger.LogDebug("Unable to determine User information from NULL dvcs");
                    continue;
                }

                var repositoryHandler = dvcs.GetHandler();
                if (repositoryHandler == null)
                {
                    Logger.LogDebug("Unable to get handler for dvcs [{0}]", dvcs.Acronym);
                    continue;
                }

                string fullnameString = null, emailString = null;
                // A later DVCS can overwrite a value found by an earlier one. If the first handler
                // gives only a name and the second gives both a name and an email, the second name
                // wins and the loop stops.
                repositoryHandler.GetGlobalUserDetails(out fullnameString, out emailString);
                if (!string.IsNullOrEmpty(fullnameString))
                    fullname = fullnameString;
                if (!string.IsNullOrEmpty(emailString))
                    email = emailString;
                // The loop ends as soon as both values are filled. Otherwise it goes on to the
                // next DVCS, keeping whatever was found so far.
                if (!string.IsNullOrEmpty(fullname) && !string.IsNullOrEmpty(email))
                {
                    // repository handler worked
                    break;
                }
            }

            // hosted accounts
            var identityAccount = GetDefaultIdentityAccount();
            // The identity account is the first IIdentityAccount in the hosted list's current
            // order, and only its credentials are consulted.
            if (string.IsNullOrWhiteSpace(fullname) && identityAccount?.Credentials != null)
            {
                fullname = identityAccount.Credentials.Username;
            }

            if (string.IsNullOrWhiteSpace(email) && identityAccount?.Credentials != null)
            {
                email = identityAccount.Credentials.Email;
            }

            // user settings fallback
            if (string.IsNullOrWhiteSpace(fullname))
            {
                // These settings are read only when the earlier sources left a value empty or
                // whitespace.
                fullname = ConfigurationManager.GetSettingValue("DefaultFullName", "");
            }
            if (string.IsNullOrWhiteSpace(email))
            {
                email = ConfigurationManager.GetSettingValue("DefaultEmail", "");
            }

            // windows identity fallback
            if (string.IsNullOrEmpty(fullname))
            {
                // Only the name has this last fallback. The email has no source beyond the
                // DefaultEmail setting.
                var currentWindowsIdentity = WindowsIdentity.GetCurrent();
                fullname = currentWindowsIdentity.Name;
            }
        }

        /// <summary>
        /// Starts with an empty handler so the event can be raised without a null check, even when
        /// nothing has subscribed.
        /// </summary>
        public event EventHandler OnAccountsUpdated = (a, d) => { };

        /// <summary>
        /// Shows the account window modally. An account is added only when the dialog result is
        /// true, so cancelling or closing the window changes nothing.
        /// </summary>
        public void PromptAddAccount()
        {
            var dialog = new HostedAccountWindow();
            var vm = new HostedAccountWindowViewModel(
                    InteractionsManager, WebManager, Dispatcher, HostManager, HostUiManager, AuthenticationUiManager,
                    NotificationsManager, this
                );
            dialog.DataContext = vm;
            dialog.Owner = GeneralHelper.GetCurrentWindow();

            DialogFactoryAbstract.ShowDialog(dialog);

            if (vm.DialogResult != null && vm.DialogResult.Value)
            {
                IAccount acc = vm.Account;
                AddHostedAccount(acc);
            }
        }

        public void PromptEditAccount(IAccount account)
        {
            // A null account is ignored and no dialog is shown.
            if (account == null)
            {
                System.Diagnostics.Debug.Assert(true, "oh noes");
                return;
            }

            // The dialog edits a clone, so cancelling leaves the stored account untouched. On OK
            // the original is swapped for the edited copy through ReplaceHostedAccount.
            var clonedAccount = (IAccount) account.Clone();
            var vm = new HostedAccountWindowViewModel(
                    InteractionsManager, WebManager, Dispatcher, HostManager, HostUiManager,
                    AuthenticationUiManager, NotificationsManager, this, clonedAccount
                );
            var dialog = new HostedAccountWindow()
            {
                DataContext = vm,
                Owner = GeneralHelper.GetCurrentWindow()
            };

            DialogFactoryAbstract.ShowDialog(dialog);

            if (vm.DialogResult != null && vm.DialogResult.Value)
            {
                IAccount replace = vm.Account;
                ReplaceHostedAccount(account, replace);
            }
        }

        public bool AddHostedAccount(IAccount account)
        {
            // Marking a new account as default clears the flag on other accounts of exactly the
            // same runtime type. Subclasses count as different types, and accounts equal to the
            // new one are left alone.
            if (account.IsDefaultForType)
            {
                foreach (var a in HostedAccounts.Where(a => a.IsDefaultForType && a.GetType() == account.GetType() && !a.Equals(account)))
                {
                    a.IsDefaultForType = false;
                }
            }

            // There is no duplicate check, and the account is appended at the end rather than
            // placed in display-name order. The whole list is saved to every save-enabled service
            // before listeners are notified. The method always returns true.
            HostedAccounts.Add(account);
            SaveHostedAccounts();
            OnAccountsUpdated(this, EventArgs.Empty);
            return true;
        }

        public bool HasAccountForHost(IHost host)
        {
            return GetAccountsForHost(host).Any();
        }

        public bool HasAccountForHost<T>() where T : IHost
        {
            // Matches on the host's runtime type, unlike HasAccountForHost(IHost), which compares
            // hosts with Equals.
            var account = HostedAccounts.FirstOrDefault(a => a.HostInstance.Host is T);

            return account != null;
        }

        public bool HasAccountOfType<T>() where T : IAccount
        {
            return HostedAccounts.Any(a => a is T);
        }

        public IEnumerable<IAccount> GetAccountsForHost(IHost host)
        {
            // The Where is deferred, so each enumeration reads the current list.
            return HostedAccounts.Where(a => a.HostInstance.Host.Equals(host));
        }

        public IAccount GetAccountForHost(IHost host)
        {
            return GetAccountsForHost(host).FirstOrDefault();
        }

        public bool HasAccountForHostInstance(IHostInstance hostInstance)
        {
            var account = HostedAccounts.FirstOrDefault(a => a.HostInstance.Equals(hostInstance));

            return account != null;
        }

        public IAccount GetDefaultAccount<T>() where T : IAccount
        {
            // When no default account of type T exists, this falls back to the first account of
            // any type. The result may therefore not be a T, and it is null only when the list is
            // empty.
            var account = HostedAccounts.FirstOrDefault(a => a.IsDefaultForType && a is T) ??
                          HostedAccounts.FirstOrDefault();

            return account;
        }

        public IAccount GetDefaultIdentityAccount()
        {
            return HostedAccounts.FirstOrDefault(a => a is IIdentityAccount);
        }

        public bool RemoveHostedAccount(IAccount account)
        {
            // Contains compares using the account's Equals. An unknown account returns false
            // without saving or raising the event.
            if (!HostedAccounts.Contains(account))
            {
                Logger.LogDebug("Attempting to remove an unknown account. Ignoring");
                return false;
            }

            if (account.IsDefaultForType)
            {
                // Hands the default flag to the first other account of the same runtime type, in
                // list order. If there is none, that type is left with no default.
                var firstByType = HostedAccounts.FirstOrDefault(a => a.GetType() == account.GetType() && !a.Equals(account));
                if (firstByType != null)
                {
                    firstByType.IsDefaultForType = true;
                }
            }

            HostedAccounts.Remove(account);
            SaveHostedAccounts();
            OnAccountsUpdated(this, EventArgs.Empty);
            return true;
        }

        public bool ReplaceHostedAccount(IAccount oldAccount, IAccount newAccount)
        {
            // Runs as a remove followed by an add, so the list is saved and OnAccountsUpdated is
            // raised twice, and the new account ends up at the end of the list. If the old account
            // is not found, the new one is not added.
            if (!RemoveHostedAccount(oldAccount))
            {
                Logger.LogDebug("Attempting to replace an unknown account. Ignoring");
                return false;
            }

            return AddHostedAccount(newAccount);
        }

        public List<IAccount> LoadHostedAccounts()
        {
            var loadedAccounts = new List<IAccount>();

            // Services with loading disabled are skipped. Accounts from the remaining services are
            // concatenated in PersistenceServices order.
            foreach (var service in PersistenceServices)
            {
                if (!service.LoadAccountsIsEnabled)
                {
                    Logger.LogDebug("Skipping. Loading from [{0}] is disabled", service.GetType());
                    continue;
                }

                var accounts = service.LoadAccounts();
                var accountsList = accounts.ToList();
                Logger.LogDebug("Loaded [{0}] accounts from [{1}]", accountsList.Count(), service.GetType());
                loadedAccounts.AddRange(accountsList);
            }

            // Accounts count as duplicates when their HostInstance, Credentials and TypeLabel are
            // all equal; anonymous types compare member by member using each member's Equals. The
            // first account met is kept, which is the one from the earliest service. The survivors
            // are then sorted by DisplayName.
            var dedupedById = loadedAccounts.GroupBy(a =>
            {
                return new
                {
                    a.HostInstance,
                    a.Credentials,
                    a.TypeLabel
                };
            }).Select(g => g.First());
            var orderedAccountList = dedupedById.OrderBy(account => account.DisplayName).ToList();

            return orderedAccountList;
        }

        void SaveHostedAccounts()
        {
            foreach (var service in PersistenceServices)
            {
                if (!service.SaveAccountsIsEnabled)
                {
                    Logger.LogDebug("Skipping. Saving to [{0}] is disabled", service.GetType());
                    continue;
                }

                // Each save-enabled service receives the whole current list, not just the change.
                service.SaveAccounts(HostedAccounts);
            }
        }

        public T GetAccount<T>(string accountId) where T : IAccount
        {
            var accounts = HostedAccounts.OfType<T>().EmptyIfNull();

            // Returns the first account of type T whose Id matches, or default(T) when there is
            // none.
            var account = accounts.FirstOrDefault(a => a.Id == accountId);

            return account;
        }
    }
}
