/*
 * Drives the add-or-edit hosted account dialog. Choosing a host reloads the authentication options
 * through the subscription set up first in the constructor, so every later SelectedHost assignment
 * also picks an authentication. Confirm builds a new account from the current fields, gets a
 * secret if the account has none, and checks it against the host. Only on success does it replace
 * Account and set DialogResult to true. Cancel cancels the token passed to the secret prompt.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;

namespace SourceTree.ViewModel.Hosted
{
	/// <summary>
	/// Adds a hosted account, or edits the one given: host, URL, authentication and username; Confirm gets the
	/// secret, checks the login with the host and leaves the account in <see cref="Account"/> with DialogResult true.
	/// </summary>
	public class HostedAccountWindowViewModel : ReactiveObject
	{
		/// <summary>
		/// Shared by Confirm's prompt and CancelCommand and never reset, so a Confirm run after
		/// Cancel gets a token that is already cancelled.
		/// </summary>
		private readonly CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
		private IHostUiOption _selectedHost;
		private IAuthenticationUIOption _selectedAuthentication;
		private ObservableCollection<IAuthenticationUIOption> _authenticationOptions;
		private string _url;
		private string _username;
		private bool _inProgress;
		private bool? _dialogResult;

		public HostedAccountWindowViewModel(IInteractionsManager interactionsManager, IWebManager webManager, IDispatcher dispatcher,
			IHostManager hostManager, IHostUiManager hostUiManager, IAuthenticationUIManager authenticationUIManager,
			INotificationsManager notificationsManager, IAccountManager accountManager, IAccount account = null)
		{
			NotificationsManager = notificationsManager;
			AuthenticationUIManager = authenticationUIManager;
			Account = account;
			Hosts = hostUiManager.GetHostUIOptions<IScmHost>();
			// This must subscribe before SelectedHost is first set below. WhenAnyValue also fires
			// at once with the current value, which is null here and gives an empty list.
			this.WhenAnyValue(vm => vm.SelectedHost).Subscribe(h =>
			{
				AuthenticationOptions = h == null ? new ObservableCollection<IAuthenticationUIOption>() : AuthenticationUIManager.GetAuthenticationUiOptions(h.Host);
				// Prefers the option whose scheme name matches the edited account's, such as
				// "PAT". For a new account or no match it takes the first option, and null if the
				// host offers none.
				SelectedAuthentication = AuthenticationOptions.FirstOrDefault(o => o.AuthenticationScheme.Name == account?.Credentials.AuthenticationScheme.Name) ?? AuthenticationOptions.FirstOrDefault();
			});
			if (account != null)
			{
				Url = account.HostInstance.BaseUrl;
				Username = account.Credentials.Username;
				// If the edited account's host is not in Hosts, SelectedHost stays null and
				// Confirm stays disabled.
				SelectedHost = Hosts.FirstOrDefault(h => h.Id == account.HostInstance.Host.Id);
			}
			else
			{
				SelectedHost = Hosts.FirstOrDefault();
			}

			// Confirm is enabled only with a host and an authentication chosen and no Confirm
			// already running.
			ConfirmCommand = ReactiveCommand.CreateFromTask(Confirm, this.WhenAnyValue(vm => vm.SelectedHost, vm => vm.SelectedAuthentication, vm => vm.InProgress,
				(h, a, busy) => h != null && a != null && !busy));
			CancelCommand = ReactiveCommand.Create(() =>
			{
				_cancelTokenSource.Cancel();
				// Cancelling after a successful Confirm keeps DialogResult true.
				if (DialogResult == null)
					DialogResult = false;
			});
		}

		public event EventHandler RequestWindowFocus;

		public INotificationsManager NotificationsManager { get; }

		public IAuthenticationUIManager AuthenticationUIManager { get; }

		public IAccount Account { get; private set; }

		public ObservableCollection<IHostUiOption> Hosts { get; }

		public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

		public System.Windows.Input.ICommand CancelCommand { get; }

		public IHostUiOption SelectedHost { get => _selectedHost; set => this.RaiseAndSetIfChanged(ref _selectedHost, value); }

		public ObservableCollection<IAuthenticationUIOption> AuthenticationOptions { get => _authenticationOptions; private set => this.RaiseAndSetIfChanged(ref _authenticationOptions, value); }

		public IAuthenticationUIOption SelectedAuthentication { get => _selectedAuthentication; set => this.RaiseAndSetIfChanged(ref _selectedAuthentication, value); }

		public string Url { get => _url; set => this.RaiseAndSetIfChanged(ref _url, value); }

		public string Username { get => _username; set => this.RaiseAndSetIfChanged(ref _username, value); }

		public bool InProgress { get => _inProgress; set => this.RaiseAndSetIfChanged(ref _inProgress, value); }

		public bool? DialogResult { get => _dialogResult; set => this.RaiseAndSetIfChanged(ref _dialogResult, value); }

		private async Task Confirm()
		{
			InProgress = true;
			try
			{
				var scheme = SelectedAuthentication.AuthenticationScheme;
				// The account is always new and built from the current fields; a null Username
				// becomes empty. When editing, only IsDefaultForType is carried over from the old
				// account.
				var account = new ScmAccount(SelectedHost.Host.CreateInstance(Url), scheme.NewCredentials(Username ?? string.Empty), true);
				if (Account != null)
					account.IsDefaultForType = Account.IsDefaultForType;
				var authManager = SelectedAuthentication.RemoteHostAuthenticationManager;
				// A secret already stored for the account skips the prompt. A declined prompt
				// returns with no error, leaving the dialog open.
				if (!authManager.AccountHasSecret(account) && !await authManager.PromptToRefreshSecretAsync(account, _cancelTokenSource.Token))
					return;
				RequestWindowFocus?.Invoke(this, EventArgs.Empty);

				var scmHost = (IScmHost)account.HostInstance.Host;
				var details = await scmHost.GetCurrentUserDetails(account);
				// A failed login shows the host's message and leaves Account unchanged.
				if (!details.Success)
				{
					NotificationsManager.ShowErrorDialog(Labels.PasswordLoginFailed, details.Message);
					return;
				}
				account.Credentials.AvatarURL = details.Result.AvatarURL;
				account.Credentials.DisplayName = details.Result.DisplayName;
				account.Credentials.Id = details.Result.Id;
				Account = account;
				DialogResult = true;
			}
			catch (Exception e)
			{
				// Exceptions from the prompt, the host call or account creation show the same
				// login-failed dialog instead of leaving the command.
				NotificationsManager.ShowErrorDialog(Labels.PasswordLoginFailed, ExceptionHelper.GetErrorDetails(e));
			}
			finally
			{
				// Runs on every path, so Confirm is enabled again.
				InProgress = false;
			}
		}
	}
}
