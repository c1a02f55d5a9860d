/*
 * Keeps the program's list of tabs, which holds repository tabs and new-tab pages, together with
 * the one selected index that decides which repository tab is active. Every change of selection
 * goes through UpdateActiveTab, which deactivates the old tab, activates the new one, sets the
 * focused repository and starts a background refresh of the toolbar and menu state. OnTabsChanged
 * watches the collection and drops closed repository tabs from RepositoriesInTabs, whichever path
 * removed them. Opening, cloning, closing, cycling and restoring tabs all work by changing Tabs
 * and SelectedTabIndex, so the same two hooks apply to each of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The program's repository tabs: the one container the main window, AppRoot and the dialogs share.
    /// </summary>
    [Export(typeof(IRepositoryTabContainerViewModel))]
    public partial class RepositoryTabContainerViewModel : ReactiveObject, IRepositoryTabContainerViewModel
    {
        private ObservableCollection<IBaseTabViewModel> _tabs;
        /// <summary>
        /// -1 means no tab is selected, and SelectedTab then yields null.
        /// </summary>
        private int _selectedTabIndex = -1;
        /// <summary>
        /// The tab that was last activated. UpdateActiveTab compares the newly selected tab against
        /// it, so that Activate and Deactivate each run once for each change.
        /// </summary>
        private IRepoTabViewModel _activeTab;
        private string _flowToolTip;
        private string _largeFileSupportToolTip;
        private bool _flowIsInstalled;
        private bool _largeFileSupportIsInstalled;

        public RepositoryTabContainerViewModel()
        {
            Tabs = new ObservableCollection<IBaseTabViewModel>();
        }

        [Import]
        public IRepoTabViewFactory RepoTabViewFactory { get; set; }

        private static IRepositoryManager RepositoryManager => AppRoot.Current.RepositoryManager;

        public ObservableCollection<IBaseTabViewModel> Tabs
        {
            get => _tabs;
            set
            {
                // The handler is moved from the old collection to the new one, so only the current
                // collection reports its changes here.
                if (_tabs != null)
                    _tabs.CollectionChanged -= OnTabsChanged;
                this.RaiseAndSetIfChanged(ref _tabs, value);
                _tabs.CollectionChanged += OnTabsChanged;
            }
        }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // UpdateActiveTab also runs when the index is unchanged, and then returns early
                // because the same tab is still active.
                this.RaiseAndSetIfChanged(ref _selectedTabIndex, value);
                UpdateActiveTab();
            }
        }

        /// <summary>
        /// Set from outside to return the tabs in the order they are drawn. When it is null,
        /// cycling and saving use the order of the collection.
        /// </summary>
        public Func<IEnumerable<IBaseTabViewModel>> FetchVisualTabOrderCallback { get; set; }

        /// <summary>
        /// Yields null for -1 and for any index past the end, for example while a close is
        /// shrinking the list.
        /// </summary>
        private IBaseTabViewModel SelectedTab => SelectedTabIndex >= 0 && SelectedTabIndex < Tabs.Count ? Tabs[SelectedTabIndex] : null;

        public IRepoTabViewModel SelectedRepoTabViewModel => SelectedTab as IRepoTabViewModel;

        public Repository SelectedRepository => SelectedRepoTabViewModel?.Repo;

        public ObservableConcurrentDictionary<string, Repository> RepositoriesInTabs => RepositoryManager.RepositoriesInTabs;

        /// <summary>
        /// Matches by IsSameRepository, not by string equality, so the first repository tab that
        /// matches is returned, or null when none does.
        /// </summary>
        public IRepoTabViewModel GetRepoTabViewModel(string path) => Tabs.OfType<IRepoTabViewModel>().FirstOrDefault(t => t.IsSameRepository(path));

        public IRepoDialogContainer GetDialogContainer(Repository repo) => repo == null ? null : GetRepoTabViewModel(repo.Path)?.DialogContainer;

        /// <summary>
        /// Activates the tab now selected and deactivates the one before, when the selection moved.
        /// </summary>
        private void UpdateActiveTab()
        {
            var current = SelectedRepoTabViewModel;
            // Selecting another index that holds the same tab, or moving between two
            // non-repository tabs, changes nothing.
            if (ReferenceEquals(current, _activeTab))
                return;
            // The old tab is deactivated before the focused repository and the new tab change, so
            // that two tabs are never active at once.
            _activeTab?.Deactivate();
            _activeTab = current;
            RepositoryManager.FocusedRepository = current?.Repo;
            current?.Activate();
            // These two properties are derived from the index, so they have to be raised by hand.
            this.RaisePropertyChanged(nameof(SelectedRepoTabViewModel));
            this.RaisePropertyChanged(nameof(SelectedRepository));
            // The task is not awaited. RefreshToolBarAndMenu discards its result if the selection
            // moves again before it finishes.
            _ = RefreshToolBarAndMenu();
        }

        /// <summary>
        /// Keeps the repositories in tabs in step with the tabs, however a tab leaves (CloseTab or the tab
        /// control's own close).
        /// </summary>
        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // OldItems is null for Add and Reset, and then nothing is removed.
            foreach (var tab in e.OldItems?.OfType<IRepoTabViewModel>() ?? Enumerable.Empty<IRepoTabViewModel>())
            {
                // A Move reports the tab as an old item even though it is still in the list, so it
                // must not be unregistered.
                if (Tabs.Contains(tab))
                    continue;
                // The key is the repository's own path, the same one CreateRepoTab stores it
                // under.
                RepositoriesInTabs.Remove(tab.Repo.Path);
                if (ReferenceEquals(tab, _activeTab))
                {
                    // The field is cleared before Deactivate, so that the UpdateActiveTab call
                    // below does not deactivate this tab a second time.
                    _activeTab = null;
                    tab.Deactivate();
                }
            }
            // Remove, Replace and Move can leave a different tab at the selected index without the
            // index changing. A plain Add cannot, so it is skipped.
            if (e.Action != NotifyCollectionChangedAction.Add)
                UpdateActiveTab();
        }

        public void AddOrActivate(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null)
        {
            OpenRepoInTab(path, atView, viewData);
        }

        public void AddFreshClone(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null)
        {
            OpenRepoInTab(path, atView, viewData, true);
        }

        public bool OpenRepoInTab(string path) => OpenRepoInTab(path, RepoViewMode.None, null);

        public void OpenRepoInTab(BookmarkNode bookmarkNode)
        {
            if (bookmarkNode != null)
                OpenRepoInTab(bookmarkNode.Path);
        }

        /// <summary>
        /// Selects the repository's tab, opening one (in place of a selected new-tab page) when there is
        /// none; true when a tab was opened.
        /// </summary>
        public bool OpenRepoInTab(string path, RepoViewMode atView = RepoViewMode.None, string viewData = null)
        {
            return OpenRepoInTab(path, atView, viewData, false);
        }

        private bool OpenRepoInTab(string path, RepoViewMode atView, string viewData, bool fromClone)
        {
            // A null or empty path opens nothing and returns false.
            if (string.IsNullOrEmpty(path))
                return false;
            var tab = GetRepoTabViewModel(path);
            if (tab != null)
            {
                // The flag is combined with |=, so opening an already cloned repository normally
                // does not clear its fresh-clone mark.
                tab.OpenedFromClone |= fromClone;
                SelectedTabIndex = Tabs.IndexOf(tab);
                if (atView != RepoViewMode.None || viewData != null)
                    tab.NavigateToView(atView, viewData);
                // Returns false because no tab was opened, even though the tab was selected.
                return false;
            }
            if (!RepositoryManager.IsRepo(path))
            {
                AppRoot.Current.NotificationsManager.ShowNotificationDialog(Messages.NotAValidRepoTitle, string.Format(Messages.NotAValidRepoMsg, path));
                return false;
            }

            tab = CreateRepoTab(path);
            tab.OpenedFromClone = fromClone;
            if (atView != RepoViewMode.None || viewData != null)
                tab.NavigateToView(atView, viewData);
            var index = SelectedTabIndex;
            // For example, with the new-tab page at index 2 selected, the repository tab is put at
            // index 2 and the index is set again to 2.
            if (SelectedTab is NewTabViewModel newTab)
            {
                // The Replace activates the new tab through OnTabsChanged. The later
                // SelectedTabIndex assignment keeps the same value and then finds that tab already
                // active.
                Tabs[index] = tab;
                newTab.Dispose();
            }
            else
            {
                // Otherwise the tab is appended to the end and selected there.
                Tabs.Add(tab);
                index = Tabs.Count - 1;
            }
            SelectedTabIndex = index;
            return true;
        }

        private IRepoTabViewModel CreateRepoTab(string path)
        {
            var repo = RepositoryManager.GetRepositoryForPath(path);
            // The repository is registered before the tab view model is built, keyed by its own
            // path rather than by the path that was passed in.
            RepositoriesInTabs[repo.Path] = repo;
            return RepoTabViewFactory.GenerateViewModel(repo, this);
        }

        public void OpenNewTab() => AddNewTab();

        private NewTabViewModel AddNewTab()
        {
            var tab = new NewTabViewModel(this);
            Tabs.Add(tab);
            SelectedTabIndex = Tabs.Count - 1;
            return tab;
        }

        /// <summary>
        /// Shows the clone page of a new tab (the selected one, or a fresh one) with the source filled in.
        /// </summary>
        private void ShowClonePage(string cloneUrl, RepositoryRemoteProjectLink link)
        {
            // A selected new-tab page is reused rather than a second page being added.
            var tab = SelectedTab as NewTabViewModel ?? AddNewTab();
            tab.SelectedPanelIndex = (int)NewTabPanelIndex.Clone;
            // A null URL leaves the current source as it is, but the link is always overwritten,
            // even with null.
            if (cloneUrl != null)
                tab.CloneVM.Source = cloneUrl;
            tab.CloneVM.RemoteProjectLink = link;
        }

        public void AddCloneNew(HostedRepo hostedRepo = null)
        {
            ShowClonePage(hostedRepo?.GetCloneUrl(), hostedRepo?.GetRemoteProjectLink());
        }

        public void AddCloneNew(string cloneUrl, RepositoryRemoteProjectLink link = null)
        {
            ShowClonePage(cloneUrl, link);
        }

        public void CloseTab(object s)
        {
            var tab = s as IBaseTabViewModel ?? (s is string path ? GetRepoTabViewModel(path) : null);
            // A path with no tab, or a tab that is not in the list, does nothing. The removal runs
            // the change handler before Dispose.
            if (tab == null || !Tabs.Remove(tab))
                return;
            tab.Dispose();
            // Closing the last tab opens a new-tab page, so the list never stays empty. For
            // example, closing the selected last tab of 3 at index 2 leaves 2 tabs, and the index
            // is clamped to 1.
            if (Tabs.Count == 0)
                OpenNewTab();
            else if (SelectedTabIndex >= Tabs.Count)
                SelectedTabIndex = Tabs.Count - 1;
        }

        public void CloseTabForPath(string path) => CloseTab(GetRepoTabViewModel(path));

        public void CloseCurrentTab() => CloseTab(SelectedTab);

        public void SelectNextTab() => SelectTabBy(1);

        public void SelectPreviousTab() => SelectTabBy(-1);

        /// <summary>
        /// Moves the selection along the tabs in the order they are drawn, wrapping round.
        /// </summary>
        private void SelectTabBy(int step)
        {
            // A copy is taken, so the source list can change while the index is worked out.
            var order = (FetchVisualTabOrderCallback?.Invoke() ?? Tabs).ToList();
            if (order.Count == 0)
                return;
            // Adding Count keeps the sum from going negative. With 3 tabs, step 1 from 2 gives
            // (2+1+3)%3 = 0, and step -1 from 0 gives (0-1+3)%3 = 2.
            var next = (order.IndexOf(SelectedTab) + step + order.Count) % order.Count;
            SelectedTabIndex = Tabs.IndexOf(order[next]);
        }

        public void ExecuteProcessesOnRepoTab(string path, IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes = false, Action<int> postAction = null)
        {
            // The tab has to exist before the processes can start on it. When the path is not a
            // repository no tab is opened, and the call below is skipped.
            AddOrActivate(path);
            GetRepoTabViewModel(path)?.BeginNewProcessDialog(procs, summaryText, wcWillUpdate, logWillUpdate, refreshRemotes, postAction);
        }

        /// <summary>
        /// Opens the tabs open when the program last closed, in their order, and selects the one selected then.
        /// </summary>
        public void ReopenTabs()
        {
            // Paths are added straight to Tabs instead of going through OpenRepoInTab, so only one
            // selection change happens, at the end.
            foreach (var path in Settings.Default.OpenTabs?.Cast<string>().ToList() ?? new List<string>())
            {
                // Folders that are gone, folders that are not repositories, and duplicate paths
                // are skipped without a notice.
                if (FileHelper.DirectoryExists(path) && RepositoryManager.IsRepo(path) && GetRepoTabViewModel(path) == null)
                    Tabs.Add(CreateRepoTab(path));
            }
            // Falls back to the first tab when the saved selection matches none. A new-tab page
            // opens only when nothing was restored.
            var selected = GetRepoTabViewModel(Settings.Default.OpenTabsSelected) ?? Tabs.FirstOrDefault();
            if (selected == null)
                OpenNewTab();
            else
                SelectedTabIndex = Tabs.IndexOf(selected);
        }

        public void SaveOpenTabs()
        {
            // Only repository tabs are saved, in the order they are drawn when the callback is
            // set. New-tab pages are left out.
            var tabs = (FetchVisualTabOrderCallback?.Invoke() ?? Tabs).OfType<IRepoTabViewModel>().ToList();
            var paths = new StringCollection();
            paths.AddRange(tabs.Select(t => t.Repo.Path).ToArray());
            Settings.Default.OpenTabs = paths;
            // An empty string is stored when the selected tab is not a repository tab.
            Settings.Default.OpenTabsSelected = SelectedRepository?.Path ?? string.Empty;
            // Each tab saves its own state after the list of tabs has been written.
            tabs.ForEach(t => t.SaveState());
        }

        public void CheckConfigForAllTabs()
        {
            // Tabs whose repository has no handler are skipped.
            foreach (var tab in Tabs.OfType<IRepoTabViewModel>().Where(t => t.Repo.Handler != null))
                tab.Repo.Handler.CheckConfigForRepo(tab.Repo.Path, true);
        }

        public void NotifyCurrentIncomingOutgoingCountsUpdated()
        {
            // Raising this property makes bindings that read counts through the selected
            // repository fetch them again.
            this.RaisePropertyChanged(nameof(SelectedRepository));
            // Asks WPF to evaluate the commands' CanExecute again.
            CommandManager.InvalidateRequerySuggested();
        }

        public string FlowToolTip
        {
            get => _flowToolTip;
            set => this.RaiseAndSetIfChanged(ref _flowToolTip, value);
        }

        public bool FlowIsInstalled
        {
            get => _flowIsInstalled;
            private set => this.RaiseAndSetIfChanged(ref _flowIsInstalled, value);
        }

        public string LargeFileSupportToolTip
        {
            get => _largeFileSupportToolTip;
            set => this.RaiseAndSetIfChanged(ref _largeFileSupportToolTip, value);
        }

        public bool LargeFileSupportIsInstalled
        {
            get => _largeFileSupportIsInstalled;
            private set => this.RaiseAndSetIfChanged(ref _largeFileSupportIsInstalled, value);
        }

        /// <summary>
        /// Reads whether flow and large file support are installed for the selected repository (off the
        /// UI thread) and has the menus and toolbar query their commands again.
        /// </summary>
        public async Task RefreshToolBarAndMenu()
        {
            // The repository is captured first so that the result can be matched to the selection
            // afterwards. With no handler the state is the default, so both flags are false and
            // both tool tips are null.
            var repo = SelectedRepository;
            var handler = repo?.Handler;
            (bool, string, bool, string) state = handler == null ? default : await Task.Run(() =>
            {
                var flowVersion = handler.GetFlowVersion(repo.Path);
                var lfsVersion = handler.GetLargeFileSupportVersion();
                // new Version() is 0.0, so any version above 0.0 counts as large file support
                // being installed.
                return (handler.IsFlowInstalled(repo.Path), handler.GetFlowInstallationStatusMessage(flowVersion),
                    lfsVersion > new Version(), handler.GetLargeFileSupportInstallationStatusMessage(lfsVersion));
            });
            // If the selection changed while the handler was being queried, the result belongs to
            // another repository and is dropped.
            if (repo != SelectedRepository)
                return;
            (FlowIsInstalled, FlowToolTip, LargeFileSupportIsInstalled, LargeFileSupportToolTip) = state;
            // Toolbar and menu commands re-query their CanExecute against the new flags.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// True when flow is installed for the selected repository; otherwise the user is told (through
        /// the DVCS's flag notification) that it must be installed or upgraded.
        /// </summary>
        public bool CheckAndInformUserIfFlowIsNotInstalled()
        {
            var repo = SelectedRepository;
            if (repo?.Handler == null)
                return false;
            // The query runs on the calling thread, unlike RefreshToolBarAndMenu.
            var installed = repo.Handler.IsFlowInstalled(repo.Path);
            // The notification is pushed only when the handler is a RepoHandlerBase. Otherwise the
            // method only returns the result.
            if (!installed)
                (repo.Handler as RepoHandlerBase)?.PushDvcsFlagNotification(typeof(IFlowRequiresInstallationNotification));
            else if (!repo.Handler.IsFlowRecommendedVersionInstalled(repo.Path))
                (repo.Handler as RepoHandlerBase)?.PushDvcsFlagNotification(typeof(IFlowRequiresUpgradingNotification));
            // An installed version below the recommended one still returns true, after the upgrade
            // notice has been pushed.
            return installed;
        }

        /// <summary>
        /// True when large file support is installed; otherwise the user is told it must be installed or upgraded.
        /// </summary>
        public bool CheckAndInformUserIfLargeFileSupportIsNotInstalled()
        {
            // The handler's check receives true and its result decides the outcome. Having no
            // selected repository or no handler gives false.
            return SelectedRepository?.Handler != null && SelectedRepository.Handler.CheckLargeFilesInstalled(true);
        }
    }
}
