/*
 * Drives a dialog that acts on a remote repository URL and a ref. The user can check the ref out
 * in a linked local repository, open that repository, or clone the URL into a new folder. The
 * constructor stores the services, strips the head prefix from the ref and loads the local
 * repositories linked to the remote. That list decides the starting mode, and the constructor then
 * wires commands whose enabled state follows the bound properties. InitAsync must run next: it
 * probes the URL's repository type, loads remote branches for Git and builds the bookmark folder
 * list that Clone reads. Each action sets DialogResult only while it is still null, so the first
 * recorded outcome is kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Interfaces;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Legacy;
using SourceTree.Accounts;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Dvcss;
using SourceTree.Instances;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View;
using SourceTree.View.Process;
using SourceTree.View.UrlActions;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;
using TaskDialogInterop;

namespace SourceTree.ViewModel.UrlActions
{
    /// <summary>
    /// Represent a model for the RemoteUrlActionsWindow
    /// </summary>
    public class RemoteUrlActionWindowViewModel : ReactiveObject, IDisposable, IInitAsync
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RemoteUrlActionWindowViewModel));
        /// <summary>
        /// The ref exactly as passed in. RefreshRemoteBranches reads it later to decide whether it
        /// may pick a default branch itself.
        /// </summary>
        private readonly string _checkoutRef;
        /// <summary>
        /// Describes the remote this dialog was opened for. It is matched against existing
        /// repositories, and after a successful clone it is added to the new repository, possibly
        /// with its RemoteName rewritten.
        /// </summary>
        private readonly RepositoryRemoteProjectLink _remoteProjectLink;
        private string _bookmarkName;
        private string _checkoutBranch;
        private RepoType _cloneRepoType;
        private string _cloneUrl;
        private string _destination;
        private bool _determineRepoTypeError;
        private bool _determineRepoTypeInProgress;
        /// <summary>
        /// Captured tool output from repository type detection. It is only filled when detection
        /// fails, and DetermineRepoTypeDetails shows it.
        /// </summary>
        private string _determineRepoTypeOutput;

        /// <summary>
        /// Stays null while the dialog is open. Cancel, Checkout, Open and Clone each set it only
        /// if it is still null.
        /// </summary>
        private bool? _dialogResult;
        private bool _isBranchEnabled;
        private bool _isCheckoutExistingDisplayed = true;
        private bool _isCloneNewDisplayed = true;
        private bool _isOpenExistingDisplayed;
        /// <summary>
        /// Backing helper for IsGitRepo. Its value follows CloneRepoType once the constructor wires
        /// it up.
        /// </summary>
        private ObservableAsPropertyHelper<bool> _isGitRepo;
        private string _localBranch;
        private RemoteUrlActionMode _mode;
        /// <summary>
        /// Replaced rather than refilled by RefreshRemoteBranches, so views must bind through the
        /// property to see the new collection.
        /// </summary>
        private ObservableCollection<string> _remoteBranches = new ObservableCollection<string>();
        private bool _remoteBranchesInProgress;
        /// <summary>
        /// Index into BookmarkFolderList. Index 0 is the root entry added first by
        /// RefreshBookmarkList.
        /// </summary>
        private int _selectedBookmarkFolderIndex;
        private TreeViewNode _selectedExistingRepo;
        private string _sourceRepoDescription;
        private bool _trackBranch = true;
        private bool _bookmarkNewRepo = true;
        private ObservableCollection<string> _bookmarkFolderList = new ObservableCollection<string>();
        /// <summary>
        /// Replaced wholesale by LoadExistingRepos, and appended to by PickAnother.
        /// </summary>
        private ReactiveList<TreeViewNode> _existingRepos = new ReactiveList<TreeViewNode>();

        public RemoteUrlActionWindowViewModel(string cloneUrl,
                                              string checkoutRef,
                                              RepositoryRemoteProjectLink link,
                                              ICustomActionsManager customActionsManager,
                                              ISchedulerManager schedulerManager,
                                              IRepositoryManager repositoryManager,
                                              IDispatcher dispatcher,
                                              IAccountManager accountManager,
                                              IBookmarkManager bookmarkManager,
                                              IDvcsManager dvcsManager,
                                              IRepositoryMonitorManager repositoryMonitorManager,
                                              IProcessDialogViewManager processDialogViewManager,
                                              IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
                                              IConfigurationManager configurationManager,
                                              INotificationsManager notificationsManager)
        {
            // Check arguments
            Require.ArgumentNotNull(() => customActionsManager);
            // Each service is checked before it is stored, so a null service fails at construction
            // and not later inside a command.
            CustomActionsManager = customActionsManager;
            Require.ArgumentNotNull(() => schedulerManager);
            SchedulerManager = schedulerManager;
            Require.ArgumentNotNull(() => repositoryManager);
            RepositoryManager = repositoryManager;
            Require.ArgumentNotNull(() => dispatcher);
            Dispatcher = dispatcher;
            Require.ArgumentNotNull(() => accountManager);
            AccountManager = accountManager;
            Require.ArgumentNotNull(() => bookmarkManager);
            BookmarkManager = bookmarkManager;
            Require.ArgumentNotNull(() => dvcsManager);
            DvcsManager = dvcsManager;
            Require.ArgumentNotNull(() => repositoryMonitorManager);
            RepositoryMonitorManager = repositoryMonitorManager;
            Require.ArgumentNotNull(() => processDialogViewManager);
            ProcessDialogViewManager = processDialogViewManager;
            Require.ArgumentNotNull(() => repositoryTabContainerViewModel);
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;

            // Setting these through the properties raises change notifications before any bindings
            // exist, which is harmless.
            CloneUrl = cloneUrl;
            _checkoutRef = checkoutRef;
            // Only a full branch ref is shortened. For example, "refs/heads/feature/x" gives
            // CheckoutBranch "feature/x", while a ref without the prefix, such as a tag name, is
            // used unchanged.
            if (checkoutRef.StartsWith(REFS_HEAD_PREFIX))
            {
                CheckoutBranch = checkoutRef.Substring(REFS_HEAD_PREFIX.Length);
            }
            else
            {
                CheckoutBranch = checkoutRef;
            }

            // The local branch name defaults to the remote branch name; the user can edit it
            // afterwards.
            LocalBranch = CheckoutBranch;
            _remoteProjectLink = link;

            //check existing URLs
            LoadExistingRepos();

            // Only becomes true when the first linked repository is a Git bookmark. It seeds
            // IsGitRepo until CloneRepoType produces a value.
            var checkoutExisting = false;
            if (_existingRepos.Count == 0)
            {
                // No linked local repository exists, so cloning is the only useful starting mode.
                Mode = RemoteUrlActionMode.CloneNew;
            }
            else
            {
                // At least one linked repository exists, so checkout is offered first and the
                // first entry is preselected to enable CheckoutCommand and OpenCommand.
                Mode = RemoteUrlActionMode.CheckoutExisting;
                SelectedExistingRepo = _existingRepos[0];

                if (SelectedExistingRepo is BookmarkNode bookmarkNode)
                {
                    checkoutExisting = bookmarkNode.RepoType == RepoType.Git;
                }
            }

            // After the initial value, IsGitRepo is true only while CloneRepoType is Git, so it
            // switches when CheckCloneSource sets the detected type.
            _isGitRepo = this.WhenAnyValue(vm => vm.CloneRepoType)
                             .Select(repoType => repoType == RepoType.Git)
                             .ToProperty(this, vm => vm.IsGitRepo, initialValue: checkoutExisting);

            PickAnotherCommand = ReactiveCommand.Create(PickAnother);

            // Checkout needs both a selected repository and a non-empty local branch name;
            // clearing either disables the command.
            var canCheckout = this.WhenAnyValue(vm => vm.SelectedExistingRepo,
                                                vm => vm.LocalBranch,
                                                (existingRepo, localBranch) =>
                                                    existingRepo != null && string.IsNullOrEmpty(localBranch) == false);
            CheckoutCommand = ReactiveCommand.Create(Checkout, canCheckout);
            OpenCommand = ReactiveCommand.Create(Open,
                                                 this.WhenAnyValue(vm => vm.SelectedExistingRepo)
                                                     .Select(selectedRepo => selectedRepo != null));
            // A plain relay command with no condition, so cancelling is always available.
            CancelCommand = new RelayCommand(p => Cancel());
            BrowseDestCommand = ReactiveCommand.Create(BrowseDestination);
            DetermineRepoTypeDetailsCommand = ReactiveCommand.Create(DetermineRepoTypeDetails);

            // Clone needs a detected repository type, no branch listing in progress and a
            // destination. When bookmarking is on, it also needs a bookmark name. For example, a
            // Git URL with destination set but BookmarkNewRepo true and an empty name keeps Clone
            // disabled.
            var isCloneAvailable = this.WhenAnyValue(vm => vm.CloneRepoType,
                                                     vm => vm.RemoteBranchesInProgress,
                                                     vm => vm.Destination,
                                                     vm => vm.BookmarkNewRepo,
                                                     vm => vm.BookmarkName,
                                                     (repoType,
                                                      remoteBranchInProgress,
                                                      dest,
                                                      bookmarkNewRepo,
                                                      bookmarkName) =>
                                                         repoType != RepoType.None &&
                                                         remoteBranchInProgress == false &&
                                                         string.IsNullOrEmpty(Destination) == false &&
                                                         (bookmarkNewRepo == false ||
                                                          string.IsNullOrEmpty(bookmarkName) == false));

            CloneCommand = ReactiveCommand.Create(Clone, isCloneAvailable);
        }

        /// <summary>
        /// Gets or sets the result of the dialog
        /// </summary>
        /// <value>null while the dialog is open</value>
        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        /// <summary>
        /// Gets or sets the selected RemoteUrlActionMode
        /// </summary>
        /// <value><see cref="RemoteUrlActionMode"/></value>
        public RemoteUrlActionMode Mode
        {
            get => _mode;
            set => this.RaiseAndSetIfChanged(ref _mode, value);
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the checkout existing option is displayed
        /// </summary>
        /// <value><see cref="bool"/></value>
        public bool IsCheckoutExistingDisplayed
        {
            get => _isCheckoutExistingDisplayed;
            set => this.RaiseAndSetIfChanged(ref _isCheckoutExistingDisplayed, value);
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the clone new option is displayed
        /// </summary>
        /// <value><see cref="bool"/></value>
        public bool IsCloneNewDisplayed
        {
            get => _isCloneNewDisplayed;
            set => this.RaiseAndSetIfChanged(ref _isCloneNewDisplayed, value);
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether the open existing option is displayed
        /// </summary>
        /// <value><see cref="bool"/></value>
        public bool IsOpenExistingDisplayed
        {
            get => _isOpenExistingDisplayed;
            set => this.RaiseAndSetIfChanged(ref _isOpenExistingDisplayed, value);
        }
        
        /// <summary>
        /// Gets or sets the url of the remote repository
        /// </summary>
        /// <value><see cref="string"/></value>
        public string CloneUrl
        {
            get => _cloneUrl;
            set => this.RaiseAndSetIfChanged(ref _cloneUrl, value);
        }

        /// <summary>
        /// Gets or sets the branch to checkout
        /// </summary>
        /// <value>New Repo branch Value</value>
        public string CheckoutBranch
        {
            get => _checkoutBranch;
            set => this.RaiseAndSetIfChanged(ref _checkoutBranch, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether local branch has a tracking branch set
        /// </summary>
        /// <value>new Repo track Bool Value</value>
        public bool TrackBranch
        {
            get => _trackBranch;
            set => this.RaiseAndSetIfChanged(ref _trackBranch, value);
        }

        /// <summary>
        /// Gets or sets local branch name
        /// </summary>
        /// <value>New Repo Branch Text</value>
        public string LocalBranch
        {
            get => _localBranch;
            set => this.RaiseAndSetIfChanged(ref _localBranch, value);
        }

        /// <summary>
        /// Gets or sets a value indicating if New branch checkbox is enabled
        /// </summary>
        /// <value>New Repo Branch</value>
        public bool IsBranchEnabled
        {
            get => _isBranchEnabled;
            set => this.RaiseAndSetIfChanged(ref _isBranchEnabled, value);
        }

        /// <summary>
        /// Gets or sets a list of RemoteBranches
        /// </summary>
        /// <value>Collection of Remote Branches</value>
        public ObservableCollection<string> RemoteBranches
        {
            get => _remoteBranches;
            set => this.RaiseAndSetIfChanged(ref _remoteBranches, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether remote branches are beings fetched
        /// </summary>
        /// <value>New Repo Remote Branches Bool Value</value>
        public bool RemoteBranchesInProgress
        {
            get => _remoteBranchesInProgress;
            set => this.RaiseAndSetIfChanged(ref _remoteBranchesInProgress, value);
        }

        /// <summary>
        /// Gets or sets a list of the current existing Repositories
        /// </summary>
        /// <value>SourceTree <see cref="ExistingRepos"/></value>
        public ReactiveList<TreeViewNode> ExistingRepos
        {
            get => _existingRepos;
            set => this.RaiseAndSetIfChanged(ref _existingRepos, value);
        }

        /// <summary>
        /// Gets or sets the SelectedExisting Repository
        /// </summary>
        /// <value>SourceTree <see cref="SelectedExistingRepo"/></value>
        public TreeViewNode SelectedExistingRepo
        {
            get => _selectedExistingRepo;
            set => this.RaiseAndSetIfChanged(ref _selectedExistingRepo, value);
        }

        /// <summary>
        /// Returns a path where the selected Repository will be cloned
        /// </summary>
        /// <value> Path to the selected Repository<see cref="string"/></value>
        public string Destination
        {
            get => _destination;
            set
            {
                var prevBase = _destination;
                // Trims the value, then derives the bookmark name from the old and new
                // destinations. The previous value must be captured first, because the field is
                // overwritten by the set.
                this.RaiseAndSetIfChanged(ref _destination, value.Trim());
                RefreshBookmarkName(prevBase, _destination);
            }
        }

        /// <summary>
        /// Starts as None. CheckCloneSource resets it to None while probing and then stores the
        /// detected type, which drives both IsGitRepo and Clone's availability.
        /// </summary>
        public RepoType CloneRepoType
        {
            get => _cloneRepoType;
            set => this.RaiseAndSetIfChanged(ref _cloneRepoType, value);
        }

        public string SourceRepoDescription
        {
            get => _sourceRepoDescription;
            set => this.RaiseAndSetIfChanged(ref _sourceRepoDescription, value);
        }

        public bool BookmarkNewRepo
        {
            get => _bookmarkNewRepo;
            set => this.RaiseAndSetIfChanged(ref _bookmarkNewRepo, value);
        }

        public string BookmarkName
        {
            get => _bookmarkName;
            set => this.RaiseAndSetIfChanged(ref _bookmarkName, value);
        }

        public int SelectedBookmarkFolderIndex
        {
            get => _selectedBookmarkFolderIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedBookmarkFolderIndex, value);
        }

        public bool DetermineRepoTypeInProgress
        {
            get => _determineRepoTypeInProgress;
            set => this.RaiseAndSetIfChanged(ref _determineRepoTypeInProgress, value);
        }

        public bool DetermineRepoTypeError
        {
            get => _determineRepoTypeError;
            set => this.RaiseAndSetIfChanged(ref _determineRepoTypeError, value);
        }

        /// <summary>
        /// Read-only view of the value computed from CloneRepoType.
        /// </summary>
        public bool IsGitRepo => _isGitRepo.Value;

        public ObservableCollection<string> BookmarkFolderList
        {
            get => _bookmarkFolderList;
            set => this.RaiseAndSetIfChanged(ref _bookmarkFolderList, value);
        }

        public ReactiveCommand<Unit, Unit> PickAnotherCommand { get; }

        public ReactiveCommand<Unit, Unit> CheckoutCommand { get; }

        public ReactiveCommand<Unit, Unit> OpenCommand { get; }

        /// <summary>
        /// Not a ReactiveCommand, so it has no CanExecute observable and is not disposed in
        /// Dispose.
        /// </summary>
        public ICommand CancelCommand { get; }

        public ReactiveCommand<Unit, Unit> BrowseDestCommand { get; }

        public ReactiveCommand<Unit, Unit> DetermineRepoTypeDetailsCommand { get; }

        public ReactiveCommand<Unit, Unit> CloneCommand { get; }

        #region Implementation of IInitAsync

        /// <summary>
        /// Probes the URL first and builds the bookmark folder list afterwards. Both steps set
        /// bound properties, so the caller should await this before relying on BookmarkFolderList.
        /// </summary>
        public async Task InitAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so the property updates in the
            // following steps stay on the calling thread.
            await CheckCloneSource().ConfigureAwait(true);
            RefreshBookmarkList();
        }

        #endregion

        /// <summary>
        /// Load data from BookmarkNodes and loads data into a list
        /// </summary>
        private void LoadExistingRepos()
        {
            // Turns every repository linked to the remote into a bookmark node that carries the
            // repository itself, so Checkout can reach its handler later.
            var repositories = RepositoryManager.GetRepositoriesForRemoteProjectLink(_remoteProjectLink);
            // Count() enumerates the sequence once just to size the list, and the loop below
            // enumerates it again.
            var nodes = new List<TreeViewNode>(repositories.Count());

            foreach (var repo in repositories)
            {
                var node = new BookmarkNode
                {
                    Name = repo.Name,
                    Path = repo.Path,
                    RepoType = repo.RepoType,
                    Repo = repo
                };

                nodes.Add(node);
            }

            ExistingRepos = new ReactiveList<TreeViewNode>(nodes);
        }

        /// <summary>
        /// Browses for Repositories to add to an ExistingCollection
        /// </summary>
        private void PickAnother()
        {
            // Lets the user add a folder that is not yet linked to the list. The folder is checked
            // to be a repository, then checked to match the remote.
            var path = WindowsOSHelper.BrowseForFolder(Messages.OpenWorkCopy,
                                                       Settings.Default.DefaultProjectFolder);
            // A cancelled folder picker returns nothing and leaves the list unchanged.
            if (string.IsNullOrEmpty(path))
                return;

            // A folder that holds no recognised repository is rejected with a warning.
            if (RepositoryManager.DetermineRepoType(path) == RepoType.None)
            {
                DialogHelper.ShowMessageBox(Messages.RemoteUrlNotARepoTitle,
                                            Messages.RemoteUrlNotARepoMsg,
                                            TaskDialogCommonButtons.Close,
                                            VistaTaskDialogIcon.Warning,
                                            null,
                                            false);
                return;
            }

            //now match path to url...
            var repo = RepositoryManager.GetRepositoryForPath(path, null);

            // The folder is accepted if its remotes fuzzily match the link. If that fails, an
            // exact CloneUrl match among its remote links is also accepted.
            var matchedLink = repo.GetFuzzyMatchedRemoteProjectLink(_remoteProjectLink);

            if (matchedLink == null)
            {
                //no match, short circuit...
                if (repo.RemoteProjectLinks.Any(link => link.CloneUrl == CloneUrl) == false)
                {
                    DialogHelper.ShowMessageBox(Messages.RemoteUrlCannotMatchToRepoTitle,
                                                Messages.RemoteUrlCannotMatchToRepoMsg,
                                                TaskDialogCommonButtons.Close,
                                                VistaTaskDialogIcon.Warning,
                                                null,
                                                false);
                    return;
                }
            }

            // The chosen repository becomes a bookmark, is appended to the list and is selected,
            // which enables CheckoutCommand and OpenCommand.
            var node = BookmarkManager.CreateBookmark(repo);
            ExistingRepos.Add(node);
            SelectedExistingRepo = node;
        }

        private void Cancel()
        {
            // Only records a cancel if no other outcome was set first.
            if (DialogResult == null)
                DialogResult = false;
        }

        private void Checkout()
        {
            // Builds the full list of steps for the selected repository and runs it on that
            // repository's tab. Any uncommitted-change handling comes first, followed by the Git
            // or Mercurial checkout steps.
            if (SelectedExistingRepo is BookmarkNode bookmarkNode && string.IsNullOrEmpty(LocalBranch) == false)
            {
                var repo = bookmarkNode.Repo;

                // Prefer fuzzy matching of the remote
                var matchedLink = repo.GetFuzzyMatchedRemoteProjectLink(_remoteProjectLink);
                // Without a matching remote there is no remote name to fetch from, so nothing runs
                // and the dialog stays open.
                if (matchedLink == null) //Nothing matched, short circuit
                    return;
                var remote = matchedLink.RemoteName;

                var doCheckout = true;

                var processes = new List<IRepoProcess>();

                // A dirty working copy makes the user choose how to treat local changes before
                // anything is fetched or switched.
                if (repo.IsClean == false)
                {
                    var uncommitedWindow = new UncommittedActionWindow();
                    var uncommitedWindowViewModel = new UncommittedActionWindowViewModel(repo);
                    uncommitedWindow.Owner = WindowsOSHelper.GetCurrentWindow();
                    uncommitedWindow.DataContext = uncommitedWindowViewModel;
                    var result = DialogFactoryAbstract.ShowDialog(uncommitedWindow);
                    // Closing or cancelling the uncommitted-changes dialog aborts the whole
                    // checkout.
                    if (result.HasValue == false || result.Value == false)
                        return;

                    // The doCheckout value is passed on as the clean flag of the update step. It
                    // is false only when the user chose to do nothing with the changes; Stash and
                    // Clean leave it true.
                    switch (uncommitedWindowViewModel.SelectedOption)
                    {
                        case UncommittedChangesAction.Nothing:
                            doCheckout = false;
                            break;
                        case UncommittedChangesAction.Stash:
                            // The same stash name is passed for both the name and the message
                            // arguments.
                            processes.Add(((IStashSupport)repo.Handler).GetCreateStashProcess(repo.Path,
                                                                                              uncommitedWindowViewModel.StashName,
                                                                                              uncommitedWindowViewModel.StashName,
                                                                                              StashCreateOptions.None,
                                                                                              null));
                            break;
                        case UncommittedChangesAction.Clean:
                            // Adds update processes that run with the clean flag set, ahead of the
                            // checkout steps.
                            processes.AddRange(((IUpdateSupport)repo.Handler).GetUpdateProcesses(repo.Path, true));
                            break;
                    }
                }

                // Every repository type other than Git goes to the Mercurial path.
                if (repo.RepoType == RepoType.Git)
                {
                    processes.AddRange(GetGitCheckoutProcesses(repo,
                                                               remote,
                                                               LocalBranch,
                                                               CheckoutBranch,
                                                               doCheckout,
                                                               TrackBranch));
                }
                else
                {
                    processes.AddRange(GetHgCheckoutProcesses(repo,
                                                              remote,
                                                              CheckoutBranch,
                                                              doCheckout));
                }

                // The dialog's result is recorded before the processes start, so it closes even
                // though the checkout itself runs on the repository tab.
                if (DialogResult == null)
                    DialogResult = true;

                // Set on the repository before its processes are handed to the tab.
                repo.SuppressUpdates = true;

                Application.Current.MainWindow.Activate();
                // The callback receives the process return code. It may arrive off the UI thread,
                // which PostCheckoutAction handles.
                RepositoryTabContainerViewModel.ExecuteProcessesOnRepoTab(repo.Path,
                                                                      processes,
                                                                      Labels.Checkout,
                                                                      true,
                                                                      true,
                                                                      false,
                                                                      ret =>
                                                                          PostCheckoutAction(repo, ret));
            }
        }

        /// <summary>
        /// Always starts with a fetch from the remote. What follows depends on whether a local
        /// branch with the requested name already exists: if it does, the user is asked whether to
        /// update and rebase it; if not, a new local branch is created from the remote branch.
        /// </summary>
        private List<IRepoProcess> GetGitCheckoutProcesses(Repository repo,
                                                           string remote,
                                                           string localBranch,
                                                           string checkoutBranch,
                                                           bool cleanWhenCheckingOut,
                                                           bool trackBranch)
        {
            var processes = new List<IRepoProcess>();

            processes.AddRange(((IFetchSupport)repo.Handler).GetFetchProcesses(repo.Path,
                                                                               remote,
                                                                               null,
                                                                               Settings.Default.GitFetchPrune,
                                                                               Settings.Default.GitFetchAllTags,
                                                                               Settings.Default.GitOverwriteLocalTags));

            // Looks up the local branches so the requested name can be tested for an exact match.
            var localBranches = ((IBranchSupport)repo.Handler).GetBranches(repo.Path);

            var branchExists = localBranches.Contains(localBranch);

            if (branchExists)
            {
                // a local branch with the target name exists already. Prompt the user in case
                // they just want to update it to match the remote rather than check it out
                var existingBranchResult = DialogHelper.ShowMessageBox(Messages.CheckoutUrlLocalBranchExistsTitle,
                                                                       string.Format(Messages.CheckoutUrlLocalBranchExistsMsg,
                                                                                     localBranch,
                                                                                     remote,
                                                                                     checkoutBranch),
                                                                       TaskDialogCommonButtons.YesNo,
                                                                       VistaTaskDialogIcon.Warning,
                                                                       null,
                                                                       false).Result;

                if (existingBranchResult != TaskDialogSimpleResult.Yes)
                {
                    // The returned list still holds the fetch steps, so a No answer fetches but
                    // leaves every branch untouched.
                    return processes; // no processes to return = nothing to do
                }

                // Switches to the existing local branch, then pulls the requested remote branch
                // into it with a rebase.
                processes.AddRange(((IUpdateSupport)repo.Handler).GetUpdateProcesses(repo.Path, localBranch, cleanWhenCheckingOut));
                processes.AddRange(((IPullSupport)repo.Handler).GetPullProcesses(repo.Path,
                                                                                 remote,
                                                                                 checkoutBranch,
                                                                                 PullOptions.Rebase,
                                                                                 Settings.Default.GitFetchPrune,
                                                                                 Settings.Default.GitFetchAllTags,
                                                                                 Settings.Default.GitOverwriteLocalTags));
            }
            else
            {
                // Checkout remote branch if it is not already checked out
                var remoteBranch = $"{remote}/{checkoutBranch}";
                processes.AddRange(((IBranchSupport)repo.Handler).GetCheckoutBranchProcesses(repo.Path,
                                                                                             remoteBranch,
                                                                                             localBranch,
                                                                                             trackBranch));
            }

            return processes;
        }

        /// <summary>
        /// Pulls from the remote without any post-pull action, then updates the working copy to the
        /// requested branch. The clean flag carries the user's uncommitted-changes choice.
        /// </summary>
        private List<IRepoProcess> GetHgCheckoutProcesses(
            Repository repo,
            string remote,
            string checkoutBranch,
            bool cleanWhenCheckingOut)
        {
            var processes = new List<IRepoProcess>();

            processes.Add(((IPullSupport)repo.Handler).GetPullProcess(repo.Path,
                                                                      remote,
                                                                      HgPostPullMode.DoNothing,
                                                                      null,
                                                                      null,
                                                                      null));
            processes.AddRange(((IUpdateSupport)repo.Handler).GetUpdateProcesses(repo.Path, checkoutBranch, cleanWhenCheckingOut));

            return processes;
        }

        private void PostCheckoutAction(Repository repo, int returnCode)
        {
            // The checkout callback can arrive on a worker thread, so the method reposts itself to
            // the dispatcher and returns; the second call does the work.
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.InvokeAsync(() => PostCheckoutAction(repo, returnCode));
                return;
            }

            // The branch is selected only after a successful run, and only if the tab shown now is
            // still the repository that was checked out.
            if (returnCode == AbstractDialogViewModel.ReturnCodeOk
             && RepositoryTabContainerViewModel != null
             && RepositoryTabContainerViewModel.SelectedRepoTabViewModel != null
             && RepositoryTabContainerViewModel.SelectedRepoTabViewModel.Repo == repo)
            {
                RepositoryTabContainerViewModel.SelectedRepoTabViewModel.SelectBranch(LocalBranch);
            }
        }

        private void Open()
        {
            // Opens or focuses the tab for the selected repository's path and records a positive
            // result. Nothing happens without a bookmark node.
            if (SelectedExistingRepo is BookmarkNode bookmarkNode)
            {
                if (DialogResult == null)
                    DialogResult = true;

                Application.Current.MainWindow.Activate();
                RepositoryTabContainerViewModel.AddOrActivate(bookmarkNode.Path);
            }
        }

        private void DetermineRepoTypeDetails()
        {
            // Shows the captured detection output, which is only filled when CheckCloneSource
            // could not identify the URL.
            DialogHelper.ShowMessageBox(Labels.DetailsMenu,
                                        _determineRepoTypeOutput,
                                        TaskDialogCommonButtons.Close,
                                        VistaTaskDialogIcon.Information,
                                        null,
                                        false);
        }

        private async Task CheckCloneSource()
        {
            // Resets every status flag first, so Clone stays disabled and the branch controls stay
            // off while the probe runs.
            CloneRepoType = RepoType.None;
            SourceRepoDescription = Messages.CloneCheckingSource;
            DetermineRepoTypeInProgress = true;
            DetermineRepoTypeError = false;
            RemoteBranchesInProgress = true;
            IsBranchEnabled = false;

            // Setting the destination also seeds the bookmark name through the Destination setter.
            Destination = RepoHelper.GetDefaultCloneDestination(CloneUrl, ConfigurationManager);

            var src = CloneUrl;
            var output = new StringBuilder();
            // The output builder collects the detection tool's text so it can be logged and shown
            // if detection fails.
            var sourceRepoType = await RepositoryManager.DetermineRepoTypeFromPathOrUrl(src,
                                                                                    output)
               .ConfigureAwait(true);
            CloneRepoType = sourceRepoType;
            DetermineRepoTypeInProgress = false;

            switch (CloneRepoType)
            {
                case RepoType.Git:
                    SourceRepoDescription = Messages.GitRepoIdentified;
                    break;
                case RepoType.Mercurial:
                    SourceRepoDescription = Messages.MercurialRepoIdentified;
                    break;
                // Any result other than Git or Mercurial counts as failure. The output is kept for
                // the details dialog, an error is shown and logged, and the error flag is raised.
                default:
                    SourceRepoDescription = Messages.NotAValidSourcePathURL;
                    _determineRepoTypeOutput = output.ToString();
                    NotificationsManager.ShowErrorDialog(Labels.Error, SourceRepoDescription);
                    Logger.LogError("Could not determine repository from: '{0}', output was:", src);
                    Logger.LogError(_determineRepoTypeOutput);
                    DetermineRepoTypeError = true;
                    break;
            }

            // Only Git sources get a remote branch list. For the rest, the branch choice is
            // cleared and disabled, and the in-progress flag is dropped so Clone can be enabled.
            if (CloneRepoType == RepoType.Git)
            {
                await RefreshRemoteBranches().ConfigureAwait(true);
            }
            else
            {
                RemoteBranches.Clear();
                CheckoutBranch = null;
                IsBranchEnabled = false;
                RemoteBranchesInProgress = false;
            }
        }

        private async Task RefreshRemoteBranches()
        {
            RemoteBranchesInProgress = true;

            var src = CloneUrl;

            // The remote query runs on the thread pool so the UI stays responsive. The URL is
            // copied first so the worker uses the value current at call time.
            var returnedbranches = await Task.Run(() =>
            {
                var gitRepoHandler = DvcsManager.GetRepositoryHandler(RepoType.Git);
                return ((IBranchSupport)gitRepoHandler).GetRemoteBranchesForUrl(src).ToList();
            }).ConfigureAwait(true);

            // A new collection replaces the old one, and branch selection is enabled before the
            // defaults are chosen below.
            RemoteBranches = new ObservableCollection<string>(returnedbranches);
            IsBranchEnabled = true;
            RemoteBranchesInProgress = false;

            // A branch is only defaulted when no ref was given. With a ref, CheckoutBranch keeps
            // the name the constructor derived from it.
            if (string.IsNullOrEmpty(_checkoutRef))
            {
                //set checkout defaults
                if (returnedbranches.Contains("master"))
                {
                    // Prefers "master" when the remote has it. Otherwise the first listed branch
                    // is used, and with no branches at all the branch choice is cleared and
                    // disabled.
                    CheckoutBranch = "master";
                }
                else if (returnedbranches.Count > 0)
                {
                    CheckoutBranch = returnedbranches[0];
                }
                else
                {
                    CheckoutBranch = null;
                    IsBranchEnabled = false;
                }
            }
        }

        private void BrowseDestination()
        {
            var folder = WindowsOSHelper.BrowseForFolder(Messages.SetDestinationPath, Destination);
            // A null result means the picker was cancelled, and the current destination is kept.
            if (folder != null)
                Destination = folder;
        }

        private void RefreshBookmarkList()
        {
            // Rebuilds the list from scratch. Root comes first, then every bookmark folder as a
            // slash-separated path, in tree order.
            BookmarkFolderList = new ObservableCollection<string>();

            BookmarkFolderList.Add(Labels.RootFolder);

            foreach (var node in BookmarkManager.Bookmarks)
            {
                RecurseBookmarks("/", node);
            }
        }

        private void RefreshBookmarkName(string prevBase, string newBase)
        {
            // if new base not empty and
            // bookmark name was not set by user, or was the default derived from prev base
            if (string.IsNullOrEmpty(newBase) == false &&
                (string.IsNullOrEmpty(BookmarkName) ||
                 string.IsNullOrEmpty(prevBase) ||
                 prevBase.LastPathComponent().Equals(BookmarkName)))
            {
                BookmarkName = newBase.LastPathComponent();
            }
        }

        private void RecurseBookmarks(string prefix, TreeViewNode n)
        {
            // Leaves are repositories, not folders, so they add nothing. A folder "Work" holding
            // folder "Api" yields "/Work" and then "/Work/Api".
            if (!n.IsLeaf)
            {
                BookmarkFolderList.Add(prefix + n.Name);
                var newPrefix = $"{prefix}{n.Name}/";
                foreach (var child in n.Children)
                {
                    RecurseBookmarks(newPrefix, child);
                }
            }
        }

        private void Clone()
        {
            var src = CloneUrl;
            var dest = Destination;

            try
            {
                // Only top-level files are counted, so a destination that holds only subfolders is
                // not reported as non-empty.
                if (FileHelper.DirectoryExists(dest) && Directory.GetFiles(dest).Length != 0)
                {
                    DialogHelper.ShowMessageBox(Messages.CloneDirNotEmptyTitle,
                                                string.Format(Messages.CloneDirNotEmptyMsg, dest),
                                                TaskDialogCommonButtons.Close,
                                                VistaTaskDialogIcon.Warning,
                                                null,
                                                false);
                    return;
                }
            }
            catch (Exception ex)
            {
                DialogHelper.ShowMessageBox(Messages.CloneDirErrorTitle,
                                            string.Format(Messages.CloneDirErrorMsg, dest, ex.FullExceptionMessage()),
                                            TaskDialogCommonButtons.Close,
                                            VistaTaskDialogIcon.Error,
                                            null,
                                            false);
                return;
            }

            // The parent directory must exist or be creatable before the clone process is started.
            if (FileHelper.EnsurePathExists(FileHelper.GetDirectoryName(dest)) == false)
            {
                DialogHelper.ShowMessageBox(Messages.CloneDirErrorTitle,
                                            string.Format(Messages.CloneDirErrorMsg, dest, "Unknown error"),
                                            TaskDialogCommonButtons.Close,
                                            VistaTaskDialogIcon.Error,
                                            null,
                                            false);
                return;
            }

            // The handler is chosen by the detected type. Clone's enabled state requires that type
            // to be something other than None.
            var repoHandler = DvcsManager.GetRepositoryHandler(CloneRepoType);

            var options = ((ICloneSupport)repoHandler).GetCloneOptions(CheckoutBranch);
            var process = ((ICloneSupport)repoHandler).GetCloneProcess(src, dest, options);

            if (repoHandler != null)
            {
                var processWindow = new ProcessWindow();
                var processWindowViewModel = new ProcessWindowViewModel(null, ProcessDialogViewManager);
                processWindow.DataContext = processWindowViewModel;
                processWindow.Owner = WindowsOSHelper.GetCurrentWindow();

                // Runs the single clone process in a modal process window and waits for its
                // result.
                processWindowViewModel.BeginProcess($"Cloning from {src} to {dest}",
                                                    new List<IRepoProcess>
                                                    {
                                                        process
                                                    },
                                                    false);
                var result = DialogFactoryAbstract.ShowDialog(processWindow);

                if (result.HasValue && result.Value)
                {
                    // After a successful clone, the new folder is loaded as a repository so it can
                    // be bookmarked, linked and opened.
                    var repo = RepositoryManager.GetRepositoryForPath(dest, null);

                    if (repo != null)
                    {
                        CreateBookmarkIfNeeded(repo);

                        // A fresh clone names its remote "origin" for Git and "default" otherwise.
                        // The stored link is renamed to match before it is added, so later fuzzy
                        // matching finds it.
                        var remoteName = repo.RepoType == RepoType.Git ? "origin" : "default";
                        // Check remote name aliasing
                        if (string.Equals(_remoteProjectLink.RemoteName, remoteName) == false)
                            _remoteProjectLink.RemoteName = remoteName;

                        repo.RemoteProjectLinks.Add(_remoteProjectLink);

                        Logger.LogDebug("CustomSettings. Saving config...");
                        // Saving the configuration stores the newly added remote link with the
                        // repository.
                        repo.SaveConfig();

                        // Close ourselves
                        if (DialogResult == null)
                            DialogResult = false;

                        Application.Current.MainWindow.Activate();
                        // Hands the new path to the tab container so it opens as a fresh clone.
                        RepositoryTabContainerViewModel.AddFreshClone(repo.Path);
                    }
                }
            }
        }

        private void CreateBookmarkIfNeeded(Repository newRepo)
        {
            if (BookmarkNewRepo == false)
                return;

            // Index 0 is the root entry, which maps to an empty folder path. Any other index uses
            // the slash-separated path built by RecurseBookmarks, such as "/Work/Api".
            var bookmarkFolder = SelectedBookmarkFolderIndex == 0
                                     ? string.Empty
                                     : BookmarkFolderList[SelectedBookmarkFolderIndex];

            BookmarkManager.AddBookmark(newRepo, BookmarkName, bookmarkFolder);
        }

        public void Dispose()
        {
            // Disposes four of the reactive commands.
            PickAnotherCommand.Dispose();
            OpenCommand.Dispose();
            BrowseDestCommand.Dispose();
            DetermineRepoTypeDetailsCommand.Dispose();
        }

        /// <summary>
        /// Prefix removed from full branch refs by the constructor.
        /// </summary>
        private const string REFS_HEAD_PREFIX = "refs/heads/";

        #region Services

        /// <summary>
        /// Services supplied to the constructor and checked there for null.
        /// </summary>
        public IAccountManager AccountManager { get; private set; }
        public ICustomActionsManager CustomActionsManager { get; private set; }
        public ISchedulerManager SchedulerManager { get; private set; }
        public IRepositoryManager RepositoryManager { get; private set; }
        public IRepositoryMonitorManager RepositoryMonitorManager { get; private set; }
        public IDispatcher Dispatcher { get; private set; }
        public IBookmarkManager BookmarkManager { get; private set; }
        public IDvcsManager DvcsManager { get; private set; }
        public IProcessDialogViewManager ProcessDialogViewManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public INotificationsManager NotificationsManager { get; }
        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; private set; }

        #endregion
    }
}
