/*
 * Runs the wizard stage where the user picks a source-control host, an authentication method and
 * credentials, then creates and stores an account. Choosing a host cancels any pending secret
 * prompt, loads that host's existing account, prefers an OAuth option and clears the credential
 * fields. Every field setter re-runs Validate to drive NextButtonEnabled. Finish validates with
 * dialogs and starts FinishAsync, which builds the account, prompts for a secret if none is
 * stored, fetches user details, checks the login, saves, and reports the outcome through Complete.
 * Skip cancels pending prompts and completes the stage as a success.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using slf4net;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Configuration;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.ViewModel.Utils;
using SourceTree.Shared;

namespace SourceTree.UI.ViewModel.Welcome
{
	[Export(typeof (IStage))]
	[TypeConverter(typeof (ViewModelToViewConverter<ScmHostAccountStageViewModel, SourceTree.UI.View.Welcome.ScmHostAccountStagePanel>))]
	public class ScmHostAccountStageViewModel : AbstractStage
	{
		/// <summary>
		/// Supplies the token for secret prompts; the SelectedHost setter cancels and replaces it,
		/// while Skip only cancels it.
		/// </summary>
		private CancellationTokenSource _cancelTokenSource;
		private ObservableCollection<IAuthenticationUIOption> _availableHostAuthentications;
		private bool _passwordCheckInProgress;
		private IAuthenticationUIOption _selectedAuthenticationUiOption;
		private SecureString password;
		private IAccount selectedAccount;
		private IHostUiOption selectedHost;
		private string url;
		private bool urlIsEditable;
		private string username;
		private bool usernameIsRequired;

		[ImportingConstructor]
		public ScmHostAccountStageViewModel(INotificationsManager notificationsManager,
			IConfigurationManager configurationManager,
			IAnalyticsDataManager analyticsdataManager,
			IAccountManager accountManager,
			IAuthenticationUIManager authenticationUIManager,
			[Import("graphical")] IHostUiManager hostUiManager,
			[Import("windowscredentialmanager")] ISecretManager secretManager)
			: base(notificationsManager, configurationManager, analyticsdataManager)
		{
		    Require.ArgumentNotNull(()=> accountManager);
			AccountManager = accountManager;
		    Require.ArgumentNotNull(() => hostUiManager);
			HostUiManager = hostUiManager;
		    Require.ArgumentNotNull(() => authenticationUIManager);
			AuthenticationUIManager = authenticationUIManager;

		    Require.ArgumentNotNull(() => secretManager);
			SecretManager = secretManager;

			InitializeUI();

			// Created after InitializeUI, so the SelectedHost setter that runs during construction
			// finds it null and skips its cancel-and-replace step.
			_cancelTokenSource = new CancellationTokenSource();
		}

		public override int OrderIndex => 3000;

		public override string Title => Localisation.Labels.OnboardingScmHostAccountStageTitle;

		public override bool CanSkip => true; // let the customer skip account setup

		public ObservableCollection<IHostUiOption> Hosts { get; private set; }

		public IAccount SelectedAccount
		{
			get { return selectedAccount; }
			set
			{
				SetProperty(ref selectedAccount, value);

				// A null account clears Username and Url but leaves the password, the
				// authentication choice and UrlIsEditable as they were.
				if (selectedAccount == null)
				{
					Username = null;
					Url = null;
					return;
				}

				Username = selectedAccount.Credentials.Username;
				Url = selectedAccount.HostInstance.BaseUrl;
				// Matches across all known options, not just the host's, and no match sets the
				// selection to null; if the selection changes, its setter's ResetCredentials
				// clears the username copied above.
				SelectedAuthentication = AvailableAuthentications.FirstOrDefault(a => a.AuthenticationScheme.Equals(selectedAccount.Credentials.AuthenticationScheme));

				UrlIsEditable = true;

				// retrieve the existing password if it exists so it's prepared for the update
				var currentPassword = SecretManager.ReadSecretByCategory(selectedAccount.HostInstance.RestCredentialsCategory, AuthenticationHelper.MakeHostUserPasswordKey(AuthenticationHelper.GetHostnameFromUri(selectedAccount.HostInstance.BaseUrl), selectedAccount.Credentials.Username));

				// Goes through SetPasswordField so PasswordChanged subscribers hear about the
				// loaded value, not only property-change listeners.
				SetPasswordField(currentPassword);

				EnableNext();
			}
		}

		public IHostUiOption SelectedHost
		{
			get { return selectedHost; }
			set
			{
				SetProperty(ref selectedHost, value);

				if (selectedHost == null)
				{
					return;
				}

				// Leaving a host abandons any in-flight check: the pending secret prompt is
				// cancelled and a fresh source is made so later prompts do not start out
				// cancelled.
				PasswordCheckInProgress = false;
				if (_cancelTokenSource != null)
				{
					_cancelTokenSource.Cancel();
					_cancelTokenSource = new CancellationTokenSource();
				}

				// Find and set the SelectedAccount - this should be loaded in ctor
				var account = AccountManager.GetAccountForHost(selectedHost.Host);
				// Null when the host has no stored account, which clears Username and Url through
				// the SelectedAccount setter.
				SelectedAccount = account;

				// A single-instance host always uses its canonical URL and locks the field; any
				// other host keeps the account's URL (left editable by SelectedAccount) or,
				// without an account, starts blank and editable.
				var singleInstance = selectedHost.Host as ISingleInstanceHost;
				if (singleInstance != null)
				{
					Url = singleInstance.CanonicalUrl;
					UrlIsEditable = false;
				}
				else if (SelectedAccount == null)
				{
					Url = null;
					UrlIsEditable = true;
				}

				AvailableHostAuthentications = AuthenticationUIManager.GetAuthenticationUiOptions(value.Host);
				// Prefers an option whose scheme is named oauth, compared case-insensitively.
				SelectedAuthentication = AvailableHostAuthentications.FirstOrDefault(a => a.AuthenticationScheme.Name.Equals("oauth", StringComparison.InvariantCultureIgnoreCase));

				// Assumes the host offers at least one option, since First throws on an empty
				// collection.
				if (SelectedAuthentication == null)
				{
					// Fallback: if there's no others, select the first available option: either `basic` or `session`.
					SelectedAuthentication = AvailableHostAuthentications.First();
				}

				// Clears the username and password that the SelectedAccount setter just filled in,
				// so from an existing account only the URL survives a host change.
				ResetCredentials();

				EnableNext();
			}
		}

		/// <summary>
		/// Username, Password and Url each call EnableNext after storing, so the Next button
		/// follows Validate on every edit.
		/// </summary>
		public string Username
		{
			get { return username; }
			set
			{
				SetProperty(ref username, value);
				EnableNext();
			}
		}

		public SecureString Password
		{
			get { return password; }
			set
			{
				SetProperty(ref password, value);

				EnableNext();
			}
		}

		public string Url
		{
			get { return url; }
			set
			{
				SetProperty(ref url, value);
				EnableNext();
			}
		}

		public bool UrlIsEditable
		{
			get { return urlIsEditable; }
			set
			{
				SetProperty(ref urlIsEditable, value);
			}
		}

		/// <summary>
		/// Queries the manager on every read and is not filtered by host; SelectedAccount uses it
		/// to find the account's scheme.
		/// </summary>
		public ObservableCollection<IAuthenticationUIOption> AvailableAuthentications
		{
			get
			{
				return AuthenticationUIManager.GetAuthenticationUiOptions();
			}
		}

		public ObservableCollection<IAuthenticationUIOption> AvailableHostAuthentications
		{
			get { return _availableHostAuthentications; }
			set
			{
				SetProperty(ref _availableHostAuthentications, value);
			}
		}

		public IAuthenticationUIOption SelectedAuthentication
		{
			get { return _selectedAuthenticationUiOption; }
			set
			{
				// SetProperty returns true only for a different value, so re-selecting the current
				// option keeps what was typed.
				if (SetProperty(ref _selectedAuthenticationUiOption, value))
				{
					// Wipe out any data in fields when user changes method of authentication.
					ResetCredentials();
				}

				// New feature: some REST endpoints will take anything you give it, and give back a 200.
				// As such, you can't determine if the login was successful based on that response code alone.
				// In this situation, it can be discerned that the username is irrelevant to the authentication, 
				// and so we should not prompt for a username.
				if (_selectedAuthenticationUiOption == null || _selectedAuthenticationUiOption.AuthenticationScheme == null)
				{
					Logger.Debug("Unable to set labels as SelectedAuthentication or AuthenticationScheme is null");
					// Leaves UsernameIsRequired at its previous value and skips the Next
					// re-evaluation.
					return;
				}
				UsernameIsRequired = _selectedAuthenticationUiOption.AuthenticationScheme.UsernameIsRequired;

				EnableNext();
			}
		}

		/// <summary>
		/// Username is cleared through its setter and the password through SetPasswordField, so
		/// Next is re-evaluated and PasswordChanged fires; Url is left alone.
		/// </summary>
		private void ResetCredentials()
		{
			Username = null;

			SetPasswordField(null);
		}

		public bool UsernameIsRequired
		{
			get { return usernameIsRequired; }
			set
			{
				SetProperty(ref usernameIsRequired, value);
			}
		}

		/// <summary>
		/// Set at the start of FinishAsync and cleared on each of its exits, as well as on a host
		/// change.
		/// </summary>
		public bool PasswordCheckInProgress
		{
			get { return _passwordCheckInProgress; }
			set
			{
				SetProperty(ref _passwordCheckInProgress, value);
			}
		}

		/// <summary>
		/// Raised only by SetPasswordField, not when Password is assigned directly.
		/// </summary>
		public event EventHandler<EventArgs> PasswordChanged;

		private void SetPasswordField(SecureString pwd)
		{
			Password = pwd;
			
			EventHandler<EventArgs> handler = PasswordChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public IAccountManager AccountManager { get; }

		public IHostUiManager HostUiManager { get; }

		public IAuthenticationUIManager AuthenticationUIManager { get; }

		public ISecretManager SecretManager { get; }

		private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof (ScmHostAccountStageViewModel));


		private void InitializeUI()
		{
			// Offers only hosts exposed as IScmHost; each assignment below runs the full
			// SelectedHost setter.
			Hosts = HostUiManager.GetHostUIOptions<IScmHost>();

			// Default to bitbucket
			SelectedHost = Hosts.FirstOrDefault(h => h.Host.Id.Equals("bitbucket", StringComparison.InvariantCultureIgnoreCase));

			if (SelectedHost == null)
			{
				SelectedHost = Hosts.FirstOrDefault(); // if it's not in the list of available hosts, just pick the first one
			}

			// Assumes Hosts is non-empty, as SelectedHost is dereferenced here; replaces the list
			// the setter built with all options whose scheme appears in the host's
			// SupportedAuthSchemes.
			AvailableHostAuthentications = new ObservableCollection<IAuthenticationUIOption>(AvailableAuthentications.Where(ui => SelectedHost.Host.SupportedAuthSchemes.Contains(ui.AuthenticationScheme)));
			// Only fills a still-null selection; an option already chosen by the SelectedHost
			// setter is kept even though the list was just replaced.
			if (SelectedAuthentication == null)
			{
				SelectedAuthentication = AvailableHostAuthentications.FirstOrDefault(a => a.AuthenticationScheme.Name.Equals("oauth", StringComparison.InvariantCultureIgnoreCase));
			}
		}

		public override Task Activated()
		{
			// Marks the stage as in progress on entry; there is no asynchronous work to await.
			InProgress = true;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Runs the same checks in the same order as Validate but shows an error dialog for the
		/// first failure: the username (only when the scheme requires one), then a non-blank URL,
		/// then a URL that parses.
		/// </summary>
		public bool ValidateInteractively()
		{
			if (UsernameIsRequired && string.IsNullOrWhiteSpace(username))
			{
				NotificationsManager.ShowErrorDialog("Error", "Username cannot be empty");
				return false;
			}

			if (string.IsNullOrWhiteSpace(url))
			{
				NotificationsManager.ShowErrorDialog("Error", "Url cannot be empty");
				return false;
			}

			try
			{
				// The Uri string constructor accepts only absolute URIs, so a relative value such
				// as a bare word throws and is reported as invalid.
				var uri = new Uri(url);
			}
			catch (Exception)
			{
				NotificationsManager.ShowErrorDialog("Error", "Url is invalid");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Silent variant that EnableNext calls on every edit; it reads the backing fields
		/// directly.
		/// </summary>
		public bool Validate()
		{
			if (UsernameIsRequired && string.IsNullOrWhiteSpace(username))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(url))
			{
				return false;
			}

			try
			{
				var uri = new Uri(url);
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}


		public override void Finish()
		{
			// Does nothing once the stage is Completed. FinishAsync is started without awaiting,
			// so Finish returns before the account is checked and the outcome arrives through
			// Complete.
			if (!Completed && ValidateInteractively())
				_ = FinishAsync();
		}

		private bool _nextEnabled;

		public override bool NextButtonEnabled => _nextEnabled;

		/// <summary>
		/// The backing field's name differs from the property's, so the property name is passed for
		/// change notification.
		/// </summary>
		private void EnableNext() => SetProperty(ref _nextEnabled, Validate(), nameof(NextButtonEnabled));

		private async Task<bool> FinishAsync()
		{
			// Disables Next for the attempt; only a later EnableNext call from a field setter
			// turns it back on.
			SetProperty(ref _nextEnabled, false, nameof(NextButtonEnabled));

			// When the scheme requires a username, CreateAccount has already saved the typed
			// password as the secret before the HasSecret check below.
			var account = CreateAccount(SelectedHost.Host, url, username);
			PasswordCheckInProgress = true;

			// Each failing step clears the progress flag and calls Complete(false).
			if (!HasSecret(account))
			{
				bool secret = await GetSecret(account);
				if (!secret)
				{
					PasswordCheckInProgress = false;
					Complete(false);
					return false;
				}
			}

			bool userDetailsComplete = await CompleteUserDetails(account);
			if (!userDetailsComplete)
			{
				PasswordCheckInProgress = false;
				Complete(false);
				return false;
			}

			bool checkAuthentication = await CheckAuthentication(account);
			if (!checkAuthentication)
			{
				PasswordCheckInProgress = false;
				Complete(false);
				return false;
			}

			SaveAccount(account, Password);
			// Re-selecting the saved account refreshes the fields from it, including the password
			// read back from the secret store.
			SelectedAccount = account;
			PasswordCheckInProgress = false;
			Complete(true);
			return true;
		}

		private async Task<bool> CompleteUserDetails(IAccount account)
		{
			if (account == null)
			{
				Logger.Debug("Account is null, returning false");
				return false;
			}

			if (account.HostInstance == null)
			{
				Logger.Debug("HostInstance is null, returning false");
				return false;
			}

			var scmHost = account.HostInstance.Host as IScmHost;

			try
			{
				var userDetailsResult = await scmHost.GetCurrentUserDetails(account);
				// A failed result shows the host's message with the underlying exception details
				// and stops the finish.
				if (userDetailsResult.Success == false)
				{
					NotificationsManager.ShowErrorDialog(Localisation.Labels.PasswordLoginFailed, userDetailsResult.Message, userDetailsResult.UnderlyingException.GetErrorDetails());
					return false;
				}

				// Replaces the typed username with the one the host reports and copies the host's
				// id, avatar and display name into the credentials.
				Username = userDetailsResult.Result.Username;
				account.Credentials.AvatarURL = userDetailsResult.Result.AvatarURL;
				account.Credentials.DisplayName = userDetailsResult.Result.DisplayName;
				account.Credentials.Id = userDetailsResult.Result.Id;

				// assuming all accounts added in ScmHostAccountStage are "default" accounts
				account.IsDefaultForType = true;
				return true;
			}
			catch (Exception e)
			{
				// Any exception from the lookup becomes a failure dialog instead of propagating
				// out of the unawaited FinishAsync.
				Logger.Debug("Refresh secret failed");
				NotificationsManager.ShowErrorDialog(Localisation.Labels.PasswordLoginFailed, e.GetErrorDetails());
				return false;
			}
		}

		private bool HasSecret(ScmAccount account)
		{
			return SelectedAuthentication.RemoteHostAuthenticationManager.AccountHasSecret(account);
		}

		private async Task<bool> GetSecret(IAccount account)
		{
			try
			{
				// The token is cancelled when the host changes or the stage is skipped; any
				// exception the prompt throws is shown and treated as failure.
				return await SelectedAuthentication.RemoteHostAuthenticationManager.PromptToRefreshSecretAsync(account, _cancelTokenSource.Token);
			}
			catch (Exception e)
			{
				Logger.Debug("Refresh secret failed");
				NotificationsManager.ShowErrorDialog(Localisation.Labels.PasswordLoginFailed, e.GetErrorDetails());
				return false;
			}
		}

		private async Task<bool> CheckAuthentication(ScmAccount account)
		{
			if (account == null)
			{
				Logger.Debug("Account is null, returning null");
				return false;
			}

			// Accounts whose Authenticate flag is false fail the check outright.
			if (account.Authenticate == false)
			{
				Logger.Debug("Account is not set to be authenticated");

				return false;
			}

			return await CheckAuthenticationLogin(account);
		}

		private async Task<bool> CheckAuthenticationLogin(IAccount account)
		{
			// Clears the progress flag before contacting the host.
			PasswordCheckInProgress = false;
			
			if (account == null)
			{
				Logger.Debug("Account is null, returning false");
				return false;
			}

			if (account.HostInstance == null)
			{
				Logger.Debug("HostInstance is null, returning false");
				return false;
			}

			var scmHost = account.HostInstance.Host as IScmHost;
			if (scmHost == null)
			{
				Logger.Debug("Unable to determine ScmHost");
				return false;
			}

			var authenticatedDetailsResult = await scmHost.CheckLogin(account);
			if (authenticatedDetailsResult.Success == false)
			{
				// When the host returns no message, falls back to a localised template filled with
				// the host's display name and the current Username.
				NotificationsManager.ShowErrorDialog(Localisation.Labels.PasswordLoginFailed, string.IsNullOrEmpty(authenticatedDetailsResult.Message) ? string.Format(Localisation.Messages.ApiAuthenticationErrorMsg, account.HostInstance.Host.DisplayName, Username) : authenticatedDetailsResult.Message);
				return false;
			}

			return true;
		}


		private void SaveAccount(IAccount account, SecureString secret)
		{
			// The event name embeds the host's AnalyticsId (an id of abc gives account_added_abc)
			// and is tagged with the source and the scheme name.
			AnalyticsDataManager.AddInteraction(string.Format("account_added_{0}", account.HostInstance.Host.AnalyticsId), new[] {"Source", "Welcome Wizard", "authType", account.Credentials.AuthenticationScheme.Name });
			AccountManager.AddHostedAccount(account);
		}

		private ScmAccount CreateAccount(IHost host, string url, string username)
		{
			var hostInstance = host.CreateInstance(url);
			// A null username is passed to the scheme as an empty string.
			var credentials = SelectedAuthentication.AuthenticationScheme.NewCredentials(username ?? string.Empty);
			ScmAccount account = new ScmAccount(hostInstance, credentials, true);

			// Only username-based schemes store the typed password here; the others rely on
			// HasSecret and the prompt in FinishAsync.
			if (SelectedAuthentication.AuthenticationScheme.UsernameIsRequired)
			{
				SelectedAuthentication.RemoteHostAuthenticationManager.SaveSecret(account, Password);
			}

			return account;
		}

		public override void Skip()
		{
			// Cancels any pending secret prompt without replacing the source, then completes the
			// stage as a success.
			_cancelTokenSource.Cancel();
			AnalyticsDataManager.AddInteraction("remote_account_stage_skipped", new[] {"Source", "Welcome Wizard"});
			Complete(true);
		}
	}
}
