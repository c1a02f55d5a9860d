/*
 * Backs the Git push dialog. InitAsync loads the repository's remotes into RemoteNameList and the
 * index-aligned _remotePaths list, then picks a starting remote: the caller's preselection first,
 * then the current branch's tracking remote, then origin or Subversion, then the first entry. It
 * then loads that remote's branch rows. Changing SelectedRemoteIndex updates RemotePath and
 * reloads Branches and RemoteBranches on the dispatcher thread, while the tri-state SelectAll and
 * each row's Push flag keep each other in step. Confirm can route through a submodule check before
 * FinalizePush builds push or git-svn dcommit processes and runs them in a stacked process dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repositories;
using SourceTree.Diagnostics;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Git
{
  [TypeConverter(typeof (ViewModelToViewConverter<GitPushDialogViewModel, SourceTree.View.Dialogs.GitPushDialog>))]
  public class GitPushDialogViewModel : AbstractContainerBuildingDialogViewModel
  {
    /// <summary>
    /// Remote name given by the caller; when blank, InitAsync falls back to the tracking remote and
    /// then to the default remote.
    /// </summary>
    private readonly string _preselectRemote;
    private ICommand _cancelCommand;
    private ICommand _confirmCommand;
    private bool _forcePush;
    private bool _isBranchListEditable;
    /// <summary>
    /// This field and _preselectRemoteBranch are used once by the first RefreshBranches that finds
    /// them set, and then cleared, so switching remotes later does not reapply them.
    /// </summary>
    private string _preselectLocalBranch;
    private string _preselectRemoteBranch;
    private string _remotePath;
    /// <summary>
    /// Index-aligned with RemoteNameList: entry i is the path of remote i, so one
    /// SelectedRemoteIndex indexes both lists.
    /// </summary>
    private readonly List<string> _remotePaths = new List<string>();
    private bool _remotePathEditable;
    /// <summary>
    /// Null means mixed, with some rows ticked for push and some not.
    /// </summary>
    private bool? _selectAll;
    private int _selectedRemoteIndex;
    /// <summary>
    /// Set while SelectAll writes its value into the rows, or while SyncSelectAll writes SelectAll,
    /// so neither side triggers the other.
    /// </summary>
    private bool _suppressSyncSelectAll;

    /// <summary>
    /// Passes null for the remote, local branch and remote branch preselections, so InitAsync
    /// chooses all three itself.
    /// </summary>
    public GitPushDialogViewModel(
      Repository repo,
      Action<AbstractDialogViewModel, int> completionAction,
      IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
      ICustomActionsManager customActionsManager,
      ISchedulerManager schedulerManager,
      IRepositoryManager repositoryManager,
      ITraceManager traceManager,
      IDispatcher dispatcher,
      IAccountManager accountManager,
      IFailureHandler failureHandler,
      IDvcsManager dvcsManager,
      IRepositoryMonitorManager repositoryMonitorManager,
      IFileListViewManager fileListViewManager,
      IFileListContainerViewManager fileListContainerViewManager,
      IDiffViewManager diffViewManager,
      IChangeSetViewManager changeSetViewManager,
      IConfigurationManager configurationManager,
      IProcessDialogViewManager processDialogViewManager,
      IChangeSetViewManager changesetViewManager,
      INotificationsManager notificationsManager)
      : this(repo, null, null, null, completionAction, repositoryTabContainerViewModel, customActionsManager,
        schedulerManager, repositoryManager, traceManager, dispatcher, accountManager, failureHandler, dvcsManager,
        repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, changeSetViewManager,
        configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
    {
    }

    public GitPushDialogViewModel(
      Repository repo,
      string preselectRemote,
      string preselectLocalBranch,
      string preselectRemoteBranch,
      Action<AbstractDialogViewModel, int> completionAction,
      IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
      ICustomActionsManager customActionsManager,
      ISchedulerManager schedulerManager,
      IRepositoryManager repositoryManager,
      ITraceManager traceManager,
      IDispatcher sourceTreeDispatcher,
      IAccountManager accountManager,
      IFailureHandler failureHandler,
      IDvcsManager dvcsManager,
      IRepositoryMonitorManager repositoryMonitorManager,
      IFileListViewManager fileListViewManager,
      IFileListContainerViewManager fileListContainerViewManager,
      IDiffViewManager diffViewManager,
      IChangeSetViewManager changeSetViewManager,
      IConfigurationManager configurationManager,
      IProcessDialogViewManager processDialogViewManager,
      IChangeSetViewManager changesetViewManager,
      INotificationsManager notificationsManager)
      : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
    {
      Require.ArgumentNotNull(() => repositoryTabContainerViewModel);
      RepositoryTabContainerViewModel = repositoryTabContainerViewModel;

      this._preselectRemote = preselectRemote;
      this._preselectLocalBranch = preselectLocalBranch;
      this._preselectRemoteBranch = preselectRemoteBranch;
      // InitAsync fills RemoteNameList while holding _observableCollectionLock. Registering that
      // lock lets WPF coordinate its view of the collection with changes made from another thread.
      BindingOperations.EnableCollectionSynchronization(RemoteNameList, this._observableCollectionLock);
    }

    public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }
    
    private ObservableCollection<PushBranchEntry> _branches = new ObservableCollection<PushBranchEntry>();
    private ObservableCollection<string> _remoteBranches = new ObservableCollection<string>();
    private ObservableCollection<string> _remoteNameList = new ObservableCollection<string>();
    private readonly object _observableCollectionLock = new object();

    public ObservableCollection<string> RemoteNameList
    {
      get => _remoteNameList;
      set => SetProperty(ref _remoteNameList, value);
    }

    public int SelectedRemoteIndex
    {
      get => _selectedRemoteIndex;
      set
      {
        // -1 means no remote and empties RemotePath. Any other value must be a valid index into
        // _remotePaths, or the indexer throws.
        if (value == -1)
          RemotePath = "";
        else
          RemotePath = _remotePaths[value];
        SetProperty(ref _selectedRemoteIndex, value);
        OnPropertyChanged(nameof (IsOkEnabled));
        // The returned task is not awaited, so the setter returns before the rows for the new
        // remote are loaded.
        RefreshBranches();
      }
    }

    public string RemotePath
    {
      get => _remotePath;
      set => SetProperty(ref _remotePath, value);
    }

    public bool RemotePathEditable
    {
      get => _remotePathEditable;
      set => SetProperty(ref _remotePathEditable, value);
    }

    public ObservableCollection<PushBranchEntry> Branches
    {
      get => _branches;
      set => SetProperty(ref _branches, value);
    }

    public bool? SelectAll
    {
      get => _selectAll;
      set
      {
        SetProperty(ref _selectAll, value);
        // A null (mixed) value is only displayed and never written into the rows. True or false
        // ticks or unticks every row.
        if (!_suppressSyncSelectAll && _selectAll.HasValue)
        {
          // Each row's Push change raises BranchEntryOnPropertyChanged; the flag stops those calls
          // from running SyncSelectAll in the middle of the loop.
          _suppressSyncSelectAll = true;
          foreach (PushBranchEntry branchEntry in Branches)
            branchEntry.Push = _selectAll.Value;
          _suppressSyncSelectAll = false;
        }
      }
    }

    /// <summary>
    /// Set only at the end of InitAsync. SelectedRemoteIndex raises a notification for it but does
    /// not recompute it.
    /// </summary>
    private bool _okEnabled = false;
    public bool IsOkEnabled
    {
      get => _okEnabled;
      private set => SetProperty(ref _okEnabled, value);
    }

    public bool IsBranchListEditable
    {
      get => _isBranchListEditable;
      set => SetProperty(ref _isBranchListEditable, value);
    }

    public bool ForcePush
    {
      get => _forcePush;
      set => SetProperty(ref _forcePush, value);
    }

    public ObservableCollection<string> RemoteBranches
    {
      get => _remoteBranches;
      set => SetProperty(ref _remoteBranches, value);
    }

    public ICommand ConfirmCommand
    {
      get
      {
        if (_confirmCommand == null)
          _confirmCommand = new RelayCommand(p => Confirm());
        return _confirmCommand;
      }
    }

    public ICommand CancelCommand
    {
      get
      {
        if (_cancelCommand == null)
          _cancelCommand = new RelayCommand(p => Cancel());
        return _cancelCommand;
      }
    }

    [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask")]
    public override async Task InitAsync()
    {
      // Listing the remotes runs on a thread-pool thread. Each returned pair is a remote name
      // (Key) and its path (Value).
      var remotes = await Task.Run(() => Repo.Handler.GetRemoteRepositories(path: Repo.Path));
      var svnInterop = Repo.Handler.HasSvnInterop(path: Repo.Path);
      var defaultRemote = svnInterop ? "Subversion" : "origin";

      _remotePaths.Clear();
      lock (_observableCollectionLock)
      {
        foreach (var remotePair in remotes)
        {
          RemoteNameList.Add(remotePair.Key);
          _remotePaths.Add(remotePair.Value);
        }
        if (svnInterop)
        {
          // With git-svn, a pseudo-remote named Subversion is added with an empty path, so both
          // lists keep the same length.
          RemoteNameList.Add("Subversion");
          _remotePaths.Add(string.Empty);
        }
      }


      //try to predict reasonable remote to show at the beginning
      string currentBranch = null;
      TrackingBranchInfo trackingInfo = default(TrackingBranchInfo);
      bool hasTrackingInfo = false;
      if (!svnInterop)
      {
        currentBranch = await Task.Run(() => Repo.Handler.CurrentBranch(path: Repo.Path));
        var trackingList = await Task.Run(() => Repo.Handler.GetTrackingBranchesForPull(path: Repo.Path));
        // Tracking info counts only when four things hold: there is a current branch, it has a
        // tracking entry, the entry names a remote, and that remote is listed. Example: on main
        // tracking upstream/main, with remotes origin and upstream, upstream becomes the
        // candidate.
        hasTrackingInfo = !string.IsNullOrWhiteSpace(currentBranch) && trackingList.TryGetValue(currentBranch, out trackingInfo)
             && !string.IsNullOrWhiteSpace(trackingInfo.Remote) && RemoteNameList.Contains(trackingInfo.Remote);
      }

      string remoteToSelect = _preselectRemote;
      if (string.IsNullOrWhiteSpace(remoteToSelect) && hasTrackingInfo)
      {
        remoteToSelect = trackingInfo.Remote;
      }
      if (string.IsNullOrWhiteSpace(remoteToSelect))
      {
        remoteToSelect = defaultRemote;
      }

      int defaultRemoteIndex = RemoteNameList.IndexOf(remoteToSelect);
      // If the chosen name is not listed (for example, there is no origin), the first remote is
      // used instead. With no remotes at all, the index stays -1.
      if (defaultRemoteIndex == -1 && RemoteNameList.Count > 0)
      {
        //select first
        defaultRemoteIndex = 0;
      }

      if (defaultRemoteIndex != -1)
      {
        RemotePath = _remotePaths[defaultRemoteIndex];
      }
      // The backing field is set directly to avoid the setter's unawaited RefreshBranches. The
      // explicit notifications update the view, and RefreshBranches is awaited below instead.
      _selectedRemoteIndex = defaultRemoteIndex;
      OnPropertyChanged(nameof (RemotePath));
      OnPropertyChanged(nameof (SelectedRemoteIndex));

      // The current branch is preselected, paired with its tracked remote branch, only when the
      // selected remote is its tracking remote.
      if (string.IsNullOrWhiteSpace(this._preselectLocalBranch) && hasTrackingInfo && string.Equals(remoteToSelect, trackingInfo.Remote, StringComparison.Ordinal))
      {
        this._preselectLocalBranch = currentBranch;
        this._preselectRemoteBranch = trackingInfo.Branch;
      }

      await RefreshBranches();
      // OK becomes available only when a remote was selected.
      IsOkEnabled = SelectedRemoteIndex != -1;
    }

    [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask")]
    private async Task RefreshBranches()
    {
      // Branches and RemoteBranches are bound to the view, so off the dispatcher thread the method
      // re-enters itself there and awaits that call.
      if (Thread.CurrentThread != SourceTreeDispatcher.Thread)
      {
        await SourceTreeDispatcher.Invoke(RefreshBranches);
        return;
      }

      if (SelectedRemoteIndex == -1)
      {
        ClearBranches();
        return;
      }

      var remote = RemoteNameList[SelectedRemoteIndex];
      var branchList = new List<PushBranchEntry>();
      var remoteBranchList = new List<string>();

      // The Subversion pseudo-remote gets one fixed row for the current branch, ticked for push
      // and tracking, and the row list cannot be edited.
      if (remote.Equals("Subversion"))
      {
        var branchEntry = new PushBranchEntry();
        branchEntry.LocalBranch = Labels.CurrentBranch;
        branchEntry.Push = true;
        branchEntry.RemoteBranch = "";
        branchEntry.Track = true;
        branchList.Add(branchEntry);
        
        IsBranchListEditable = false;
      }
      else
      {
        IsBranchListEditable = true;
        // The two queries run in parallel. Each task writes only to its own list, and neither list
        // is read until WhenAll has completed.
        var tasks = new[]
        {
          Task.Run(() =>
          {
            var pushBranches = Repo.Handler.GetBranchesForPush(path: Repo.Path, remote: remote);
            branchList.AddRange(pushBranches);
          }),
          Task.Run(() =>
          {
            // Keeps the remote branches that start with the remote name and strips that name plus
            // one separator character. Example: remote origin and branch origin/feature/x give
            // Remove(0, 7), which yields feature/x.
            var branches = from branch in Repo.Handler.GetRemoteBranches(path: Repo.Path)
              where branch.StartsWith(remote)
              select branch.Remove(0, remote.Length + 1);
            remoteBranchList.AddRange(branches);
            // The leading empty entry is the first choice offered; FinalizePush replaces an empty
            // remote branch with the local branch name.
            remoteBranchList.Insert(0, string.Empty);
          })
        };
        await Task.WhenAll(tasks);
      }

      // ClearBranches unhooks the old rows before the new ones are hooked, so discarded rows stop
      // driving SelectAll.
      ClearBranches();
      foreach (var entry in branchList)
      {
        entry.PropertyChanged += this.BranchEntryOnPropertyChanged;
        Branches.Add(entry);
      }
      RemoteBranches = new ObservableCollection<string>(remoteBranchList);
      if (_preselectLocalBranch != null)
      {
        SelectBranchToPush(_preselectLocalBranch, _preselectRemoteBranch);
        _preselectLocalBranch = null;
        _preselectRemoteBranch = null;
      }
      // Recomputes SelectAll from the freshly loaded rows and any preselection.
      SyncSelectAll();
    }

    private void ClearBranches()
    {
      if (Branches != null)
      {
        foreach (var branchEntry in Branches)
        {
          branchEntry.PropertyChanged -= this.BranchEntryOnPropertyChanged;
        }
      }
      Branches = new ObservableCollection<PushBranchEntry>();
    }

    private void BranchEntryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only Push changes matter, and changes made by SelectAll's own loop are ignored while the
      // flag is set.
      if (e.PropertyName.Equals(nameof(PushBranchEntry.Push)) && !_suppressSyncSelectAll)
        SyncSelectAll();
    }

    private void SyncSelectAll()
    {
      bool anyPush = false, anyNotPush = false;
      foreach (var b in Branches) { if (b.Push) anyPush = true; else anyNotPush = true; }
      // All rows ticked gives true; no row ticked, including an empty list, gives false; anything
      // else gives null. Example: rows [true, false] give null.
      var desired = anyPush && !anyNotPush ? (bool?)true
        : !anyPush ? (bool?)false
        : null;
      if (desired != SelectAll)
      {
        // Without the flag, a true or false value would be written back into every row.
        _suppressSyncSelectAll = true;
        SelectAll = desired;
        _suppressSyncSelectAll = false;
      }
    }

    /// <summary>
    /// Ticks the row whose local name equals branch, compared ordinally and case-sensitively, and
    /// unticks every other row.
    /// </summary>
    private void SelectBranchToPush(string branch, string remoteBranch)
    {
      foreach (var b in Branches)
      {
        if (b.LocalBranch.Equals(branch))
        {
          b.Push = true;
        }
        else
        {
          // Every other branch is unticked and its tracking choice cleared.
          b.Track = false;
          b.Push = false;
        }
      }
    }

    [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask")]
    private void FinalizePush()
    {
      // Off the dispatcher thread the method re-runs itself there; that Invoke is not awaited.
      if (Thread.CurrentThread != SourceTreeDispatcher.Thread)
      {
        SourceTreeDispatcher.Invoke(FinalizePush);
        return;
      }

      // Actually run the pushes
      var pushProcesses = new List<IRepoProcess>();

      // With no remote selected, nothing is pushed and the dialog stays open.
      if (SelectedRemoteIndex == -1)
        return;

      var remoteName = RemoteNameList[SelectedRemoteIndex];
      if (remoteName.Equals("Subversion"))
      {
        // Dcommit goes ahead only on Yes; the user can suppress this prompt through a stored
        // setting. Any other answer returns and leaves the dialog open.
        if (DialogHelper.MaybeShowSuppressedMessageBox(
            Messages.GitSvnPushConfirmTitle,
            Messages.GitSvnPushConfirmMsg,
            TaskDialogInterop.TaskDialogCommonButtons.YesNo,
            Settings.Default.SuppressWarningOnPushGitSvn,
            b => Settings.Default.SuppressWarningOnPushGitSvn = b) != TaskDialogInterop.TaskDialogSimpleResult.Yes)
        {
          return;
        }

        string branchName = null;
        // A branch is passed to dcommit only when there is exactly one row and it names a branch
        // other than the current-branch label; otherwise null is passed.
        if (Branches.Count == 1)
        {
          var branch = Branches[0];
          if (!branch.LocalBranch.Equals(Labels.CurrentBranch))
            branchName = branch.LocalBranch;
        }
        pushProcesses.AddRange(Repo.Handler.GetSvnDCommitProcesses(path: Repo.Path, dcommitbranch: branchName));
      }
      else
      {
        // A force push asks for confirmation only when at least one row is ticked; declining
        // returns without closing the dialog.
        if (ForcePush && Branches.Any(p => p.Push) && !NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ForcePush, Messages.WarnMultipleForcePush))
        {
          return;
        }

        // The rows are copied, so the bound entries stay unchanged. All rows are passed, each with
        // its own Push flag, and a blank remote branch defaults to the local name. Example: local
        // feature with an empty remote branch pushes to feature.
        var branchEntries = Branches.Select(branch => new PushBranchEntry
          {
            LocalBranch = branch.LocalBranch,
            RemoteBranch = string.IsNullOrEmpty(branch.RemoteBranch) ? branch.LocalBranch : branch.RemoteBranch,
            Push = branch.Push,
            Track = branch.Track
          })
          .ToList();

        pushProcesses.AddRange(Repo.Handler.GetPushProcesses(path: Repo.Path, remote: remoteName,
          branches: branchEntries, force: ForcePush));
      }

      // If no processes were produced, no process dialog is shown and this dialog stays open.
      if (pushProcesses.Count > 0)
      {
        // Repository updates are held back while the processes run and are re-enabled in
        // PushProcessCompleted.
        Repo.SuppressUpdates = true;
        var processDialogVM = ProcessDialogViewManager.GenerateViewModel(Repo, PushProcessCompleted);
        DialogContainer.PushDialog(processDialogVM);
        processDialogVM.BeginProcess(pushProcesses, "Pushing");
      }
    }

    private void PushProcessCompleted(AbstractDialogViewModel repoDlg, int returnCode)
    {
      // Whatever the return code, update suppression is lifted and the process dialog is popped.
      // The push dialog finishes only on success; otherwise it stays open for another attempt.
      Repo.SuppressUpdates = false;
      DialogContainer.PopDialog();

      if (returnCode == ReturnCodeOk)
      {
        RepositoryManager.CheckRemoteForUpdates(Repo, true, false);
        Finish(returnCode);
      }
    }

    private void Confirm()
    {
      // When the GitCheckSubmodulesOnCommit setting (default false) is on and the repository has
      // submodules, a submodule check dialog is stacked first. FinalizePush then runs from its
      // completion callback.
      if (ConfigurationManager.GetSettingValue("GitCheckSubmodulesOnCommit", false) &&
          Repo.Handler.HasSubmodules(path: Repo.Path))
      {
        var submoduleCheckDlg = new SubmoduleCheckDialogViewModel(Repo, SubmoduleCheckDialogViewModel.Mode.Push, null,
          SubmoduleDialogCompleted, RepositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, SourceTreeDispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, FileListContainerViewManager, DiffViewManager, ChangeSetViewManager, ConfigurationManager, ProcessDialogViewManager, NotificationsManager);
        DialogContainer.PushDialog(submoduleCheckDlg);
      }
      else
      {
        FinalizePush();
      }
    }

    private void SubmoduleDialogCompleted(AbstractDialogViewModel repoDlg, int returnCode)
    {
      // The check dialog is popped first, so that the process dialog FinalizePush may stack sits
      // directly above this dialog.
      DialogContainer.PopDialog();

      if (returnCode == ReturnCodeOk)
      {
        FinalizePush();
      }
    }

    private void Cancel()
    {
      // Closes the dialog without pushing.
      Finish(ReturnCodeCancel);
    }
  }
}
