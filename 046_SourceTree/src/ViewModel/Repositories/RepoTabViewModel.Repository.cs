using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Properties;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Utils;
using SourceTree.View.Dialogs;
using SourceTree.ViewModel.Dialogs;
using SourceTree.ViewModel.Flow;
using SourceTree.ViewModel.Git;
using SourceTree.ViewModel.Hg;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The repository operations of a tab: each opens its dialog on the tab's dialog stack, and the
    /// processes it returns run through the tab's process dialog.
    /// </summary>
    public partial class RepoTabViewModel
    {
        /// <summary>
        /// Return code meaning the dialog was confirmed; any other code, cancel included, skips the
        /// follow-up work in RunOnOk and the other callbacks.
        /// </summary>
        private const int Ok = AbstractDialogViewModel.ReturnCodeOk;
        /// <summary>
        /// Shared by all tabs: maps each running rebase's guid to its tab, and each entry is
        /// removed when that rebase process finishes.
        /// </summary>
        private static readonly ConcurrentDictionary<string, RepoTabViewModel> RebasingTabs = new ConcurrentDictionary<string, RepoTabViewModel>();

        /// <summary>
        /// Services for the dialogs are taken from the application root, not from this tab.
        /// </summary>
        private static AppRoot App => AppRoot.Current;

        private IRepoHandler Handler => Repo.Handler;

        /// <summary>
        /// Null unless exactly one log row is selected, so the single-commit actions are disabled
        /// when none or several rows are selected.
        /// </summary>
        private LogRow SelectedRow => LogVM?.SelectedLogRows?.Count() == 1 ? LogVM.SelectedLogRows.First() : null;

        private bool IsGit => Repo.RepoType == RepoType.Git;

        #region Dialog plumbing

        // Closes a dialog that ran its own processes; anything but a cancel changed the repository.
        private void DialogClosed(AbstractDialogViewModel dlg, int returnCode)
        {
            // The return code is only compared with cancel, so OK and any other non-cancel code
            // both lead to a refresh.
            DialogContainer.PopDialog();
            if (returnCode != AbstractDialogViewModel.ReturnCodeCancel)
                Refresh(false);
        }

        // Closes a dialog and, on OK, runs the processes it returns.
        private Action<AbstractDialogViewModel, int> RunOnOk<T>(Func<T, IEnumerable<IRepoProcess>> processes, string summaryText, bool refreshRemotes = false)
            where T : AbstractDialogViewModel
        {
            // The dialog is cast to T, so T must match the dialog this callback is given to; the
            // process list is built right after the pop, from the dialog's state.
            return (dlg, returnCode) =>
            {
                DialogContainer.PopDialog();
                if (returnCode == Ok)
                    BeginNewProcessDialog(processes((T)dlg).ToList(), summaryText, true, true, refreshRemotes, null);
            };
        }

        private void AskForName(string title, string text, object data, Action<string, object> confirmed)
        {
            DialogContainer.PushDialog(new InputDialogViewModel(Repo, (dlg, returnCode) =>
                {
                    DialogContainer.PopDialog();
                    var input = (InputDialogViewModel)dlg;
                    // Empty or whitespace-only input counts as a cancel; the caller gets the
                    // trimmed text and its own data object back.
                    if (returnCode == Ok && !string.IsNullOrWhiteSpace(input.TextValue))
                        confirmed(input.TextValue.Trim(), input.Data);
                }, title, text, data, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager, App.Dispatcher,
                App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager,
                App.FileListContainerViewManager, App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager,
                App.ChangeSetViewManager, App.NotificationsManager));
        }

        private bool Confirm(string title, string message) => App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(title, message);

        /// <summary>
        /// Shows the no-remotes notice as a side effect, so callers can simply return on false.
        /// </summary>
        private bool HasRemotes()
        {
            if (Handler.GetRemoteRepositories(Repo.Path).Count > 0)
                return true;
            NotifyNoRemotes();
            return false;
        }

        /// <summary>
        /// Null entries are dropped, so an input that yields no process adds nothing to the process
        /// dialog.
        /// </summary>
        private void Run(IEnumerable<IRepoProcess> processes, string summaryText, bool refreshRemotes = false) =>
            BeginNewProcessDialog(processes.Where(p => p != null).ToList(), summaryText, true, true, refreshRemotes, null);

        #endregion

        #region Remotes and pull requests

        public bool CanExecuteFetch() => Handler != null;

        public void Fetch()
        {
            if (!HasRemotes())
                return;
            // Prune and tag handling come from the saved settings, and remotes are refreshed after
            // the run.
            var settings = Settings.Default;
            BeginNewProcessDialog(Handler.GetFetchProcesses(Repo.Path, null, null, settings.GitFetchPrune, settings.GitFetchAllTags, settings.GitOverwriteLocalTags).ToList(),
                "Fetching", false, true, true, null);
        }

        public void Pull()
        {
            // The rebase check comes first, so a rebase in progress is reported before remotes are
            // looked at.
            if (!CheckRebaseBeforeAction() || !HasRemotes())
                return;
            // Git and Mercurial use different pull dialogs; both run their own processes and close
            // through DialogClosed.
            DialogContainer.PushDialog(IsGit
                ? (AbstractDialogViewModel)new GitPullDialogViewModel(Repo, null, null, DialogClosed, App.CustomActionsManager, App.SchedulerManager,
                    App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                    App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                    App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager)
                : new HgPullDialogViewModel(Repo, DialogClosed, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager,
                    App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager,
                    App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager, App.ConfigurationManager,
                    App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        public void Push()
        {
            if (!CheckRebaseBeforeAction() || !HasRemotes())
                return;
            DialogContainer.PushDialog(IsGit
                ? (AbstractDialogViewModel)new GitPushDialogViewModel(Repo, DialogClosed, Container, App.CustomActionsManager, App.SchedulerManager,
                    App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                    App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                    App.ChangeSetViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager)
                : new HgPushDialogViewModel(Repo, DialogClosed, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager,
                    App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager,
                    App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager, App.ConfigurationManager,
                    App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        // The current branch's pull request goes to its tracked remote branch; unpushed commits are offered a push first.
        public void CreatePullRequest()
        {
            var branch = Repo.CurrentBranch;
            // Tracking info is keyed by branch name; a null current branch looks up the empty
            // string.
            Handler.GetTrackingBranchesForPull(Repo.Path).TryGetValue(branch ?? string.Empty, out var tracking);
            // Without tracking info, the remote falls back to "origin" for Git or "default" for
            // Mercurial, and the remote branch falls back to the local branch name.
            var remote = tracking.Remote ?? (IsGit ? "origin" : "default");
            // With tracking info, the remote name and its slash are cut off, e.g.
            // "origin/feature/x" with remote "origin" gives "feature/x".
            var remoteBranch = tracking.Remote == null ? branch : tracking.RemoteBranchForPull.Substring(tracking.Remote.Length + 1);
            // Answering yes opens Push and stops there; the pull request has to be started again
            // afterwards.
            if (tracking.Ahead > 0 && Confirm("Create Pull Request", $"'{branch}' has {tracking.Ahead} commit(s) not pushed to {remote}. Push them first?"))
            {
                Push();
                return;
            }
            CreatePullRequestNoPrompt(remote, remoteBranch);
        }

        public void CreatePullRequestNoPrompt(string pushRemote, string s)
        {
            // An empty or null URL is taken to mean no hosted repository could be found for the
            // remote.
            var url = Repo.CreatePullRequest(pushRemote, s);
            if (string.IsNullOrEmpty(url))
                App.NotificationsManager.ShowNotificationDialog("Create Pull Request",
                    $"No hosted repository is linked to remote '{pushRemote}'. Link it in the repository settings or add its account.");
            else
                GeneralHelper.OpenWebBrowser(url);
        }

        #endregion

        #region Branches, tags, checkout, merge and rebase

        public bool CanExecuteBranchSelected() => SelectedRow != null;

        public void Branch() => NewBranch(null);

        public void BranchSelected() => NewBranch(SelectedRow?.CommitSHA);

        // A new Git branch is checked out once made; a Mercurial branch is made on the working copy.
        private void NewBranch(string commit)
        {
            AskForName(Labels.NewBranchMenu.TrimEnd('.'), string.Empty, commit, (name, data) =>
            {
                // Sanitised after AskForName's trim, so the summary text shows the name the
                // handler actually receives.
                name = Handler.SanitiseBranchTagName(name);
                // data is the selected commit's SHA when called from BranchSelected, or null when
                // called from Branch.
                var processes = Handler.GetBranchProcesses(Repo.Path, name, (string)data).ToList();
                // Appended after the branch processes, so they run once the branch exists, in the
                // same process dialog.
                if (IsGit)
                    processes.AddRange(Handler.GetUpdateProcesses(Repo.Path, name, false));
                Run(processes, $"Creating branch {name}");
            });
        }

        public bool CanExecuteCheckoutSelected() => SelectedRow != null;

        public void Checkout()
        {
            // The prompt is prefilled with the selected commit's SHA, or left empty; whatever text
            // is entered is passed to the update processes as the target.
            AskForName(Labels.Checkout, SelectedRow?.CommitSHA ?? string.Empty, null,
                (target, data) => Run(Handler.GetUpdateProcesses(Repo.Path, target, false), $"Checking out {target}"));
        }

        // A commit with a local branch checks that branch out; otherwise Git asks before leaving HEAD detached.
        public void CheckoutSelected()
        {
            var row = SelectedRow;
            if (row == null || !CheckRebaseBeforeAction())
                return;
            // When a commit carries several labels, the first branch or bookmark label wins;
            // remote branch labels are not used here.
            var branch = row.Labels.FirstOrDefault(l => l.Type == LabelType.Branch || l.Type == LabelType.Bookmark)?.Label;
            if (branch == null && IsGit && !Confirm(Labels.Checkout,
                    $"Check out commit {row.CommitSHAShort}? The working copy will not be on any branch (detached HEAD)."))
                return;
            // Mercurial checks out a bare SHA without asking; the summary shows the branch or the
            // short SHA.
            Run(Handler.GetUpdateProcesses(Repo.Path, branch ?? row.CommitSHA, false), $"Checking out {branch ?? row.CommitSHAShort}");
        }

        public bool CanExecuteMergeSelected() => SelectedRow != null;

        public void Merge() => OpenMerge(null);

        public void MergeSelected()
        {
            var row = SelectedRow;
            // Prefers a local or remote branch label over the SHA, so the merge dialog receives a
            // branch name where there is one.
            if (row != null)
                OpenMerge(row.Labels.FirstOrDefault(l => l.Type == LabelType.Branch || l.Type == LabelType.RemoteBranch)?.Label ?? row.CommitSHA);
        }

        private void OpenMerge(string source)
        {
            if (CheckRebaseBeforeAction())
                DialogContainer.PushDialog(new MergeDialogViewModel(Repo, source, RunOnOk<MergeDialogViewModel>(d => d.GetMergeProcesses(), "Merging")));
        }

        /// <summary>
        /// Also disabled during a rebase, in addition to the check RebaseSelected makes when it
        /// runs.
        /// </summary>
        public bool CanExecuteRebaseSelected() => SelectedRow != null && !Repo.IsRebaseInProgress;

        public void RebaseSelected()
        {
            var row = SelectedRow;
            if (row == null || !CheckRebaseBeforeAction())
                return;
            // As with merge, the target is the first branch or remote branch label, or else the
            // SHA.
            var dest = row.Labels.FirstOrDefault(l => l.Type == LabelType.Branch || l.Type == LabelType.RemoteBranch)?.Label ?? row.CommitSHA;
            if (Confirm("Rebase", $"Rebase the current changes onto {dest}?"))
                Run(new[] { Handler.GetRebaseProcess(Repo.Path, dest) }, $"Rebasing onto {dest}");
        }

        public bool CanExecuteContinueAbortRebase() => Repo.IsRebaseInProgress;

        public void ContinueRebase()
        {
            // Registered before the process starts, so editor requests raised while continuing
            // reach this tab; the completion callback removes the entry.
            var guid = RegisterRebase();
            BeginNewProcessDialog(Handler.GetContinueRebaseProcess(Repo.Path, guid), "Continuing rebase", true, true, false, r => RebasingTabs.TryRemove(guid, out _));
        }

        public void AbortRebase()
        {
            if (Confirm("Abort Rebase", "Abort the rebase in progress? Changes it has made so far are undone."))
                Run(new[] { Handler.GetRebaseAbortProcess(Repo.Path) }, "Aborting rebase");
        }

        public bool CanExecuteTagSelected() => SelectedRow != null;

        public void Tag() => OpenTag(null);

        public void TagSelected() => OpenTag(SelectedRow?.CommitSHA);

        private void OpenTag(string commit) =>
            DialogContainer.PushDialog(new TagDialogViewModel(Repo, commit, RunOnOk<TagDialogViewModel>(d => new[] { d.GetTagProcess() }, "Adding tag")));

        /// <summary>
        /// Reset is offered for Git only.
        /// </summary>
        public bool CanExecuteResetToCommit() => IsGit && SelectedRow != null;

        public void ResetToCommit()
        {
            var row = SelectedRow;
            if (row == null)
                return;
            // The dialog's label joins the short SHA and the first message line, e.g. "1a2b3c4:
            // Fix build".
            DialogContainer.PushDialog(new GitResetBranchDialogViewModel(Repo, DialogClosed, row.CommitSHA, $"{row.CommitSHAShort}: {row.MessageFirstLine}",
                App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager,
                App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager,
                App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        public bool CanExecuteContinueAbortGraft() => Repo.IsGraftInProgress;

        public void ContinueGraft() => Run(new[] { Handler.GetGraftContinueProcess(Repo.Path) }, "Continuing graft");

        /// <summary>
        /// Abort may produce several processes, while continue produces exactly one.
        /// </summary>
        public void AbortGraft() => Run(Handler.GetGraftAbortProcesses(Repo.Path), "Aborting graft");

        /// <summary>
        /// Unlike the single-row actions, this accepts any number of selected rows.
        /// </summary>
        public bool CanExecuteReverseCommit() => LogVM?.SelectedLogRows?.Any() == true;

        // Newest first, as the log lists them, so each reversal applies on top of the later ones.
        public void ReverseCommit()
        {
            var rows = LogVM.SelectedLogRows.ToList();
            // Once confirmed, one process is built per row in the rows' order; Run drops any null
            // one.
            if (Confirm("Reverse Commits", $"Create commits reversing {string.Join(", ", rows.Select(r => r.CommitSHAShort))}?"))
                Run(rows.Select(r => Handler.GetReverseCommitProcess(Repo.Path, r.CommitSHA)), "Reversing commits");
        }

        public bool CanExecuteCherryPick() => SelectedRow != null;

        public void CherryPick()
        {
            var row = SelectedRow;
            if (row == null || !CheckRebaseBeforeAction())
                return;
            DialogContainer.PushDialog(new GitCherryPickDialogViewModel(row, Repo, DialogClosed, App.CustomActionsManager, App.SchedulerManager,
                App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        #endregion

        #region Interactive rebase

        public void InteractiveRebase() => StartInteractiveRebase(null);

        public void InteractiveRebaseFromCommit() => StartInteractiveRebase(SelectedRow?.CommitSHA);

        private void StartInteractiveRebase(string commit)
        {
            // Git only; on Mercurial tabs this does nothing.
            if (!IsGit || !CheckRebaseBeforeAction())
                return;
            // Same guid lifecycle as ContinueRebase; commit is null from the menu, or the selected
            // SHA from the log.
            var guid = RegisterRebase();
            BeginNewProcessDialog(Handler.GetInteractiveRebaseProcess(Repo.Path, commit, guid), "Interactive rebase", true, true, false,
                r => RebasingTabs.TryRemove(guid, out _));
        }

        // The rebase editor's requests for this tab are answered by editing the file on its dialog stack.
        private string RegisterRebase()
        {
            var guid = Guid.NewGuid().ToString();
            RebasingTabs[guid] = this;
            // The hook is static and is set to the same method on every registration; the guid
            // passed back is what tells the tabs apart.
            RepoHandlerGitOld.RebaseEditorRequest = EditRebaseFile;
            return guid;
        }

        // "start" hands over the todo list (pick/reword/edit/squash/drop lines), "continue" a commit message;
        // cancelling the dialog cancels the rebase step.
        private static bool EditRebaseFile(string guid, string command, string file)
        {
            // A guid not in the map, whether its process already ended or it was never registered,
            // gets true without any dialog.
            if (!RebasingTabs.TryGetValue(guid, out var tab))
                return true;
            // Filled in by the dialog's callback and read synchronously below.
            var answer = new TaskCompletionSource<bool>();
            // The dialog is built and pushed on the UI thread through the dispatcher, whatever
            // thread the editor request arrives on.
            App.Dispatcher.Invoke(() =>
            {
                var dialog = new GitRebaseMessageDialogViewModel(tab.Repo, (dlg, returnCode) =>
                    {
                        tab.DialogContainer.PopDialog();
                        // OK means accept the edited file, and any other code answers false;
                        // TrySetResult ignores a second close.
                        answer.TrySetResult(returnCode == Ok);
                    }, file, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager, App.Dispatcher,
                    App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager,
                    App.FileListContainerViewManager, App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager,
                    App.ChangeSetViewManager, App.NotificationsManager);
                dialog.DialogTitle = command == "start"
                    ? "Interactive rebase: reorder the lines, or change 'pick' to reword, edit, squash, fixup or drop"
                    : "Edit the commit message";
                tab.DialogContainer.PushDialog(dialog);
            });
            // Blocks the calling thread until the dialog closes and the answer is set.
            return answer.Task.Result;
        }

        #endregion

        #region Git-flow / Hg flow

        public bool CanExecuteFlowInitialise() => Handler != null;

        /// <summary>
        /// Start and finish use the cached flow flag, while FlowNextAction reads IsUsingFlow when
        /// clicked to choose between the chooser and initialisation.
        /// </summary>
        public bool CanExecuteFlowStartFinish() => Repo.CachedIsUsingFlow;

        public void FlowNextAction() => OpenFlow(Repo.IsUsingFlow ? FlowMode.Choose : FlowMode.Init);

        public void FlowInitialise() => OpenFlow(FlowMode.Init);

        public void FlowStartFeature() => OpenFlow(FlowMode.StartFeature);

        public void FlowFinishFeature() => OpenFlow(FlowMode.FinishFeature);

        public void FlowStartRelease() => OpenFlow(FlowMode.StartRelease);

        public void FlowFinishRelease() => OpenFlow(FlowMode.FinishRelease);

        public void FlowStartHotfix() => OpenFlow(FlowMode.StartHotfix);

        public void FlowFinishHotfix() => OpenFlow(FlowMode.FinishHotfix);

        private void OpenFlow(FlowMode mode)
        {
            DialogContainer.PushDialog(new FlowContainerDialogViewModel(Repo, mode, Container, DialogClosed, App.CustomActionsManager, App.SchedulerManager,
                App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        #endregion

        #region Git LFS

        /// <summary>
        /// For a Git tab, init and the other LFS operations switch on the cached large-files flag,
        /// so only one group is available at a time; neither is available for Mercurial.
        /// </summary>
        public bool CanExecuteGitLfsInit() => IsGit && !Repo.CachedIsUsingLargeFiles;

        public bool CanExecuteGitLfsOperation() => IsGit && Repo.CachedIsUsingLargeFiles;

        public bool CanExecuteTrackInGitLfs() => CanExecuteGitLfsOperation() && SelectedFiles(false)?.Any() == true;

        public void GitLfsInit()
        {
            DialogContainer.PushDialog(new GitLfsInitDialogViewModel(Repo, (dlg, returnCode) =>
            {
                DialogContainer.PopDialog();
                // Patterns are read before the return code is checked. Tracking runs only after a
                // successful init, because && short-circuits, and is skipped when the list is
                // empty.
                var patterns = ((GitLfsInitDialogViewModel)dlg).PatternList.ToList();
                if (returnCode == Ok)
                    RunLargeFilesJob(() => Handler.LargeFilesInit(Repo.Path) && (patterns.Count == 0 || Handler.LargeFilesTrack(Repo.Path, patterns)), "Git LFS initialisation failed.");
            }));
        }

        // Files without an extension are tracked by name, the others by their extension (e.g. *.psd).
        public void TrackInGitLfs() =>
            OpenLargeFilesTracking(SelectedFiles(false).Select(f => string.IsNullOrEmpty(Path.GetExtension(f)) ? Path.GetFileName(f) : "*" + Path.GetExtension(f)).Distinct());

        public void GitLfsEditTracking() => OpenLargeFilesTracking(null);

        /// <summary>
        /// patternsToAdd is null from the menu. From TrackInGitLfs it holds derived patterns with
        /// repeats collapsed by Distinct, e.g. a/x.psd, b/y.psd and Makefile give *.psd and
        /// Makefile.
        /// </summary>
        private void OpenLargeFilesTracking(IEnumerable<string> patternsToAdd)
        {
            DialogContainer.PushDialog(new GitLfsTrackDialogViewModel(Repo, (dlg, returnCode) =>
            {
                DialogContainer.PopDialog();
                var track = (GitLfsTrackDialogViewModel)dlg;
                var added = track.Added.ToList();
                var removed = track.Removed.ToList();
                // Nothing runs if the dialog was cancelled or made no changes; untracking is
                // skipped if tracking failed.
                if (returnCode == Ok && added.Count + removed.Count > 0)
                    RunLargeFilesJob(() => (added.Count == 0 || Handler.LargeFilesTrack(Repo.Path, added)) && (removed.Count == 0 || Handler.LargeFilesUnTrack(Repo.Path, removed)),
                        "Git LFS tracking could not be changed.");
            }, patternsToAdd));
        }

        /// <summary>
        /// The job runs on the thread pool. The failure notice, the summary-flag recheck (run even
        /// after a failure) and the refresh then follow in that order.
        /// </summary>
        private async void RunLargeFilesJob(Func<bool> job, string failedMessage)
        {
            if (!await Task.Run(job))
                App.NotificationsManager.ShowNotificationDialog("Git LFS", failedMessage);
            await Task.Run(() => Repo.ForceCheckSummaryFlags());
            Refresh(false);
        }

        public void GitLfsFetch() => OpenLargeFilesRemote("Git LFS: fetch from remote", remote => Handler.LargeFilesFetchProcesses(Repo.Path, remote), "Fetching Git LFS content");

        public void GitLfsPull() => OpenLargeFilesRemote("Git LFS: pull from remote", remote => Handler.LargeFilesPullProcesses(Repo.Path, remote), "Pulling Git LFS content");

        private void OpenLargeFilesRemote(string title, Func<string, IEnumerable<IRepoProcess>> processes, string summaryText)
        {
            // The chosen remote is read from the dialog on OK, and remotes are refreshed after the
            // run.
            DialogContainer.PushDialog(new GitLfsRemoteDialogViewModel(Repo, title,
                RunOnOk<GitLfsRemoteDialogViewModel>(d => processes(d.SelectedRemote), summaryText, true)));
        }

        public void GitLfsCheckout() => Run(Handler.LargeFilesCheckoutProcesses(Repo.Path), "Checking out Git LFS content");

        public void GitLfsPrune()
        {
            if (Confirm("Git LFS", "Delete local copies of Git LFS files that are old and already on the remote?"))
                Run(Handler.LargeFilesPruneProcesses(Repo.Path, true), "Pruning Git LFS content");
        }

        #endregion

        #region Submodules, subtrees, settings and details

        /// <summary>
        /// On OK, runs the processes the dialog returns, like merge and tag.
        /// </summary>
        public void AddSubmodule() =>
            DialogContainer.PushDialog(new AddSubmoduleDialogViewModel(Repo, RunOnOk<AddSubmoduleDialogViewModel>(d => d.GetAddSubmoduleProcesses(), "Adding submodule")));

        public void AddLinkSubtree()
        {
            DialogContainer.PushDialog(new GitAddEditSubtreeDialogViewModel(Repo, DialogClosed, App.CustomActionsManager, App.SchedulerManager,
                App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        public void RepoSettings()
        {
            DialogContainer.PushDialog(new RepoSettingsDialogViewModel(Repo, DialogClosed, App.CustomActionsManager, App.SchedulerManager,
                App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        /// <summary>
        /// A modal window owned by the main window rather than a dialog on the tab's stack, so it
        /// blocks until closed and needs no callback.
        /// </summary>
        public void RepoDetails() =>
            new RepoDetailsWindow { DataContext = new RepositoryDetailsViewModel(Repo), Owner = Application.Current?.MainWindow }.ShowDialog();

        public void BenchmarkRepo()
        {
            // The benchmark finishes on its own thread and changes nothing: close it on the UI thread, without a refresh.
            DialogContainer.PushDialog(new GitBenchmarkViewModel(Repo, (dlg, returnCode) => App.Dispatcher.Invoke(() => DialogContainer.PopDialog()), App.CustomActionsManager, App.SchedulerManager,
                App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager,
                App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
        }

        #endregion
    }
}
