/*
 * Keeps only the given accounts whose host is an SCM host and preselects the first one, which in
 * turn preselects that account's first owner. The create command stays disabled until an account
 * is chosen and the name has non-whitespace text. Running it asks the account's host to create a
 * Git repository and sets DialogResult to true only when the host reports success. A failed result
 * or a thrown exception shows an error dialog and leaves DialogResult as it was, so the window
 * stays open for another try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.Web;

namespace SourceTree.ViewModel.Hosted
{
	/// <summary>
	/// Creates a repository on the host of the chosen account (under the chosen owner where the host lists owners);
	/// DialogResult is true once the host created it.
	/// </summary>
	public class HostedCreateRepoWindowViewModel : ReactiveObject
	{
		/// <summary>
		/// Owner names keyed by account username; Owners looks the selected account's username up
		/// here, e.g. key "user1" gives ["user1", "team-x"].
		/// </summary>
		private readonly Dictionary<string, List<string>> _ownersByAccount;
		private IAccount _selectedAccount;
		private string _selectedOwner;
		private string _name;
		private string _description;
		/// <summary>
		/// New repositories start private unless the user clears the option.
		/// </summary>
		private bool _isPrivate = true;
		private bool? _dialogResult;

		public HostedCreateRepoWindowViewModel(IWebManager webManager, IDispatcher dispatcher, IHostManager hostManager, INotificationsManager notificationsManager,
			Dictionary<string, List<string>> ownersByAccount, IEnumerable<IAccount> accounts)
		{
			NotificationsManager = notificationsManager;
			_ownersByAccount = ownersByAccount;
			Accounts = accounts.Where(a => a.HostInstance?.Host is IScmHost).ToList();
			SelectedAccount = Accounts.FirstOrDefault();
			CreateCommand = ReactiveCommand.CreateFromTask(Create, this.WhenAnyValue(vm => vm.SelectedAccount, vm => vm.Name, (a, n) => a != null && !string.IsNullOrWhiteSpace(n)));
			CancelCommand = ReactiveCommand.Create(() => { DialogResult = false; });
		}

		public INotificationsManager NotificationsManager { get; }

		public List<IAccount> Accounts { get; }

		/// <summary>
		/// Empty when no account is selected, the account has no credentials or username, or its
		/// username has no entry in the dictionary.
		/// </summary>
		public IEnumerable<string> Owners => SelectedAccount?.Credentials?.Username is string user && _ownersByAccount.TryGetValue(user, out var owners) ? owners : Enumerable.Empty<string>();

		public IAccount SelectedAccount
		{
			get => _selectedAccount;
			set
			{
				this.RaiseAndSetIfChanged(ref _selectedAccount, value);
				// These two steps run on every assignment, even an unchanged one: Owners depends
				// on the account, so its change is announced, and the owner is reset to the new
				// list's first entry, or null when the list is empty.
				this.RaisePropertyChanged(nameof(Owners));
				SelectedOwner = Owners.FirstOrDefault();
			}
		}

		public string SelectedOwner { get => _selectedOwner; set => this.RaiseAndSetIfChanged(ref _selectedOwner, value); }

		public string Name { get => _name; set => this.RaiseAndSetIfChanged(ref _name, value); }

		public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }

		public bool IsPrivate { get => _isPrivate; set => this.RaiseAndSetIfChanged(ref _isPrivate, value); }

		public bool? DialogResult { get => _dialogResult; set => this.RaiseAndSetIfChanged(ref _dialogResult, value); }

		public ReactiveCommand<Unit, Unit> CreateCommand { get; }

		public ReactiveCommand<Unit, Unit> CancelCommand { get; }

		private async Task Create()
		{
			// The cast holds for every entry of Accounts, because the constructor keeps only
			// accounts whose host is an IScmHost.
			var host = (IScmHost)SelectedAccount.HostInstance.Host;
			try
			{
				var result = await host.CreateRepository(SelectedAccount, Name, SelectedOwner, Description, null, IsPrivate, RepoType.Git);
				if (!result.Success)
				{
					NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, result.Message, result.UnderlyingException == null ? null : ExceptionHelper.GetErrorDetails(result.UnderlyingException));
					return;
				}
				DialogResult = true;
			}
			catch (Exception e)
			{
				NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, e.Message, ExceptionHelper.GetErrorDetails(e));
			}
		}
	}
}
