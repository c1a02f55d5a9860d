/*
 * Backs a window that lists repositories from the user's hosted source-control accounts. It runs
 * in one of two modes: browsing, where a selected repository can be cloned, opened or copied and
 * new ones created, or picking, where the choice is returned to the caller through DialogResult.
 * The constructor stores the services and loads the accounts. It then wires ReactiveUI commands
 * whose enabled state depends on pick mode and the selection, and starts the first load. Refresh
 * asks a HostingHandler for each account's repositories, and the results flow through
 * HandleTryAddRepositories into AddRepositories on the dispatcher. AddRepositories also records
 * repository owners per username for the create-repository dialog.
 */
using GongSolutions.Wpf.DragDrop;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Api.Host.View.Hosted;
using static SourceTree.AppRoot;
using SourceTree.Instances;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.View.Hosted;
using SourceTree.Web;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SourceTree.Utils;
using System.Preferences;

namespace SourceTree.ViewModel.Hosted
{
	public class HostedProjectsWindowViewModel : ReactiveObject
	{
		/// <summary>
		/// Every service argument must be non-null or construction fails. expectReturnValue
		/// switches the window into pick mode.
		/// </summary>
		public HostedProjectsWindowViewModel(IInstanceManager instanceManager, IInteractionsManager interactionsManager, IWebManager webManager, IDispatcher dispatcher, IAccountManager accountManager,
			IHostManager hostManager, IHostUiManager hostUiManager, IAuthenticationUIManager authenticationUIManager, INotificationsManager notificationsManager, IPreferencesManager preferencesManager, bool expectReturnValue)
		{
			Require.ArgumentNotNull(() => instanceManager);
			InstanceManager = instanceManager;

			Require.ArgumentNotNull(() => interactionsManager);
			InteractionsManager = interactionsManager;

			Require.ArgumentNotNull(() => webManager);
			WebManager = webManager;

			Require.ArgumentNotNull(() => dispatcher);
			Dispatcher = dispatcher;

			Require.ArgumentNotNull(() => accountManager);
			AccountManager = accountManager;

			Require.ArgumentNotNull(() => hostManager);
			HostManager = hostManager;

			Require.ArgumentNotNull(() => hostUiManager);
			HostUiManager = hostUiManager;

			Require.ArgumentNotNull(() => authenticationUIManager);
			AuthenticationUIManager = authenticationUIManager;

			Require.ArgumentNotNull(() => notificationsManager);
			NotificationsManager = notificationsManager;

			Require.ArgumentNotNull(() => preferencesManager);
			PreferencesManager = preferencesManager;

			// Created before any load starts, because AddRepositories writes into this map and
			// CreateRepo hands it to the create dialog.
			_bbOwnersByAccount = new Dictionary<string, List<string>>();

			IsPickRepoForCallerMode = expectReturnValue;

			// Accounts must be loaded here, before the account check at the end of the constructor
			// decides whether to refresh or open preferences.
			LoadAccounts();

			CreateRepoCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				await CreateRepo();
			});

			// Clone is enabled only outside pick mode and with a repository selected. The
			// command's own action is empty, so the work happens in the Subscribe handler on each
			// execution.
			CloneCommand = ReactiveCommand.Create(() => { }, this.WhenAny(vm => vm.IsPickRepoForCallerMode, vm => vm.SelectedRepository, (pickRepoMode, selectedRepo) => !pickRepoMode.Value && selectedRepo.Value != null));
			CloneCommand.Subscribe(_ =>
			{
				Clone();
			});

			// Confirm is the pick-mode counterpart of Clone: it needs both pick mode and a
			// selection.
			ConfirmCommand = ReactiveCommand.Create(() => { }, this.WhenAny(vm => vm.SelectedRepository, vm => vm.IsPickRepoForCallerMode, (repo, pickRepoMode) => repo.Value != null && pickRepoMode.Value));
			ConfirmCommand.Subscribe(_ =>
			{
				Confirm();
			});

			// Closing through this command is only enabled in pick mode, where it must also set
			// DialogResult.
			CloseOrCancelCommand = ReactiveCommand.Create(() => { }, this.WhenAny(vm => vm.IsPickRepoForCallerMode, (pickRepoMode) => pickRepoMode.Value));
			CloseOrCancelCommand.Subscribe(_ =>
			{
				CloseOrCancel();
			});

			CopyProjectUrlCommand = ReactiveCommand.Create(() => { });
			CopyProjectUrlCommand.Subscribe(_ =>
			{
				CopyProjectUrl();
			});

			CopyCloneUrlCommand = ReactiveCommand.Create(() => { });
			CopyCloneUrlCommand.Subscribe(_ =>
			{
				CopyCloneUrl();
			});

			OpenInBrowserCommand = ReactiveCommand.Create(() => { });
			OpenInBrowserCommand.Subscribe(_ =>
			{
				OpenInBrowser();
			});

			EditAccountsCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				await EditAccounts();
			});

			RefreshCommand = ReactiveCommand.CreateFromTask(async () =>
			{
				await Refresh();
			});

			FilterSearchCommand = ReactiveCommand.Create(() => { });
			// Typing is throttled, so fast keystrokes produce one execution 200 ms after the last
			// change. FilterSearchCommand's action is empty, so any filtering comes from whoever
			// observes the command.
			this.ObservableForProperty(vm => vm.SearchText)
				.Throttle(TimeSpan.FromMilliseconds(200)).Subscribe(_ =>
				{
					FilterSearchCommand.Execute().Subscribe();
				});

			// Mirrors RefreshCommand.IsExecuting, starting at false.
			_hostQueriesInProgress = this.WhenAnyObservable(vm => vm.RefreshCommand.IsExecuting)
				.ToProperty(this, vm => vm.HostQueriesInProgress, initialValue: false);

			// With no accounts the user is sent to account preferences first, and that path
			// reloads and refreshes afterwards. Otherwise the first load runs on a thread-pool
			// thread so the constructor returns at once.
			if (!_accounts.Any())
			{
				EditAccountsCommand.Execute().Subscribe();
			}
			else
			{
				Task.Run(() => Refresh());
			}
		}

		private bool? _dialogResult;
		public bool? DialogResult
		{
			get { return _dialogResult; }
			set { this.RaiseAndSetIfChanged(ref _dialogResult, value); }
		}


		private string _searchText;
		public string SearchText
		{
			get { return _searchText; }
			set { this.RaiseAndSetIfChanged(ref _searchText, value); }
		}

		/// <summary>
		/// Bound to the view, so the shown code changes it only inside Dispatcher.Invoke, since
		/// Refresh can run off the UI thread.
		/// </summary>
		private ObservableCollection<HostedRepo> _repositories = new ObservableCollection<HostedRepo>();
		public ObservableCollection<HostedRepo> Repositories
		{
			get { return _repositories; }
			private set { this.RaiseAndSetIfChanged(ref _repositories, value); }
		}

		private HostedRepo _selectedRepository;
		public HostedRepo SelectedRepository
		{
			get { return _selectedRepository; }
			set { this.RaiseAndSetIfChanged(ref _selectedRepository, value); }
		}

		private bool _isPickRepoForCallerMode;
		public bool IsPickRepoForCallerMode
		{
			get { return _isPickRepoForCallerMode; }
			private set { this.RaiseAndSetIfChanged(ref _isPickRepoForCallerMode, value); }
		}



		public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

		public ReactiveCommand<Unit, Unit> EditAccountsCommand { get; }

		public ReactiveCommand<Unit, Unit> CloseOrCancelCommand { get; }

		public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

		public ReactiveCommand<Unit, Unit> CloneCommand { get; }

		public ReactiveCommand<Unit, Unit> OpenInBrowserCommand { get; }

		public ReactiveCommand<Unit, Unit> CopyCloneUrlCommand { get; }

		public ReactiveCommand<Unit, Unit> CopyProjectUrlCommand { get; }

		public ReactiveCommand<Unit, Unit> CreateRepoCommand { get; }


		public IInstanceManager InstanceManager { get; }

		public IInteractionsManager InteractionsManager { get; }

		public IWebManager WebManager { get; }

		public IDispatcher Dispatcher { get; }

		public IAccountManager AccountManager { get; }

		public IHostManager HostManager { get; }

		public IHostUiManager HostUiManager { get; }

		public IAuthenticationUIManager AuthenticationUIManager { get; }

		public INotificationsManager NotificationsManager { get; }

		public IPreferencesManager PreferencesManager { get; }


		private IEnumerable<IAccount> _accounts;

		/// <summary>
		/// Maps an account username to the distinct owner names seen in its loaded repositories. It
		/// is only ever added to, so entries persist across refreshes.
		/// </summary>
		private readonly Dictionary<string, List<string>> _bbOwnersByAccount;

		private string _currentQueryBatchUuid;

		/// <summary>
		/// Created on the first Refresh and reused afterwards.
		/// </summary>
		private HostingHandler _hostingHandler;

		private readonly ObservableAsPropertyHelper<bool> _hostQueriesInProgress;
		public bool HostQueriesInProgress { get { return _hostQueriesInProgress.Value; } }

		public ReactiveCommand<Unit, Unit> FilterSearchCommand { get; }

		private void LoadAccounts()
		{
			// Where is deferred, so the account list is re-read from AccountManager each time
			// _accounts is enumerated.
			_accounts = AccountManager.HostedAccounts
				.Where(a => a is IScmAccount);
		}

		/// <summary>
		/// Clears the list, then queries accounts one after another, awaiting each. On an exception
		/// it shows an error dialog, and if that dialog returns true it starts a new Refresh
		/// without awaiting it while this loop continues with the remaining accounts.
		/// </summary>
		private async Task Refresh()
		{
			Dispatcher.Invoke(() => Repositories.Clear());

			if (_hostingHandler == null)
			{
				_hostingHandler = new HostingHandler(InteractionsManager, WebManager, HostManager);
			}

			_currentQueryBatchUuid = InstanceManager.AnonymousId;

			foreach (var account in _accounts)
			{
				// LoadAccounts kept IScmAccount instances; only the concrete ScmAccount type is
				// queried here.
				if (!(account is ScmAccount))
				{
					continue;
				}

				var parameters = new HostingRepoListParams(account);

				try
				{
					// The handler passes each result and its parameters to
					// HandleTryAddRepositories.
					var success = await _hostingHandler.GetRepositories(parameters, (p, r) => HandleTryAddRepositories(r, p));
				}
				catch (Exception ex)
				{
					Dispatcher.Invoke(() =>
					{
						if (NotificationsManager.ShowErrorDialog(
							Messages.HostLoginErrorTitle,
							string.Format(Messages.HostLoginErrorMsg, parameters.Account.HostInstance.Host.DisplayName, ExceptionHelper.GetErrorAdvice(ex)),
							ExceptionHelper.GetErrorDetails(ex),
							ExceptionHelper.GetRemedialCommand(ex)).Value)
						{
							Refresh();
						}
					});
				}
			}
		}

		/// <summary>
		/// Always returns true. A failed result shows an error dialog with the host's message, with
		/// no retry option.
		/// </summary>
		private bool HandleTryAddRepositories(HostCallResult<IEnumerable<HostedRepo>> result, HostingRepoListParams parameters)
		{
			if (result.Success)
			{
				AddRepositories(result.Result);
			}
			else
			{
				Dispatcher.Invoke(() =>
				{
					NotificationsManager.ShowErrorDialog(
						Messages.HostLoginErrorTitle,
						string.Format(Messages.HostLoginErrorMsg, parameters.Account.HostInstance.Host.DisplayName),
						result.Message);
				});
			}
			return true;
		}

		private void AddRepositories(IEnumerable<HostedRepo> repos)
		{
			// A null result adds nothing.
			if (repos != null)
			{
				Dispatcher.Invoke(() =>
				{
					foreach (var repo in repos)
					{
						// Duplicates are skipped using HostedRepo's equality. For example, for
						// user "u", a first repository owned by "team" creates ["team"], a second
						// "team" repository changes nothing, and an "other" one appends it.
						if (!Repositories.Contains(repo))
						{
							if (_bbOwnersByAccount.ContainsKey(repo.Account.Credentials.Username))
							{
								if (!_bbOwnersByAccount[repo.Account.Credentials.Username].Contains(repo.Owner))
								{
									_bbOwnersByAccount[repo.Account.Credentials.Username].Add(repo.Owner);
								}
							}
							else
							{
								_bbOwnersByAccount.Add(
									repo.Account.Credentials.Username,
									new List<string> { repo.Owner });
							}

							Repositories.Add(repo);
						}
					}
				});
			}
		}

		/// <summary>
		/// Clears the selection so the caller receives no repository. DialogResult is set to false
		/// only if it is unset, so an earlier result is kept.
		/// </summary>
		private void CloseOrCancel()
		{
			if (IsPickRepoForCallerMode)
			{
				SelectedRepository = null;
				if (!DialogResult.HasValue)
				{
					DialogResult = false;
				}
			}
		}

		/// <summary>
		/// The selection is left in place for the caller. DialogResult becomes true only if no
		/// result was set before.
		/// </summary>
		private void Confirm()
		{
			if (IsPickRepoForCallerMode)
			{
				if (!DialogResult.HasValue)
				{
					DialogResult = true;
				}
			}
		}

		/// <summary>
		/// Reloads the accounts after the preferences call returns, so that added or removed
		/// accounts are picked up by the Refresh that follows.
		/// </summary>
		private async Task EditAccounts()
		{
			PreferencesManager.OpenPreference(GeneralHelper.GetCurrentWindow(), Preference.Accounts);
			LoadAccounts();
			await Refresh();
		}

		/// <summary>
		/// Repeats the pick-mode part of CloneCommand's enabling condition.
		/// </summary>
		private bool CanExecuteClone()
		{
			return (!IsPickRepoForCallerMode);
		}

		private void Clone()
		{
			if (SelectedRepository != null)
			{
				// When the repository has a project link it is passed along with the clone URL;
				// otherwise null is passed.
				var remoteProjectLink = SelectedRepository.GetRemoteProjectLink();
				if (remoteProjectLink != null)
				{
					Current.RepositoryTabContainerViewModel.AddCloneNew(SelectedRepository.GetCloneUrl(), remoteProjectLink);
				}
				else
				{
					Current.RepositoryTabContainerViewModel.AddCloneNew(SelectedRepository.GetCloneUrl(), null);
				}
			}
		}

		private void OpenInBrowser()
		{
			if (SelectedRepository != null)
			{
				GeneralHelper.OpenWebBrowser(SelectedRepository.WebUrl);
			}
		}

		private void CopyCloneUrl()
		{
			if (SelectedRepository != null)
			{
				GeneralHelper.ClipboardSetTextSafely(SelectedRepository.GetCloneUrl());
			}
		}

		private void CopyProjectUrl()
		{
			if (SelectedRepository != null)
			{
				GeneralHelper.ClipboardSetTextSafely(SelectedRepository.WebUrl);
			}
		}

		private bool CanExecuteCreateRepo()
		{
			return true;
		}

		private async Task CreateRepo()
		{
			// The dialog shares this view model's owner map and accounts. The list is reloaded
			// only when the dialog returns true.
			var win = new HostedCreateRepoWindow();
			var viewModel = new HostedCreateRepoWindowViewModel(WebManager, Dispatcher, HostManager, NotificationsManager, _bbOwnersByAccount, _accounts);
			win.DataContext = viewModel;

			win.Owner = GeneralHelper.GetCurrentWindow();
			var res = win.ShowDialog();
			if (res.HasValue && res.Value)
			{
				await Refresh();
			}
		}
	}
}
