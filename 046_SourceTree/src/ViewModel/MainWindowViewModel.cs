/*
 * Holds the application services passed to the constructor and exposes them as read-only
 * properties, next to a bookmarks panel built from the same bookmark manager, repository manager
 * and tab container. Every command except CloseTabCommand is a relay command that looks up the
 * container's selected repository tab each time it runs or is queried. It then forwards to that
 * tab's method and, when one is given, to the tab's enablement test. Flow and Git LFS commands
 * first ask the container to check that the tool is installed, and run the tab's method only when
 * that check returns true. Closing a tab goes straight to the container.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dragablz;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using SourceTree.Accounts;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Instances;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.UI.Native;
using SourceTree.UI.Theme.Wpf.Controls;
using SourceTree.Utils;
using SourceTree.View.Repo;
using SourceTree.View.Utils;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;
using SourceTree.Web;
using System.Preferences;
using WinForms = System.Windows.Forms;
using SourceTree.Controls;
using SourceTree.Bookmarks;
using SourceTree.ViewModel.Bookmarks;
using SourceTree.Notifications;

namespace SourceTree.ViewModel
{
	/// <summary>
	/// The main window's data context: the services its menus, toolbar and panels act through.
	/// </summary>
	public class MainWindowViewModel : Notifier
	{
		/// <summary>
		/// The constructor only stores its arguments and builds objects; nothing runs until a
		/// command is invoked.
		/// </summary>
		public MainWindowViewModel(IRepositoryTabContainerViewModel repositoryTabContainerViewModel, ICustomActionsManager customActionsManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IConfigurationManager configurationManager, IInstanceManager instanceManager, ISchedulerManager schedulerManager, IWebManager webManager, IRepositoryMonitorManager repositoryMonitorManager, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager, IPreferencesManager preferencesManager, IRepoProcessFactory repoProcessFactory, IBookmarkManager bookmarkManager)
		{
			RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
			CustomActionsManager = customActionsManager;
			RepositoryManager = repositoryManager;
			TraceManager = traceManager;
			SourceTreeDispatcher = sourceTreeDispatcher;
			AccountManager = accountManager;
			FailureHandler = failureHandler;
			DvcsManager = dvcsManager;
			ConfigurationManager = configurationManager;
			InstanceManager = instanceManager;
			SchedulerManager = schedulerManager;
			WebManager = webManager;
			RepositoryMonitorManager = repositoryMonitorManager;
			SshKeyManager = sshKeyManager;
			NotificationsManager = notificationsManager;
			PreferencesManager = preferencesManager;
			RepoProcessFactory = repoProcessFactory;
			BookmarkManager = bookmarkManager;
			// The panel gets the same bookmark manager, repository manager and container that this
			// class exposes, so it works on the same instances.
			BookmarksPanelViewModel = new BookmarksPanelViewModel(bookmarkManager, repositoryManager, repositoryTabContainerViewModel);
			// Commands built without a test are enabled whenever a repository tab is selected.
			CommitCommand = TabCommand(t => t.Commit());
			CommitAllCommand = TabCommand(t => t.CommitAll());
			PullCommand = TabCommand(t => t.Pull());
			PushCommand = TabCommand(t => t.Push());
			// A given test is asked only after the null check on the selected tab, so it never
			// receives a null tab.
			FetchCommand = TabCommand(t => t.Fetch(), t => t.CanExecuteFetch());
			BranchCommand = TabCommand(t => t.Branch());
			MergeCommand = TabCommand(t => t.Merge());
			StashCommand = TabCommand(t => t.CreateStash(), t => t.CanExecuteCreateStash());
			DiscardCommand = TabCommand(t => t.Discard(), t => t.CanExecuteDiscard());
			TagCommand = TabCommand(t => t.Tag());
			// The next-action command has no test of its own, unlike the start and finish
			// commands, which need the tab's cached flow flag to be set.
			FlowCommand = FlowTabCommand(t => t.FlowNextAction());
			FlowInitialiseCommand = FlowTabCommand(t => t.FlowInitialise(), t => t.CanExecuteFlowInitialise());
			FlowStartFeatureCommand = FlowTabCommand(t => t.FlowStartFeature(), t => t.CanExecuteFlowStartFinish());
			FlowFinishFeatureCommand = FlowTabCommand(t => t.FlowFinishFeature(), t => t.CanExecuteFlowStartFinish());
			FlowStartReleaseCommand = FlowTabCommand(t => t.FlowStartRelease(), t => t.CanExecuteFlowStartFinish());
			FlowFinishReleaseCommand = FlowTabCommand(t => t.FlowFinishRelease(), t => t.CanExecuteFlowStartFinish());
			FlowStartHotfixCommand = FlowTabCommand(t => t.FlowStartHotfix(), t => t.CanExecuteFlowStartFinish());
			FlowFinishHotfixCommand = FlowTabCommand(t => t.FlowFinishHotfix(), t => t.CanExecuteFlowStartFinish());
			TerminalCommand = TabCommand(t => t.Terminal());
			ExplorerCommand = TabCommand(t => t.ShowRepoFolderInExplorer());
			RepoSettingsCommand = TabCommand(t => t.RepoSettings());
			RepoDetailsCommand = TabCommand(t => t.RepoDetails());
			// CanAddSubmodule is a property of the tab, read through a lambda so each query sees
			// its current value.
			AddSubmoduleCommand = TabCommand(t => t.AddSubmodule(), t => t.CanAddSubmodule);
			AddLinkSubtreeCommand = TabCommand(t => t.AddLinkSubtree());
			CreatePatchCommand = TabCommand(t => t.CreatePatch());
			ApplyPatchCommand = TabCommand(t => t.ApplyPatch());
			ArchiveCommand = TabCommand(t => t.Archive());
			InteractiveRebaseCommand = TabCommand(t => t.InteractiveRebase());
			ContinueRebaseCommand = TabCommand(t => t.ContinueRebase(), t => t.CanExecuteContinueAbortRebase());
			AbortRebaseCommand = TabCommand(t => t.AbortRebase(), t => t.CanExecuteContinueAbortRebase());
			AbortMergeCommand = TabCommand(t => t.AbortMerge(), t => t.CanExecuteAbortMerge());
			// LFS commands always pass a test. Initialisation and the other operations use
			// opposite tests on the same cached flag, so for a Git tab exactly one group is
			// enabled at a time, and for any other tab neither is.
			GitLfsInitCommand = LfsCommand(t => t.GitLfsInit(), t => t.CanExecuteGitLfsInit());
			GitLfsEditTrackingCommand = LfsCommand(t => t.GitLfsEditTracking(), t => t.CanExecuteGitLfsOperation());
			GitLfsFetchCommand = LfsCommand(t => t.GitLfsFetch(), t => t.CanExecuteGitLfsOperation());
			GitLfsPullCommand = LfsCommand(t => t.GitLfsPull(), t => t.CanExecuteGitLfsOperation());
			GitLfsCheckoutCommand = LfsCommand(t => t.GitLfsCheckout(), t => t.CanExecuteGitLfsOperation());
			GitLfsPruneCommand = LfsCommand(t => t.GitLfsPrune(), t => t.CanExecuteGitLfsOperation());
			BenchmarkCommand = TabCommand(t => t.BenchmarkRepo());
			// Unlike the tab commands, this one has no test, so it stays enabled even when no
			// repository tab is selected; that case is left to the container's CloseCurrentTab.
			CloseTabCommand = new RelayCommand(p => RepositoryTabContainerViewModel.CloseCurrentTab());
		}

		/// <summary>
		/// Read afresh on every execute and can-execute call, so each command follows the current
		/// selection; null means there is nothing to act on, which the tab commands' test treats as
		/// disabled.
		/// </summary>
		private IRepoTabViewModel SelectedTab => RepositoryTabContainerViewModel.SelectedRepoTabViewModel;

		/// <summary>
		/// A command run on the selected repository tab; disabled while no repository tab is selected or
		/// the tab's own test says no. The container re-queries it when the selection changes.
		/// </summary>
		private ICommand TabCommand(Action<IRepoTabViewModel> execute, Func<IRepoTabViewModel, bool> canExecute = null)
			=> new RelayCommand(p => execute(SelectedTab), p => SelectedTab != null && (canExecute == null || canExecute(SelectedTab)));

		/// <summary>
		/// Wraps the action in the installed check but passes the test through unchanged, so a flow
		/// command's enablement does not depend on flow being installed; the check only runs when
		/// the command is clicked.
		/// </summary>
		private ICommand FlowTabCommand(Action<IRepoTabViewModel> execute, Func<IRepoTabViewModel, bool> canExecute = null)
			=> TabCommand(t => { if (RepositoryTabContainerViewModel.CheckAndInformUserIfFlowIsNotInstalled()) execute(t); }, canExecute);

		/// <summary>
		/// Same pattern as FlowTabCommand, applied to Git LFS, except that a test is required here.
		/// </summary>
		private ICommand LfsCommand(Action<IRepoTabViewModel> execute, Func<IRepoTabViewModel, bool> canExecute)
			=> TabCommand(t => { if (RepositoryTabContainerViewModel.CheckAndInformUserIfLargeFileSupportIsNotInstalled()) execute(t); }, canExecute);

		/// <summary>
		/// Each command is set once in the constructor and never replaced, so these get-only
		/// properties need no change notification.
		/// </summary>
		public ICommand CommitCommand { get; }
		public ICommand CommitAllCommand { get; }
		public ICommand PullCommand { get; }
		public ICommand PushCommand { get; }
		public ICommand FetchCommand { get; }
		public ICommand BranchCommand { get; }
		public ICommand MergeCommand { get; }
		public ICommand StashCommand { get; }
		public ICommand DiscardCommand { get; }
		public ICommand TagCommand { get; }
		public ICommand FlowCommand { get; }
		public ICommand FlowInitialiseCommand { get; }
		public ICommand FlowStartFeatureCommand { get; }
		public ICommand FlowFinishFeatureCommand { get; }
		public ICommand FlowStartReleaseCommand { get; }
		public ICommand FlowFinishReleaseCommand { get; }
		public ICommand FlowStartHotfixCommand { get; }
		public ICommand FlowFinishHotfixCommand { get; }
		public ICommand TerminalCommand { get; }
		public ICommand ExplorerCommand { get; }
		public ICommand RepoSettingsCommand { get; }
		public ICommand RepoDetailsCommand { get; }
		public ICommand AddSubmoduleCommand { get; }
		public ICommand AddLinkSubtreeCommand { get; }
		public ICommand CreatePatchCommand { get; }
		public ICommand ApplyPatchCommand { get; }
		public ICommand ArchiveCommand { get; }
		public ICommand InteractiveRebaseCommand { get; }
		public ICommand ContinueRebaseCommand { get; }
		public ICommand AbortRebaseCommand { get; }
		public ICommand AbortMergeCommand { get; }
		public ICommand GitLfsInitCommand { get; }
		public ICommand GitLfsEditTrackingCommand { get; }
		public ICommand GitLfsFetchCommand { get; }
		public ICommand GitLfsPullCommand { get; }
		public ICommand GitLfsCheckoutCommand { get; }
		public ICommand GitLfsPruneCommand { get; }
		public ICommand BenchmarkCommand { get; }
		public ICommand CloseTabCommand { get; }

		/// <summary>
		/// Built in the constructor rather than passed in, unlike the services below.
		/// </summary>
		public BookmarksPanelViewModel BookmarksPanelViewModel { get; }

		/// <summary>
		/// Source of SelectedTab for every tab command, and also of the flow and LFS install checks
		/// and of tab closing.
		/// </summary>
		public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }

		/// <summary>
		/// This and the service properties below return the constructor arguments unchanged.
		/// </summary>
		public ICustomActionsManager CustomActionsManager { get; }

		public IRepositoryManager RepositoryManager { get; }

		public ITraceManager TraceManager { get; }

		public IDispatcher SourceTreeDispatcher { get; }

		public IAccountManager AccountManager { get; }

		public IFailureHandler FailureHandler { get; }

		public IDvcsManager DvcsManager { get; }

		public IConfigurationManager ConfigurationManager { get; }

		public IInstanceManager InstanceManager { get; }

		public ISchedulerManager SchedulerManager { get; }

		public IWebManager WebManager { get; }

		public IRepositoryMonitorManager RepositoryMonitorManager { get; }

		public ISshKeyManager SshKeyManager { get; }

		public INotificationsManager NotificationsManager { get; }

		public IPreferencesManager PreferencesManager { get; }

		public IRepoProcessFactory RepoProcessFactory { get; }

		public IBookmarkManager BookmarkManager { get; }
	}
}
