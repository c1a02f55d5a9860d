/*
 * View model for the authentication preferences page. It merges two sources into one bindable
 * list: credentials found in the secret store and mutable hosted accounts from the account
 * manager. LoadAuthDetails fills SavedPasswordList, and each change to that list's count makes the
 * constructor's subscription rebuild DvcsAccountList. RefreshEditableAccountList then joins the
 * hosted accounts with those rebuilt entries. The add, edit, delete and set-default commands run
 * on the main-thread scheduler and use modal dialogs or confirmations. After a successful change
 * they call RefreshEditableAccountList, so the list is rebuilt from the stores rather than patched
 * in place.
 */
using System.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Security;

using ReactiveUI;
using ReactiveUI.Legacy;

using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.ViewModel.Hosted;
using SourceTree.Model;
using SourceTree.Shared;
using SourceTree.View.Hosted;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Scheduler;
using SourceTree.Web;
using SourceTree.Configuration;
using SourceTree.Instances;
using SourceTree.Notifications;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.View.Preferences;

namespace SourceTree.ViewModel.Preferences
{
	public class PreferencesAuthenticationViewModel : ReactiveObject
	{
		#region Logging

		static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(PreferencesAuthenticationViewModel));

		#endregion Logging

		#region Fields

		private bool? _dialogResult;
		private ReactiveList<AccountUI> _DvcsAccountList;
		private ReactiveList<AccountUI> _editableAccountList;
		/// <summary>
		/// Rows read from the secret store: Item1 is the stored target key and Item2 the username.
		/// Item4 is true when a companion "/refresh_token" entry exists for the same target, and it
		/// later selects OAuth credentials.
		/// </summary>
		private ReactiveList<Tuple<string, string, string, bool>> _savedPasswordList;
		private HostUsernameDetails _selectedDefaultUsername;

		#endregion Fields

		#region Properties
		public PreferencesAuthenticationViewModel(IAccountManager accountManager, INotificationsManager notificationsManager, IWebManager webManager,
			IDispatcher dispatcher, IInteractionsManager interactionsManager, IHostManager hostManager, IHostUiManager hostUiManager,
			IAuthenticationUIManager authenticationUiManager, ISecretManager secretManager, IConfigurationManager configurationManager)
		{
			// Validate and assign the constructor parameters to the public read-only properties. These are available to any code that needs a
			// reference to them.
			Require.ArgumentNotNull(() => interactionsManager);
			InteractionsManager = interactionsManager;

			Require.ArgumentNotNull(() => webManager);
			WebManager = webManager;

			Require.ArgumentNotNull(() => dispatcher);
			Dispatcher = dispatcher;

			Require.ArgumentNotNull(() => notificationsManager);
			NotificationsManager = notificationsManager;

			Require.ArgumentNotNull(() => hostManager);
			HostManager = hostManager;

			Require.ArgumentNotNull(() => hostUiManager);
			HostUiManager = hostUiManager;

			Require.ArgumentNotNull(() => authenticationUiManager);
			AuthenticationUIManager = authenticationUiManager;

			Require.ArgumentNotNull(() => accountManager);
			AccountManager = accountManager;

			Require.ArgumentNotNull(() => secretManager);
			SecretManager = secretManager;

			DvcsAccountList = new ReactiveList<AccountUI>();

			SavedPasswordList = new ReactiveList<Tuple<string, string, string, bool>>();

			// Watches the count of SavedPasswordList, so the Clear and AddRange in LoadAuthDetails
			// both trigger a rebuild of DvcsAccountList. This must be subscribed before
			// RefreshEditableAccountList runs below, or the first load would leave DvcsAccountList
			// empty.
			var IAccountChanged = Observable.Merge(
				this.WhenAnyObservable(vm => vm.SavedPasswordList.CountChanged)
			);

			IAccountChanged.Subscribe(_ => {
				// Each saved target becomes an AskpassAccount: credentials come from the key and
				// username, the host comes from the key, and the culture comes from the "Language"
				// setting. The second AccountUI argument is true only when the key has no "@"
				// part. The query is deferred, so it reads SavedPasswordList when the foreach
				// below runs.
				var dvcsAccounts = from hud in SavedPasswordList select new AccountUI(new AskpassAccount(
					GetCredentialsFromCredentialManagerTarget(hud.Item1, hud.Item2, hud.Item4),
					GetHostNameFromCredentialManagerTarget(hud.Item1),
					hud.Item1,
					new CultureInfo(configurationManager.GetSettingValue<string>("Language", string.Empty))
				), !CredentialManagerTargetContainsUsername(hud.Item1));

				// The same list instance is reused, so bound views see Clear and Add notifications
				// instead of a property replacement.
				DvcsAccountList.Clear();
				foreach (AccountUI ac in dvcsAccounts)
				{
					DvcsAccountList.Add(ac);
				}
			});

			// Performs the initial load, which also populates DvcsAccountList through the
			// subscription above.
			RefreshEditableAccountList();

			// wire up commands
			CloseCommand = ReactiveCommand.Create(Close, null, RxApp.MainThreadScheduler);

			AddCommand = ReactiveCommand.Create(Add, null, RxApp.MainThreadScheduler);

			// Commands that take a selection do nothing when it is null, so they can be invoked
			// with no row selected.
			DeleteCommand = ReactiveCommand.Create<AccountUI>(selectedAccount =>
			{
				if (selectedAccount != null)
				{
					Delete(selectedAccount);
				}
			}, null, RxApp.MainThreadScheduler);

			EditCommand = ReactiveCommand.Create<AccountUI>(selectedAccount =>
			{
				if (selectedAccount != null)
				{
					Edit(selectedAccount);
				}
			}, null, RxApp.MainThreadScheduler);

			SetDefaultForTypeCommand = ReactiveCommand.Create<AccountUI>(selectedAccount =>
			{
				// The defaultable check is repeated here so the action is skipped even if the view
				// does not disable the command.
				if (selectedAccount != null && IsAccountDefaultableForType(selectedAccount))
				{
					SetAsDefaultForType(selectedAccount);
				}
			}, null, RxApp.MainThreadScheduler);

			SetDefaultForHostCommand = ReactiveCommand.Create<AccountUI>(selectedAccount =>
			{
				if (selectedAccount != null && IsAccountDefaultableForHost(selectedAccount))
				{
					SetAsDefaultForHost(selectedAccount);
				}
			}, null, RxApp.MainThreadScheduler);

		}

		/// <summary>
		/// Reloads secrets first, because LoadAuthDetails drives DvcsAccountList, which the merge
		/// below reads.
		/// </summary>
		private void RefreshEditableAccountList()
		{
			LoadAuthDetails();

			// Only mutable hosted accounts are listed. The flag is true when some saved entry has
			// no "@", resolves to this account's domain, and stores this account's username.
			IEnumerable<AccountUI> tempHostedAccounts = from a in AccountManager.HostedAccounts
														where a.IsMutable
														select new AccountUI(a, SavedPasswordList.Any(p => !p.Item1.Contains("@") && GetHostNameFromCredentialManagerTarget(p.Item1).Equals(a.HostInstance.Domain) && p.Item2.Equals(a.Credentials.Username)));

			List<AccountUI> accounts = new List<AccountUI>();
			accounts.AddRange(tempHostedAccounts);
			// tempHostedAccounts is deferred and yields new AccountUI objects on each enumeration,
			// so the Except relies on EditableAccountComparer rather than reference equality.
			// Secret-store entries matching a hosted account are dropped, and Except also removes
			// duplicates within DvcsAccountList.
			accounts.AddRange(DvcsAccountList.Except(tempHostedAccounts, new EditableAccountComparer()));

			// Created on the first call (from the constructor) and reused afterwards so existing
			// bindings keep the same instance.
			if (EditableAccountList == null)
			{
				EditableAccountList = new ReactiveList<AccountUI>();
			}

			EditableAccountList.Clear();
			// Groups by account type, highest first, then sorts by Id within each type.
			foreach (var acc in accounts.OrderByDescending(a => a.Type).ThenBy(a => a.Id))
			{
				EditableAccountList.Add(acc);
			}
		}

		public IInteractionsManager InteractionsManager { get; }

		public IWebManager WebManager { get; }

		public IDispatcher Dispatcher { get; }

		public INotificationsManager NotificationsManager { get; }

		public IHostManager HostManager { get; }

		public IHostUiManager HostUiManager { get; }

		public IAuthenticationUIManager AuthenticationUIManager { get; }

		public IAccountManager AccountManager { get; }

		public ISecretManager SecretManager { get; }

		public ReactiveCommand<Unit, Unit> CloseCommand { get; }

		public ReactiveCommand<Unit, Unit> AddCommand { get; }

		public ReactiveCommand<AccountUI, Unit> DeleteCommand { get; }

		public ReactiveCommand<AccountUI, Unit> SetDefaultForTypeCommand { get; }

		public ReactiveCommand<AccountUI, Unit> SetDefaultForHostCommand { get; }

		private bool IsAccountDefaultableForHost(AccountUI selectedAccount)
		{
			return selectedAccount.IsDefaultableIdentityForHost;
		}

		private bool IsAccountDefaultableForType(AccountUI selectedAccount)
		{
			return selectedAccount.IsDefaultableForType;
		}

		private void SetAsDefaultForHost(AccountUI selectedAccount)
		{
			// The list is rebuilt only when the user confirmed; a cancelled dialog leaves
			// everything as it was.
			if (!SetDefaultIdentityForHost(selectedAccount.Account))
			{
				return;
			}

			RefreshEditableAccountList();
		}

		private void SetAsDefaultForType(AccountUI selectedAccount)
		{
			if (!SetDefaultForType(selectedAccount.Account))
			{
				return;
			}

			RefreshEditableAccountList();
		}
		/// <summary>
		/// After confirmation, each secret category of the account is processed. The secret stored
		/// under the key built with the username is copied to the key built with a null username.
		/// Existing entries under that key and its "/refresh_token" companion are deleted first.
		/// Only the category varies per iteration, so two categories mean the same copy in two
		/// categories.
		/// </summary>
		private bool SetDefaultIdentityForHost(IAccount selectedAccount)
		{
			if (!NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmDefaultAccountTitle,
				string.Format(Messages.ConfirmDefaultDvcsAccountFormat, selectedAccount.Credentials.Username, selectedAccount.HostInstance.Domain)))
			{
				return false;
			}
			IEnumerable<Tuple<string, string>> oldSecretKeys = selectedAccount.GetSecretKeys();

			foreach (var oldSecretKey in oldSecretKeys)
			{
				string oldKey = selectedAccount.Credentials.GetSecretKey(selectedAccount.HostInstance.BaseUrl, selectedAccount.Credentials.Username);
				SecureString oldSecret = SecretManager.ReadSecretByCategory(oldSecretKey.Item1, oldKey);
				SecureString oldRefreshSecret = SecretManager.ReadSecretByCategory(oldSecretKey.Item1, oldKey + "/refresh_token");
				string key = selectedAccount.Credentials.GetSecretKey(selectedAccount.HostInstance.BaseUrl, null);
				string name = selectedAccount.Credentials.Username;
				SecretManager.DeleteSecretByCategory(oldSecretKey.Item1, key);
				SecretManager.DeleteSecretByCategory(oldSecretKey.Item1, key + "/refresh_token");
				SecretManager.SaveSecretByCategory(oldSecretKey.Item1, key, name, oldSecret);

				// A refresh token is rewritten only if one was found under the old key, so
				// basic-auth secrets get no empty companion.
				if (oldRefreshSecret != null)
				{
					SecretManager.SaveSecretByCategory(oldSecretKey.Item1, key + "/refresh_token", name, oldRefreshSecret);
				}
			}

			return true;
		}
		private bool SetDefaultForType(IAccount selectedAccount)
		{
			if (!NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmDefaultAccountTitle,
				string.Format(Messages.ConfirmDefaultScmAccountFormat, selectedAccount.Credentials.Username, selectedAccount.HostInstance.Domain, selectedAccount.TypeLabel)))
			{
				return false;
			}

			// The account is replaced by itself so the account manager applies the changed
			// IsDefaultForType flag.
			selectedAccount.IsDefaultForType = true;
			AccountManager.ReplaceHostedAccount(selectedAccount, selectedAccount);
			return true;
		}

		private void Close()
		{
		}

		public bool? DialogResult
		{
			get => _dialogResult;
			set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
		}

		private void Add()
		{
			HostedAccountWindow hostedAccountWindow = new HostedAccountWindow();

			// Null is passed in the last position, where EditScmAccount passes an existing
			// account, so the window starts with no account.
			HostedAccountWindowViewModel hostedAccountViewModel = new HostedAccountWindowViewModel(
				InteractionsManager, WebManager, Dispatcher, HostManager,
				HostUiManager, AuthenticationUIManager, NotificationsManager, AccountManager, null
			);

			hostedAccountWindow.DataContext = hostedAccountViewModel;
			hostedAccountWindow.Owner = GeneralHelper.GetCurrentWindow();
			DialogFactoryAbstract.ShowDialog(hostedAccountWindow);

			// Only an explicit true result adds the account; false or null, for example a closed
			// window, changes nothing.
			if (hostedAccountViewModel.DialogResult.HasValue && hostedAccountViewModel.DialogResult.Value)
			{
				IAccount newHostedAccount = hostedAccountViewModel.Account;
				AccountManager.AddHostedAccount(newHostedAccount);
				RefreshEditableAccountList();
			}
		}

		private void Delete(AccountUI selectedAccount)
		{
			// AskpassAccount rows exist only as secrets, so deleting one just removes its secrets.
			// Other accounts are also removed from the account manager and need an OK confirmation
			// instead of Yes.
			if (selectedAccount.Account is AskpassAccount)
			{
				if (!DeleteDvcsAccount(selectedAccount.Account))
				{
					return;
				}
			}
			else
			{
				if (!DeleteFullAccount(selectedAccount.Account))
				{
					return;
				}
			}

			RefreshEditableAccountList();
		}

		private bool DeleteDvcsAccount(IAccount selectedAccount)
		{
			if (!NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmDeleteTitle, Messages.ConfirmDeletePassword))
			{
				return false;
			}

			DeleteAccountSecretKeys(selectedAccount);

			return true;
		}

		private bool DeleteFullAccount(IAccount selectedAccount)
		{
			if (!NotificationsManager.ShowNotificationDialogWithOKConfirmation(Messages.ConfirmDeleteTitle,
				Messages.ConfirmDeleteHostedAccountMsg))
			{
				return false;
			}

			AccountManager.RemoveHostedAccount(selectedAccount);
			DeleteAccountSecretKeys(selectedAccount);

			return true;
		}

		/// <summary>
		/// Null is ignored. For each category and key pair, both the key and its "/refresh_token"
		/// companion are deleted, so no orphan token keeps a row's OAuth flag alive.
		/// </summary>
		private void DeleteAccountSecretKeys(IAccount selectedAccount)
		{
			if (selectedAccount == null) return;

			IEnumerable<Tuple<string, string>> keys = selectedAccount.GetSecretKeys();

			foreach (var key in keys)
			{
				SecretManager.DeleteSecretByCategory(key.Item1, key.Item2);
				SecretManager.DeleteSecretByCategory(key.Item1, key.Item2 + "/refresh_token");
			}
		}

		/// <summary>
		/// Rebuilt from SavedPasswordList by the constructor's subscription; each entry wraps an
		/// AskpassAccount.
		/// </summary>
		public ReactiveList<AccountUI> DvcsAccountList
		{
			get => _DvcsAccountList;
			set => this.RaiseAndSetIfChanged(ref _DvcsAccountList, value);
		}

		public ReactiveList<AccountUI> EditableAccountList
		{
			get => _editableAccountList;
			set => this.RaiseAndSetIfChanged(ref _editableAccountList, value);
		}

		public ReactiveCommand<AccountUI, Unit> EditCommand { get; }

		private void Edit(AccountUI selectedAccount)
		{
			if (selectedAccount.Account is AskpassAccount)
			{
				if (!EditDvcsAccount(selectedAccount.Account))
				{
					return;
				}
			}
			else
			{
				if (EditScmAccount(selectedAccount.Account) == false)
				{
					return;
				}
			}

			RefreshEditableAccountList();
		}

		private bool EditDvcsAccount(IAccount selectedAccount)
		{
			ValueEditorWindow dialog = new ValueEditorWindow(Labels.EditPassword, string.Format(Labels.EditPasswordHeader, selectedAccount.Credentials.Username, selectedAccount.HostInstance.Domain), Labels.PasswordLabel, true);

			// Set the parent window of the dialog box
			dialog.Owner = GeneralHelper.GetCurrentWindow();

			// Show the dialog as a modal dialog box
			DialogFactoryAbstract.ShowDialog(dialog);

			// Process data entered by user if the user given some data
			if (dialog.Cancelled == false)
			{
				try
				{
					// The new password is saved under the host and username key in every secret
					// category of the account. A failure shows an error and returns false, so the
					// list is not refreshed.
					string userKey = AuthenticationHelper.MakeHostUserPasswordKey(selectedAccount.HostInstance.Domain, selectedAccount.Credentials.Username);

					IEnumerable<Tuple<string, string>> secretKeys = selectedAccount.GetSecretKeys();

					// This will apply to *all* identity matches
					foreach (var secretKey in secretKeys)
					{
						SecretManager.SaveSecretByCategory(secretKey.Item1, userKey, selectedAccount.Credentials.Username, dialog.SecureValueBox.SecurePassword);
					}
					return true;
				}
				catch (Exception ex)
				{
					NotificationsManager.ShowErrorDialog(Messages.SavePasswordErrorTitle, string.Format(Messages.SavePasswordErrorMsg, selectedAccount.HostInstance.Domain, DebugTools.FullExceptionMessage(ex)));
					return false;
				}
			}
			return false;
		}

		private bool EditScmAccount(IAccount selectedAccount)
		{
			// The editor works on a clone, so cancelling leaves the selected account untouched. On
			// OK the original is swapped for the edited result.
			IAccount originalAccount = (IAccount)((ICloneable)selectedAccount).Clone();

			HostedAccountWindowViewModel hostedAccountViewModel = new HostedAccountWindowViewModel(
				InteractionsManager, WebManager, Dispatcher, HostManager,
				HostUiManager, AuthenticationUIManager, NotificationsManager, AccountManager, originalAccount
			);

			HostedAccountWindow hostedAccountWindow = new HostedAccountWindow();
			hostedAccountWindow.DataContext = hostedAccountViewModel;
			hostedAccountWindow.Owner = GeneralHelper.GetCurrentWindow();
			DialogFactoryAbstract.ShowDialog(hostedAccountWindow);

			if (hostedAccountViewModel.DialogResult.HasValue && hostedAccountViewModel.DialogResult.Value)
			{
				AccountManager.ReplaceHostedAccount(selectedAccount, hostedAccountViewModel.Account);
				return true;
			}
			return false;

		}

		/// <summary>
		/// Null is not editable. AskpassAccount rows need IsEditable plus a basic-auth scheme;
		/// other accounts depend only on IsEditable.
		/// </summary>
		private bool IsAccountEditable(AccountUI selectedAccount)
		{
			if (selectedAccount == null)
			{
				return false;
			}
			else if (selectedAccount.Account is AskpassAccount)
			{
				return selectedAccount.IsEditable && selectedAccount.Credentials.AuthenticationScheme is BasicAuthAuthenticationScheme;
			}
			else
			{
				return selectedAccount.IsEditable;
			}
		}


		/// <summary>
		/// Changes to its count drive the rebuild of DvcsAccountList.
		/// </summary>
		public ReactiveList<Tuple<string, string, String, bool>> SavedPasswordList
		{
			get => _savedPasswordList;
			set => this.RaiseAndSetIfChanged(ref _savedPasswordList, value);
		}

		private void LoadAuthDetails()
		{
			SavedPasswordList.Clear();

			List<Tuple<string, string, string>> results = new List<Tuple<string, string, string>>();

			// Secret categories are the distinct DVCS names supported by SCM hosts, plus the fixed
			// "sourcetree" category read below.
			List<string> hostSCMs = HostManager.Hosts.Where(h => h is IScmHost).SelectMany(h => (h as IScmHost).SupportedDvcses).Distinct().ToList();

			foreach (string hostSCM in hostSCMs)
			{
				results.AddRange(SecretManager.ReadAllEntriesByCategory(hostSCM));
			}

			results.AddRange(SecretManager.ReadAllEntriesByCategory("sourcetree"));

			if (results != null && results.Any())
			{
				IEnumerable<string> secretTargets = results.Select(s => s.Item1);
				// Refresh-token entries are not listed themselves, but their presence sets Item4.
				// For example, entries "X" and "X/refresh_token" produce one row for "X" with
				// Item4 true.
				SavedPasswordList.AddRange(results.Where(p => !p.Item1.EndsWith("/refresh_token")).Select(t => new Tuple<string, string, string, bool>(t.Item1, t.Item2, t.Item3, secretTargets.Contains($"{t.Item1}/refresh_token"))));
			}
		}

		private string GetHostNameFromCredentialManagerTarget(string key)
		{
			int usernamePos = -1;
			if ((usernamePos = key.IndexOf("@")) >= 0)
			{
				return key.Substring(usernamePos + 1);
			}
			List<string> hostSCMs = HostManager.Hosts.Where(h => h is IScmHost).SelectMany(h => (h as IScmHost).SupportedDvcses).Distinct().ToList();

			foreach (var hostSCM in hostSCMs)
			{
				string hostUrl = $"{hostSCM}:http://";
				string hostUrl2 = $"{hostSCM}:https://";

				if (key.StartsWith(hostUrl))
				{
					return key.Substring(hostUrl.Length);

				}
				else if (key.StartsWith(hostUrl2))
				{
					return key.Substring(hostUrl2.Length);
				}
				// no match, fall through;
			}
			return key;
		}

		private static IUserCredentials GetCredentialsFromCredentialManagerTarget(string key, string username, bool isOauth)
		{
			string authUsername = username;
			int hostStartPos = key.IndexOf("://") + 3;
			int hostEndPos = -1;
			if ((hostEndPos = key.IndexOf("@")) >= 0)
			{
				if (hostEndPos > hostStartPos)
				{
					int usernameLength = hostEndPos - hostStartPos;
					authUsername = key.Substring(hostStartPos, usernameLength);
				}
			}

			if (isOauth)
			{
				return new OAuthTwoZeroCredentials(authUsername);
			}
			else
			{
				return new BasicAuthCredentials(authUsername);
			}
		}
		/* 
		 * URL format in Credential Manager should contain '@' if there is a username stored
		 * >= 0 means a match is found and username exists
		 * < 0 means no match and no username, password only
		 */
		private static bool CredentialManagerTargetContainsUsername(string key)
		{
			return key.IndexOf("@") >= 0;
		}

		public HostUsernameDetails SelectedDefaultUsername
		{
			get => _selectedDefaultUsername;
			set => this.RaiseAndSetIfChanged(ref _selectedDefaultUsername, value);
		}

		/// <summary>
		/// Offers a single creatable type, SCM accounts, labelled with the accounts caption.
		/// </summary>
		public IEnumerable<Tuple<Type, string>> CreateableAccountTypes
		{
			get
			{
				List<Tuple<Type, string>> accounts = new List<Tuple<Type, string>>();

				accounts.Add(new Tuple<Type, string>(typeof(IScmAccount), Labels.Accounts));

				return accounts;
			}
		}
		#endregion Properties
	}
	/// <summary>
	/// Used by the Except in RefreshEditableAccountList. Except compares hash codes before calling
	/// Equals, so two rows count as the same only when both their username and domain hash and
	/// their Id agree.
	/// </summary>
	public class EditableAccountComparer : IEqualityComparer<AccountUI>
	{
		public bool Equals(AccountUI x, AccountUI y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}

			if (x is null || y is null)
			{
				return false;
			}

			// Equality is decided by Id alone once references and nulls are handled.
			return x.Id.Equals(y.Id);
		}

		public int GetHashCode(AccountUI account)
		{
			if (account == null)
			{
				return 0;
			}
			// Strip refresh token tag to facilitate correct hashing
			int hashUsername = account.Credentials.Username == null ? 0 : account.Credentials.Username.GetHashCode();
			// The two hashes are combined with XOR, and a null username or domain contributes 0.
			int hashHostname = account.HostInstance.Domain == null ? 0 : account.HostInstance.Domain.Replace("/refresh_token", string.Empty).GetHashCode();

			//Calculate the hash code for the account.
			return hashUsername ^ hashHostname;
		}
	}
}
