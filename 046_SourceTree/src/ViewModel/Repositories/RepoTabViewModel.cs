/*
 * Holds one repository tab's state: its lazily built views, which view is shown, its own dialog
 * stack, and the running of repository processes. Setting CurrentRepoView swaps CurrentViewModel,
 * building the view on first use, and NavigateToView then passes search text, a commit or a stash
 * to it. Every BeginNewProcessDialog overload ends in one method, which pushes a process dialog
 * and, when it closes, pops it, refreshes the views named by the flags, optionally checks remotes,
 * and reports the return code. Repository events are subscribed in the constructor, removed in
 * Dispose, and handled on the dispatcher. Activate and Deactivate notify the repository monitor
 * and switch the stash view's activation on and off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.View.Repo;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// One open repository tab: its views (file status, log, search, stash), its dialog stack and the
    /// actions the menus, toolbar and sidebar start on it.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<RepoTabViewModel, RepoPanel>))]
    public partial class RepoTabViewModel : ReactiveObject, IRepoTabViewModel
    {
        /// <summary>
        /// Starts as None with no view model, so the first NavigateToView falls back to
        /// Repo.LastUsedView.
        /// </summary>
        private RepoViewMode _currentRepoView = RepoViewMode.None;
        private object _currentViewModel;
        private string _tabTitle;
        private string _repositoryTooltip;
        private WorkingCopyChangeSetViewModel _fileStatusVM;
        private ILogViewModel _logVM;
        private SearchViewModel _searchVM;
        private StashViewModel _stashVM;

        /// <summary>
        /// The event handlers added here keep the tab referenced by Repo until Dispose removes
        /// them.
        /// </summary>
        public RepoTabViewModel(Repository repo, RepositoryTabContainerViewModel container)
        {
            Repo = repo;
            Container = container;
            // Every tab gets its own dialog stack, so a dialog covers only this tab.
            DialogContainer = new RepoDialogContainerViewModel();
            TabTitle = repo.Name;
            RepositoryTooltip = repo.Path;
            Repo.Updated += OnRepoUpdated;
            Repo.IncomingOutgoingUpdated += OnIncomingOutgoingUpdated;
        }

        public Repository Repo { get; }

        public RepositoryTabContainerViewModel Container { get; }

        public IRepoDialogContainer DialogContainer { get; set; }

        public bool OpenedFromClone { get; set; }

        /// <summary>
        /// Set only by Activate and Deactivate; while it is false, incoming and outgoing count
        /// updates are ignored.
        /// </summary>
        public bool IsActive { get; private set; }

        public string TabTitle
        {
            get => _tabTitle;
            set => this.RaiseAndSetIfChanged(ref _tabTitle, value);
        }

        public string RepositoryTooltip
        {
            get => _repositoryTooltip;
            set => this.RaiseAndSetIfChanged(ref _repositoryTooltip, value);
        }

        public string TabIcon => Repo.IconPath;

        // The tab's views, each made when first asked for.
        public WorkingCopyChangeSetViewModel FileStatusVM
        {
            get
            {
                if (_fileStatusVM == null)
                {
                    // Any read builds the view and starts its status refresh, including reads made
                    // only to query a flag.
                    _fileStatusVM = AppRoot.Current.ChangeSetViewManager.GenerateViewModel<WorkingCopyChangeSetViewModel>(Repo, Container, true);
                    _fileStatusVM.RefreshStatus();
                }
                return _fileStatusVM;
            }
        }

        public ILogViewModel LogVM
        {
            get
            {
                if (_logVM == null)
                {
                    // The field is set before InitAsync starts, and InitAsync is not awaited, so
                    // the getter returns before the log has loaded.
                    var log = new LogViewModel(Repo, AppRoot.Current.Dispatcher, this);
                    _logVM = log;
                    _ = log.InitAsync();
                }
                return _logVM;
            }
            // A value set here replaces the view without calling InitAsync on it.
            set => _logVM = value;
        }

        public SearchViewModel SearchVM => _searchVM ??= new SearchViewModel(Repo, this);

        /// <summary>
        /// The stash view gets its own diff view model, built with both flags false.
        /// </summary>
        public StashViewModel StashVM => _stashVM ??= new StashViewModel(Repo, AppRoot.Current.DiffViewManager.GenerateViewModel(Repo, false, false, Container));

        /// <summary>
        /// The view model of the view shown now; the panel presents it through its TypeConverter.
        /// </summary>
        public object CurrentViewModel
        {
            get => _currentViewModel;
            private set => this.RaiseAndSetIfChanged(ref _currentViewModel, value);
        }

        /// <summary>
        /// Setting it shows that view, making its view model if needed; views the tab does not have
        /// show the log.
        /// </summary>
        public RepoViewMode CurrentRepoView
        {
            get => _currentRepoView;
            set
            {
                // Choosing the shown view again does nothing, but the first assignment always
                // builds a view even if the mode matches.
                if (value == _currentRepoView && CurrentViewModel != null)
                    return;
                // Leaving the stash deactivates it, and choosing the stash again reactivates it.
                if (_currentRepoView == RepoViewMode.Stash)
                    _stashVM?.Deactivate();
                switch (value)
                {
                    case RepoViewMode.FileStatus:
                        CurrentViewModel = FileStatusVM;
                        break;
                    case RepoViewMode.Search:
                        CurrentViewModel = SearchVM;
                        break;
                    case RepoViewMode.Stash:
                        CurrentViewModel = StashVM;
                        StashVM.Activate();
                        break;
                    default:
                        // Any other mode, None included, shows the log and is stored as Log, so
                        // CurrentRepoView never reads None once a view is shown.
                        value = RepoViewMode.Log;
                        CurrentViewModel = LogVM;
                        break;
                }
                // The view model is swapped before the mode change is raised.
                this.RaiseAndSetIfChanged(ref _currentRepoView, value);
            }
        }

        /// <summary>
        /// Shows a view (None: the one last used) and hands it the data: search text, a commit to select
        /// in the log, or a stash to display.
        /// </summary>
        public void NavigateToView(RepoViewMode atView, string viewData)
        {
            // An unsupported mode keeps the shown view, or on first show uses the repository's
            // last used view. For example, Activate passes None on first show and gets
            // Repo.LastUsedView; a last used view the setter does not handle ends up as Log.
            if (atView != RepoViewMode.FileStatus && atView != RepoViewMode.Log && atView != RepoViewMode.Search && atView != RepoViewMode.Stash)
                atView = CurrentViewModel != null ? CurrentRepoView : Repo.LastUsedView;
            CurrentRepoView = atView;
            if (viewData == null)
                return;
            // Switches on the view actually shown, not the one asked for; file status ignores
            // viewData.
            switch (CurrentRepoView)
            {
                case RepoViewMode.Search:
                    SearchVM.SearchText = viewData;
                    // The search is started without waiting for it to finish.
                    _ = SearchVM.Search();
                    break;
                case RepoViewMode.Stash:
                    StashVM.DisplayStash(viewData);
                    break;
                case RepoViewMode.Log:
                    LogVM.SelectCommit(viewData);
                    break;
            }
        }

        public bool IsSameRepository(string repoPath)
        {
            // Both paths are made absolute, trailing separators are trimmed and case is ignored,
            // so "C:\Repo\" matches "c:\repo". A null or empty path never matches.
            return !string.IsNullOrEmpty(repoPath) && string.Equals(NormalisePath(repoPath), NormalisePath(Repo.Path), StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(string other) => IsSameRepository(other);

        internal static string NormalisePath(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public Task<int> BeginNewProcessDialogAsync(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate)
        {
            return BeginNewProcessDialogAsync(processes, summaryText, wcWillUpdate, logWillUpdate, false);
        }

        public Task<int> BeginNewProcessDialogAsync(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool forceFullOutput)
        {
            // The task never faults; it completes with the return code after the close callback
            // has started the refreshes. TrySetResult ignores any later call.
            var result = new TaskCompletionSource<int>();
            BeginNewProcessDialog(processes, summaryText, wcWillUpdate, logWillUpdate, false, code => result.TrySetResult(code), forceFullOutput);
            return result.Task;
        }

        /// <summary>
        /// The overloads differ only in their defaults: refreshRemotes false, no postAction and no
        /// forced full output. All of them end in the seven-argument list version.
        /// </summary>
        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction, bool forceFullOutput)
        {
            BeginNewProcessDialog(new List<IRepoProcess> { process }, summaryText, wcWillUpdate, logWillUpdate, refreshRemotes, postAction, forceFullOutput);
        }

        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction)
        {
            BeginNewProcessDialog(process, summaryText, wcWillUpdate, logWillUpdate, refreshRemotes, postAction, false);
        }

        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes)
        {
            BeginNewProcessDialog(process, summaryText, wcWillUpdate, logWillUpdate, refreshRemotes, null, false);
        }

        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate)
        {
            BeginNewProcessDialog(process, summaryText, wcWillUpdate, logWillUpdate, false, null, false);
        }

        public void BeginNewProcessDialog(IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction)
        {
            BeginNewProcessDialog(procs, summaryText, wcWillUpdate, logWillUpdate, refreshRemotes, postAction, false);
        }

        public void BeginNewProcessDialog(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate)
        {
            BeginNewProcessDialog(processes, summaryText, wcWillUpdate, logWillUpdate, false, null, false);
        }

        /// <summary>
        /// Runs the processes in a process dialog on this tab. When it closes (by itself on success, or
        /// by the user after a failure or when the full output is kept) the dialog leaves the stack,
        /// the views the flags name are refreshed, and postAction hears the return code.
        /// </summary>
        public void BeginNewProcessDialog(IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction, bool forceFullOutput)
        {
            var app = AppRoot.Current;
            // With forceFullOutput, an empty callback is handed to the process dialog as its
            // fourth argument; otherwise null is passed.
            Action<AbstractDialogViewModel, int> keepOpen = forceFullOutput ? (dlg, code) => { } : null;
            var dialog = app.ProcessDialogViewManager.GenerateViewModel(Repo, (dlg, code) =>
            {
                // The dialog is popped only if it is on top, so a dialog pushed above it is not
                // closed by mistake.
                if (DialogContainer.IsDialogTopOfTheStack(dlg))
                    DialogContainer.PopDialog();
                // Refreshes and the remote check are started, without being awaited, before
                // postAction hears the code.
                RefreshViews(wcWillUpdate, logWillUpdate);
                if (refreshRemotes)
                    _ = app.RepositoryManager.CheckRemoteForUpdates(Repo, true);
                postAction?.Invoke(code);
            }, null, keepOpen);
            // The dialog is pushed before its processes start, so it is on the stack when they
            // begin.
            DialogContainer.PushDialog(dialog);
            dialog.BeginProcess(procs, summaryText);
        }

        /// <summary>
        /// Remembers the view shown, so the repository opens at it next time.
        /// </summary>
        public void SaveState()
        {
            // Nothing is saved before a view has been shown, so LastUsedView is never overwritten
            // by the initial None.
            if (CurrentViewModel == null)
                return;
            Repo.LastUsedView = CurrentRepoView;
            Repo.SaveConfig();
        }

        public void Activate()
        {
            IsActive = true;
            // The repository monitor is told about activation before the view is shown.
            AppRoot.Current.RepositoryMonitorManager?.ActivatedTab(Repo.Path);
            // The first activation shows the last used view; later activations only reactivate a
            // shown stash, which Deactivate turned off.
            if (CurrentViewModel == null)
                NavigateToView(RepoViewMode.None, null);
            else if (CurrentRepoView == RepoViewMode.Stash)
                StashVM.Activate();
            OnActivated();
        }

        public void Deactivate()
        {
            IsActive = false;
            _stashVM?.Deactivate();
            AppRoot.Current.RepositoryMonitorManager?.DeactivatedTab(Repo.Path);
        }

        public void Refresh(bool clearContents)
        {
            // Only views that already exist are refreshed; the fields are read instead of the
            // properties, so no view is built just to refresh it.
            if (_fileStatusVM != null)
                _ = _fileStatusVM.RefreshFileList(clearContents);
            if (_logVM is LogViewModel log)
                _ = log.Refresh();
            _stashVM?.Refresh(clearContents);
            OnRefreshed(clearContents);
        }

        /// <summary>
        /// Refreshes the working copy and/or log views after a change to them (the open commit dialog's
        /// files with the working copy), and the sidebar with them.
        /// </summary>
        private void RefreshViews(bool workingCopy, bool log)
        {
            // Working-copy changes also refresh the top dialog, such as an open commit dialog's
            // file list. This path uses RefreshStatus, whereas Refresh uses RefreshFileList.
            if (workingCopy)
            {
                _fileStatusVM?.RefreshStatus();
                TopDialog?.Refresh(false);
            }
            if (log && _logVM is LogViewModel logVM)
                _ = logVM.Refresh();
            if (workingCopy || log)
                OnRefreshed(false);
        }

        private void OnRepoUpdated(object sender, RepoUpdatedEventArgs e)
        {
            // The refresh is queued on the dispatcher and happens only while the repository allows
            // automatic refreshes.
            if (Repo.ShouldAutoRefreshRepositoryViews)
                AppRoot.Current.Dispatcher.InvokeAsync(() => RefreshViews(e.WorkingCopyUpdated, e.LogUpdated));
        }

        private void OnIncomingOutgoingUpdated(object sender, EventArgs e)
        {
            // Only the active tab passes the new counts to the container.
            if (IsActive)
                AppRoot.Current.Dispatcher.InvokeAsync(Container.NotifyCurrentIncomingOutgoingCountsUpdated);
        }

        public void NotifyNoRemotes()
        {
            AppRoot.Current.NotificationsManager.ShowNotificationDialog(Messages.NoRemotesTitle, Messages.NoRemotesMsg);
        }

        /// <summary>
        /// False (after telling the user) while a rebase is in progress, so the action is not started.
        /// </summary>
        public bool CheckRebaseBeforeAction()
        {
            // A missing handler counts as no rebase, so the action may go ahead.
            if (Repo.Handler == null || !Repo.Handler.IsRebaseInProgress(Repo.Path))
                return true;
            AppRoot.Current.NotificationsManager.ShowNotificationDialog(Messages.RebaseInProgressTitle, Messages.RebaseInProgressMsg);
            return false;
        }

        public void Dispose()
        {
            // Removes the handlers added in the constructor and turns off the stash view.
            Repo.Updated -= OnRepoUpdated;
            Repo.IncomingOutgoingUpdated -= OnIncomingOutgoingUpdated;
            _stashVM?.Deactivate();
        }

        /// <summary>
        /// Run at the end of Activate and of Refresh, for the parts of the tab kept in other files.
        /// </summary>
        partial void OnActivated();

        partial void OnRefreshed(bool clearContents);
    }
}
