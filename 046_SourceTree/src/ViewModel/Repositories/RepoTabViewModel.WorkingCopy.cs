/*
 * Finds what the user has selected on this tab and turns it into repository actions: staging,
 * removing, committing, discarding, stashing, conflict resolution, ignores, patches, archives and
 * external tools. Files are looked for first in the dialog on top of the tab, then in the view
 * shown: file status, log or stash. Most actions build processes from Repo.Handler and pass them
 * to BeginNewProcessDialog, which refreshes the views named by its flags when the process dialog
 * closes. Dialog-driven actions push a dialog whose close callback pops it and, only on OK, either
 * refreshes the tab or runs the processes it describes. Merge-resolution and ignore actions call
 * the handler directly and then call Refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.ViewModel.ChangeSets;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The tab's working-copy and selection actions: the files selected in the dialog on top of the
    /// tab (commit, discard) or in its current view (file status, a commit in the log, a stash).
    /// </summary>
    public partial class RepoTabViewModel
    {
        /// <summary>
        /// Read again on every use, so each action uses whatever AppRoot.Current holds at the time
        /// it runs.
        /// </summary>
        private static AppRoot Services => AppRoot.Current;

        #region Selection

        /// <summary>
        /// Filled by CommitView's ??=; if ChangeSetViewManager is null it stays null, and the next
        /// access tries again.
        /// </summary>
        private CommitChangeSetViewModel _commitView;

        /// <summary>
        /// The changed files of the commits selected in the log; the log panel shows it.
        /// </summary>
        public CommitChangeSetViewModel CommitView => _commitView ??= Services.ChangeSetViewManager?.GenerateViewModel<CommitChangeSetViewModel>(Repo, Container, true);

        /// <summary>
        /// Null when no dialog is pushed or DialogContainer is null; a non-null dialog takes
        /// precedence over the shown view in every selection helper below.
        /// </summary>
        private AbstractDialogViewModel TopDialog => DialogContainer?.CurrentVM;

        /// <summary>
        /// False while any dialog covers the tab, even if the log is the view underneath.
        /// </summary>
        private bool InLog => TopDialog == null && CurrentRepoView == RepoViewMode.Log;

        /// <summary>
        /// The working-copy files the selection comes from: the open commit or discard dialog's, else
        /// the file status view's when it is shown; null elsewhere.
        /// </summary>
        private WorkingCopyChangeSetViewModel WorkingCopyView
        {
            get
            {
                // Any other dialog type gives null here, so SelectedRecords falls back to that
                // dialog's own SelectedFileRecords.
                switch (TopDialog)
                {
                    case CommitDialogViewModel commit: return commit.FileStatusVM;
                    case CommitDialog2ViewModel commit2: return commit2.ChangeSetViewModel;
                    case DiscardDialogViewModel discard: return discard.FileStatusVM;
                    // With no dialog open, file status counts only while it is the shown view.
                    case null: return CurrentRepoView == RepoViewMode.FileStatus ? FileStatusVM : null;
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Like InLog, a dialog on top hides the stash view from the selection.
        /// </summary>
        private bool InStash => TopDialog == null && CurrentRepoView == RepoViewMode.Stash;

        private List<FileStatusRecord> SelectedRecords(bool recursive)
        {
            // Sources are tried in order: working-copy files, then the log's changed files, then
            // the stash, then the top dialog's own list. A working-copy view that answers null
            // also falls through to the later sources. For example, with the log shown and no
            // dialog, the records come from CommitView.
            var records = WorkingCopyView?.SelectedFileRecords(recursive)
                          ?? (InLog ? CommitView?.SelectedFileRecords(recursive) : InStash ? StashVM?.SelectedFileRecords(recursive) : TopDialog?.SelectedFileRecords(recursive));
            // Null records and records with no path are dropped, so callers can treat Count > 0 as
            // meaning something is selected. Duplicates are kept here.
            return (records ?? Enumerable.Empty<FileStatusRecord>()).Where(r => r != null && !string.IsNullOrEmpty(r.Filepath)).ToList();
        }

        /// <summary>
        /// Records that share a Filepath collapse into one path, so each file is handed to a
        /// process once.
        /// </summary>
        private List<string> SelectedPaths(bool recursive) => SelectedRecords(recursive).Select(r => r.Filepath).Distinct().ToList();

        /// <summary>
        /// Needs a working-copy source, so files picked in the log or in a stash never enable the
        /// staging, discard or ignore actions. Counts the non-recursive selection only.
        /// </summary>
        private bool AnyWorkingCopySelection => WorkingCopyView != null && SelectedRecords(false).Count > 0;

        /// <summary>
        /// An open dialog always answers for itself; the container's flag is read only when no
        /// dialog is open, and it counts as false if any link in that chain is null.
        /// </summary>
        private bool SelectionIsStagingArea => TopDialog?.SelectionIsStagingArea()
                                               ?? WorkingCopyView?.CurrentWorkingCopyFileListContainerViewModel?.SelectionIsStagingArea == true;

        /// <summary>
        /// A fresh list each time, and empty when there is no log view, so callers can index it
        /// without null checks.
        /// </summary>
        private List<LogRow> SelectedLogRows => LogVM?.SelectedLogRows?.ToList() ?? new List<LogRow>();

        /// <summary>
        /// The one commit selected in the shown log, else null.
        /// </summary>
        private string SelectedCommit => InLog && SelectedLogRows.Count == 1 ? SelectedLogRows[0].CommitSHA : null;

        /// <summary>
        /// A record counts as staged if its own flag says so or if the working copy's staged list
        /// holds it. A record that is not a FileStatusRecord is never staged.
        /// </summary>
        private bool IsStaged(IFileStatusRecord record)
        {
            return record is FileStatusRecord r && (r.IsStaged || WorkingCopyView?.CurrentWorkingCopyFileListContainerViewModel?.StagedFiles?.Contains(r) == true);
        }

        /// <summary>
        /// Takes the selected log rows even when the log is not the shown view, in the order LogVM
        /// gives them. The argument is not consulted.
        /// </summary>
        public IEnumerable<string> SelectedCommits(bool b) => SelectedLogRows.Select(r => r.CommitSHA).ToList();

        /// <summary>
        /// The argument is the recursive flag of SelectedPaths.
        /// </summary>
        public IEnumerable<string> SelectedFiles(bool b) => SelectedPaths(b);

        /// <summary>
        /// Reading FileStatusVM here builds the file status view, and starts its status refresh, if
        /// it does not exist yet.
        /// </summary>
        public bool IsStagingViewEnabled() => TopDialog?.IsStagingViewEnabled() ?? FileStatusVM?.StagingViewEnabled == true;

        #endregion

        #region Dialogs

        /// <summary>
        /// Closes a dialog that ran its own processes; the tab shows what they changed.
        /// </summary>
        private void PopDialogAndRefresh(AbstractDialogViewModel dialog, int returnCode)
        {
            // Pops whatever dialog is on top. Only an OK return code refreshes the tab;
            // Refresh(false) reloads the views without clearing them.
            DialogContainer.PopDialog();
            if (returnCode == AbstractDialogViewModel.ReturnCodeOk)
                Refresh(false);
        }

        /// <summary>
        /// Closes a dialog and, when it was confirmed, runs the processes it asks for.
        /// </summary>
        private Action<AbstractDialogViewModel, int> PopDialogAndRun<T>(Func<T, IEnumerable<IRepoProcess>> processes, string summary, bool wcWillUpdate, bool logWillUpdate)
            where T : AbstractDialogViewModel
        {
            // The closure casts the closing dialog to T, so it may only be given to dialogs of
            // type T. The processes are built after the dialog closes, so they read the dialog's
            // final values, such as the text typed. Null processes are filtered out before the
            // process dialog starts.
            return (dialog, returnCode) =>
            {
                DialogContainer.PopDialog();
                if (returnCode == AbstractDialogViewModel.ReturnCodeOk)
                    BeginNewProcessDialog(processes((T)dialog).Where(p => p != null).ToList(), summary, wcWillUpdate, logWillUpdate);
            };
        }

        /// <summary>
        /// True only when the user confirms.
        /// </summary>
        private bool ConfirmAction(string title, string message) => Services.NotificationsManager.ShowNotificationDialogWithOKConfirmation(title, message);

        private void ShowCommitDialog(CommitMode mode, IEnumerable<string> preCheckFiles)
        {
            // The commit dialog runs its own commit processes; closing it through
            // PopDialogAndRefresh refreshes the tab only on OK. preCheckFiles is null for Commit,
            // a handler file list for CommitAll, and the selection for CommitSelected.
            DialogContainer.PushDialog(new CommitDialogViewModel(Repo, PopDialogAndRefresh, Services.CustomActionsManager, Services.SchedulerManager, Services.RepositoryManager,
                Services.AnalyticsDataManager, Services.TraceManager, Services.Dispatcher, Services.AccountManager, Services.FailureHandler, Services.DvcsManager,
                Services.RepositoryMonitorManager, Services.FileListViewManager, Services.FileListContainerViewManager, Services.DiffViewManager, Services.ChangeSetViewManager,
                Services.ConfigurationManager, Services.ProcessDialogViewManager, Services.ChangeSetViewManager, Services.NotificationsManager, mode, preCheckFiles, Container));
        }

        private void ShowDiscardDialog(IEnumerable<string> checkedFiles)
        {
            // checkedFiles is null for Discard and the recursive selection for DiscardSelected.
            DialogContainer.PushDialog(new DiscardDialogViewModel(Repo, checkedFiles, PopDialogAndRefresh, Container, Services.CustomActionsManager, Services.SchedulerManager,
                Services.RepositoryManager, Services.TraceManager, Services.Dispatcher, Services.AccountManager, Services.FailureHandler, Services.DvcsManager,
                Services.RepositoryMonitorManager, Services.FileListViewManager, Services.FileListContainerViewManager, Services.DiffViewManager, Services.ConfigurationManager,
                Services.ProcessDialogViewManager, Services.ChangeSetViewManager, Services.NotificationsManager));
        }

        #endregion

        #region Log

        /// <summary>
        /// Shows the log with the commit selected; b asks for the full log (every branch).
        /// </summary>
        public void ShowCommitInLog(string theCommit, bool b, bool b1)
        {
            // Navigation selects the commit in the log as it currently stands.
            NavigateToView(RepoViewMode.Log, theCommit);
            // When the full log is asked for and the log is filtered to a branch, the filter is
            // cleared. The commit is then selected again once the unfiltered log has reloaded. The
            // continuation runs on the UI synchronization context and runs even if the refresh
            // fails.
            if (b && LogVM is LogViewModel log && log.Branch != null)
            {
                log.Branch = null;
                log.Refresh().ContinueWith(t => log.SelectCommit(theCommit), TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        public void ShowCommitInLog(string theCommit, bool b) => ShowCommitInLog(theCommit, b, false);

        /// <summary>
        /// Shows the log with the tip of the local branch selected.
        /// </summary>
        public void SelectBranch(string localBranch)
        {
            // The handler maps revisions to their labels. The first revision carrying a branch
            // label named localBranch is chosen, and then the label with that name in that
            // revision is taken. A null handler or no match leaves tip null, and nothing happens.
            var tip = Repo.Handler?.GetLabelsByRevision(Repo.Path, false, false)
                .FirstOrDefault(l => l.Value.Any(label => label.Type == LabelType.Branch && label.Label == localBranch)).Value?
                .FirstOrDefault(label => label.Label == localBranch);
            if (tip != null)
                ShowCommitInLog(tip.CommitSHA ?? tip.Revision, false);
        }

        /// <summary>
        /// Enabled only for exactly one non-recursive record; with several, it is disabled.
        /// </summary>
        public bool CanExecuteLogSelected() => SelectedRecords(false).Count == 1;

        public void LogSelected()
        {
            // Takes the first distinct path of the non-recursive selection.
            var file = SelectedPaths(false).FirstOrDefault();
            if (file != null)
                LogFile(file);
        }

        /// <summary>
        /// Lists the commits that changed the file, following renames.
        /// </summary>
        public void LogFile(string filepath)
        {
            // A null result becomes an empty list, so the dialog reports "0 commit(s)" and shows
            // an empty body.
            var rows = Repo.Handler.LogRevisions(Repo.Path, filepath, true, null)?.ToList() ?? new List<LogRow>();
            Services.NotificationsManager.ShowNotificationDialog(filepath, string.Format("{0} commit(s)", rows.Count),
                string.Join(Environment.NewLine, rows.Select(r => $"{r.CommitSHAShort ?? r.CommitSHA}  {r.Date:g}  {r.Author}  {r.MessageFirstLine}")));
        }

        /// <summary>
        /// Same one-file rule as logging a file.
        /// </summary>
        public bool CanExecuteBlameSelected() => SelectedRecords(false).Count == 1;

        /// <summary>
        /// Shows who last changed each line of the file, as of the selected commit in the log.
        /// </summary>
        public void BlameSelected()
        {
            var file = SelectedPaths(false).FirstOrDefault();
            if (file == null)
                return;
            // SelectedCommit is null unless the log is shown with exactly one row selected; null
            // is then passed to Blame as the revision.
            var rows = Repo.Handler.Blame(Repo.Path, file, SelectedCommit)?.ToList() ?? new List<BlameRow>();
            // Without a selected commit, the subtitle names the current branch. Each line is the
            // line number right-aligned in 5 characters, then the commit id padded and cut to 8
            // characters: "ab12" becomes "ab12    ", and a 40-character SHA gives its first 8
            // characters.
            Services.NotificationsManager.ShowNotificationDialog(file, SelectedCommit ?? Repo.CurrentBranch,
                string.Join(Environment.NewLine, rows.Select(r => $"{r.Line,5} {(r.CommitSHA ?? r.Revision ?? string.Empty).PadRight(8).Substring(0, 8)} {r.Author}: {r.Content}")));
        }

        #endregion

        #region Staging

        /// <summary>
        /// Staging is offered only when the selection is not in the staged list; unstaging also
        /// needs the staging view to be enabled.
        /// </summary>
        public bool CanExecuteStage() => AnyWorkingCopySelection && !SelectionIsStagingArea;

        public bool CanExecuteUnstage() => AnyWorkingCopySelection && IsStagingViewEnabled() && SelectionIsStagingArea;

        public bool CanExecuteRemove() => AnyWorkingCopySelection;

        /// <summary>
        /// The records come from the caller, so only a working-copy source is needed.
        /// </summary>
        public bool CanExecuteToggleStaging() => WorkingCopyView != null;

        /// <summary>
        /// The menu actions use the recursive selection, while the CanExecute checks count the
        /// non-recursive one.
        /// </summary>
        public void Stage() => Stage(SelectedRecords(true));

        public void Unstage() => Unstage(SelectedRecords(true));

        public void Stage(IEnumerable<IFileStatusRecord> filesToStage)
        {
            // OfType drops records that are not FileStatusRecord. The flags refresh only the
            // working copy, since staging does not change the log.
            BeginNewProcessDialog(filesToStage.OfType<FileStatusRecord>().StageFilesProcesses(Repo), Labels.StagingFiles, true, false);
        }

        /// <summary>
        /// The task completes with the process dialog's return code once that dialog has closed.
        /// </summary>
        public Task<int> StageAsync(IEnumerable<IFileStatusRecord> files)
        {
            return BeginNewProcessDialogAsync(files.OfType<FileStatusRecord>().StageFilesProcesses(Repo), Labels.StagingFiles, true, false);
        }

        public void Unstage(IEnumerable<IFileStatusRecord> filesToUnstage)
        {
            BeginNewProcessDialog(filesToUnstage.OfType<FileStatusRecord>().UnstageFilesProcesses(Repo), Labels.UnstagingFiles, true, false);
        }

        public Task<int> UnstageAsync(IEnumerable<IFileStatusRecord> files)
        {
            return BeginNewProcessDialogAsync(files.OfType<FileStatusRecord>().UnstageFilesProcesses(Repo), Labels.UnstagingFiles, true, false);
        }

        public void ToggleStaging(IFileStatusRecord fileStatusRecord)
        {
            if (fileStatusRecord != null)
                ToggleStaging(new[] { fileStatusRecord });
        }

        /// <summary>
        /// Staged files are unstaged and the others staged.
        /// </summary>
        public void ToggleStaging(IEnumerable<IFileStatusRecord> fileStatusRecords)
        {
            // A null argument counts as empty, so nothing runs.
            var records = (fileStatusRecords ?? Enumerable.Empty<IFileStatusRecord>()).ToList();
            var staged = records.Where(IsStaged).OfType<FileStatusRecord>().ToList();
            // Except uses the records' default equality; whatever is not staged is staged, and
            // non-FileStatusRecord entries are dropped by OfType.
            var unstaged = records.Except(staged).OfType<FileStatusRecord>().ToList();
            // Staging and unstaging run in one dialog, with the staging processes first.
            var processes = unstaged.StageFilesProcesses(Repo).Concat(staged.UnstageFilesProcesses(Repo)).ToList();
            if (processes.Count > 0)
                BeginNewProcessDialog(processes, unstaged.Count > 0 ? Labels.StagingFiles : Labels.UnstagingFiles, true, false);
        }

        public void Remove()
        {
            var files = SelectedPaths(true);
            // Nothing runs on an empty selection or if the user cancels; the message shows the
            // distinct path count.
            if (files.Count > 0 && ConfirmAction(Messages.ConfirmRemove, string.Format(Messages.ConfirmRemoveFilesMsg, files.Count)))
                BeginNewProcessDialog(Repo.Handler.RemoveProcesses(Repo.Path, files), "Removing files", true, false);
        }

        /// <summary>
        /// Uses no selection; the handler works on the whole repository.
        /// </summary>
        public void AddRemove() => BeginNewProcessDialog(Repo.Handler.AddRemoveProcesses(Repo.Path), "Adding and removing files", true, false);

        /// <summary>
        /// Records with status Unknown are left out both here and in StopTracking, so a selection
        /// made only of them disables the action.
        /// </summary>
        public bool CanExecuteStopTracking() => AnyWorkingCopySelection && SelectedRecords(false).Any(r => r.Status != FileStatus.Unknown);

        public void StopTracking()
        {
            var files = SelectedRecords(true).Where(r => r.Status != FileStatus.Unknown).Select(r => r.Filepath).Distinct().ToList();
            if (files.Count > 0)
                BeginNewProcessDialog(Repo.Handler.StopTrackingProcesses(Repo.Path, files), "Stop tracking", true, false);
        }

        #endregion

        #region Commit, discard, stash

        public void Commit() => ShowCommitDialog(CommitMode.Auto, null);

        /// <summary>
        /// The files to pre-check come from the handler, not from the selection.
        /// </summary>
        public void CommitAll() => ShowCommitDialog(CommitMode.AllFiles, Repo.Handler.GetModifiedFilesUnCommitted(Repo.Path));

        public bool CanExecuteCommitSelected() => AnyWorkingCopySelection;

        public void CommitSelected() => ShowCommitDialog(CommitMode.SelectedFiles, SelectedPaths(true));

        /// <summary>
        /// Needs no selection, because the discard dialog is opened with no files checked.
        /// </summary>
        public bool CanExecuteDiscard() => Repo?.Handler != null;

        public void Discard() => ShowDiscardDialog(null);

        public bool CanExecuteDiscardSelected() => AnyWorkingCopySelection;

        public void DiscardSelected() => ShowDiscardDialog(SelectedPaths(true));

        /// <summary>
        /// Disabled when the repository reports no changes.
        /// </summary>
        public bool CanExecuteCreateStash() => Repo?.Handler != null && !Repo.IsClean;

        /// <summary>
        /// Asks for the stash's message and stashes the working copy's changes under it.
        /// </summary>
        public void CreateStash()
        {
            // The message is trimmed, and it stays null if the dialog's text is null. Stashing
            // refreshes both the working copy and the log.
            DialogContainer.PushDialog(new InputDialogViewModel(Repo, PopDialogAndRun<InputDialogViewModel>(d => new[] { Repo.Handler.GetCreateStashProcess(Repo.Path, null, d.TextValue?.Trim(), StashCreateOptions.None) }, "Stashing", true, true),
                "Stash changes", string.Empty, null, Services.CustomActionsManager, Services.SchedulerManager, Services.RepositoryManager, Services.TraceManager, Services.Dispatcher,
                Services.AccountManager, Services.FailureHandler, Services.DvcsManager, Services.RepositoryMonitorManager, Services.FileListViewManager, Services.FileListContainerViewManager,
                Services.DiffViewManager, Services.ConfigurationManager, Services.ProcessDialogViewManager, Services.ChangeSetViewManager, Services.NotificationsManager));
        }

        /// <summary>
        /// Needs exactly one commit selected in the shown log. In the log, the files come from
        /// CommitView.
        /// </summary>
        public bool CanExecuteResetFileToCommit() => SelectedCommit != null && SelectedRecords(false).Count > 0;

        /// <summary>
        /// Puts the selected files back as they were in the selected commit.
        /// </summary>
        public void ResetFileToCommit()
        {
            // SelectedCommit is read once, so the confirmation and the process use the same
            // commit.
            var commit = SelectedCommit;
            var files = SelectedPaths(true);
            if (commit != null && files.Count > 0 && ConfirmAction("Reset to commit", string.Format("Reset {0} file(s) to commit {1}?", files.Count, commit)))
                BeginNewProcessDialog(Repo.Handler.ResetFilesToCommitProcesses(Repo.Path, files, commit), "Resetting files", true, false);
        }

        #endregion

        #region Open, copy, external tools

        public bool CanExecuteOpenSelection() => SelectedRecords(false).Count > 0;

        public void OpenSelection(bool recursive = true, bool isDoubleClick = false)
        {
            // Relative paths are made absolute; paths that no longer exist as a file or folder,
            // such as deleted files, are skipped.
            foreach (var file in SelectedPaths(recursive).Select(Repo.GetAbsoluteFilename).Where(f => File.Exists(f) || Directory.Exists(f)))
                WindowsOSHelper.EditFile(file);
        }

        public bool CanExecuteOpenSelectionAtCommit() => SelectedCommit != null && SelectedRecords(false).Count > 0;

        /// <summary>
        /// Opens the selected files as they were in the selected commit, from copies in a temporary folder.
        /// </summary>
        public void OpenSelectionAtCommit()
        {
            var commit = SelectedCommit;
            if (commit == null)
                return;
            foreach (var file in SelectedPaths(true))
            {
                // Each commit gets its own temporary folder, named after its first 12 characters,
                // and the repo-relative path is kept below it. For example, commit
                // "3f9a1b2c4d5e7788…" and file "src/a.cs" give %TEMP%\3f9a1b2c4d5e\src\a.cs.
                var dest = Path.Combine(Path.GetTempPath(), commit.Substring(0, Math.Min(commit.Length, 12)), file);
                // Creates the nested folders the export writes into.
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                // The copy is opened only if the handler reports that the export succeeded.
                if (Repo.Handler.ExportFileAtCommit(Repo.Path, file, commit, dest))
                    WindowsOSHelper.EditFile(dest);
            }
        }

        public bool CanExecuteCopyPath() => SelectedRecords(false).Count > 0;

        /// <summary>
        /// Copies the repo-relative paths, one per line.
        /// </summary>
        public void CopyPath() => ClipboardHelper.ClipboardSetTextSafely(string.Join(Environment.NewLine, SelectedPaths(false)));

        public void ShowInExplorer()
        {
            // Starts one Explorer process per file, each with that file selected; the path is
            // quoted so spaces survive.
            foreach (var file in SelectedPaths(false).Select(Repo.GetAbsoluteFilename).Where(f => !string.IsNullOrEmpty(f)))
                Process.Start("explorer.exe", "/select,\"" + file + "\"");
        }

        public void ShowRepoFolderInExplorer() => Process.Start("explorer.exe", "\"" + Repo.Path + "\"");

        public void Terminal() => Repo.Handler.LaunchGitBashPrompt(Repo.Path);

        public bool CanExecuteExternalDiff() => SelectedRecords(false).Count > 0;

        public bool CanExecuteExternalDiffOrMerge() => CanExecuteExternalDiff();

        /// <summary>
        /// Opens the chosen external diff tool on the selected files: against the index or HEAD in the
        /// working copy, against the parent in a commit.
        /// </summary>
        public void ExternalDiff()
        {
            // The diff tool is configured before any launch. The sources are tried in the same
            // order as SelectedRecords: working copy, a commit in the log, the stash, then the top
            // dialog.
            DiffMergeHelper.ConfigureDiffTool(Services.Dispatcher, Services.DvcsManager, Services.ApplicationManager, Services.ConfigurationManager, true);
            if (WorkingCopyView != null)
                WorkingCopyView.ExternalDiff();
            else if (InLog && SelectedCommit != null)
                SelectedPaths(false).ForEach(f => Repo.Handler.GetExternalDiffProcess(Repo.Path, f, SelectedCommit)?.Launch());
            else if (InStash)
                StashVM?.ExternalDiff();
            else
                TopDialog?.ExternalDiff();
        }

        /// <summary>
        /// Conflicted files open in the merge tool, the others in the diff tool.
        /// </summary>
        public void ExternalDiffOrMerge()
        {
            // If any selected working-copy file is conflicted, only the conflicted files are
            // opened, in the merge tool; the selected non-conflicted files get no diff in that
            // case.
            if (WorkingCopyView != null && SelectedRecords(false).Any(r => r.Status == FileStatus.MergeConflicted))
                ResolveExtMerge();
            else
                ExternalDiff();
        }

        #endregion

        #region Merge conflicts

        /// <summary>
        /// Empty without a working-copy source; otherwise the distinct conflicted paths of the
        /// recursive selection.
        /// </summary>
        private List<string> SelectedConflicts => WorkingCopyView == null ? new List<string>()
            : SelectedRecords(true).Where(r => r.Status == FileStatus.MergeConflicted).Select(r => r.Filepath).Distinct().ToList();

        public bool CanExecuteResolveAction() => SelectedConflicts.Count > 0;

        /// <summary>
        /// Also enabled for files already marked resolved, so they can be marked unresolved or
        /// their merge restarted.
        /// </summary>
        public bool CanExecuteResolveRestartUnresolveAction() => AnyWorkingCopySelection && SelectedRecords(false).Any(r => r.Status == FileStatus.MergeConflicted || r.Status == FileStatus.MergeResolved);

        public void ResolveExtMerge()
        {
            DiffMergeHelper.ConfigureMergeTool(Services.Dispatcher, Services.DvcsManager, Services.ApplicationManager, Services.ConfigurationManager, true);
            // Files for which the handler gives no merge process are skipped; if none remain, no
            // dialog opens.
            var processes = SelectedConflicts.Select(f => Repo.Handler.GetVisualMergeProcess(Repo.Path, f)).Where(p => p != null).ToList();
            if (processes.Count > 0)
                BeginNewProcessDialog(processes, "Launching external merge tool", true, false);
        }

        /// <summary>
        /// The handler methods are passed as ResolveAction method groups, and the handler also
        /// supplies the summary text.
        /// </summary>
        public void ResolveUsingMine() => Resolve(Repo.Handler.GetResolveUsingMineSummaryText(Repo.Path), Repo.Handler.ResolveUsingMine);

        public void ResolveUsingTheirs() => Resolve(Repo.Handler.GetResolveUsingTheirsSummaryText(Repo.Path), Repo.Handler.ResolveUsingTheirs);

        /// <summary>
        /// A custom delegate is needed because Func cannot declare an out parameter.
        /// </summary>
        private delegate bool ResolveAction(string path, IEnumerable<string> files, out string errorMessage);

        private void Resolve(string summary, ResolveAction resolve)
        {
            var files = SelectedConflicts;
            // The confirmation lists the conflicted files that will be resolved.
            if (files.Count == 0 || !ConfirmAction(summary, DialogHelper.ListToStringForDialog(files)))
                return;
            // On failure, the handler's error message is shown under the same summary.
            if (!resolve(Repo.Path, files, out string error))
                Services.NotificationsManager.ShowNotificationDialog(summary, error);
            // The tab is refreshed whether the resolve succeeded or failed.
            Refresh(false);
        }

        public void ResolveRestartMerge()
        {
            // Unlike Resolve, these use every selected path, not only conflicted ones, and call
            // the handler directly on the calling thread before refreshing.
            Repo.Handler.RestartMerge(Repo.Path, SelectedPaths(true));
            Refresh(false);
        }

        public void ResolveMarkResolved()
        {
            Repo.Handler.MarkResolved(Repo.Path, SelectedPaths(true));
            Refresh(false);
        }

        public void ResolveMarkUnresolved()
        {
            Repo.Handler.MarkUnresolved(Repo.Path, SelectedPaths(true));
            Refresh(false);
        }

        public bool CanExecuteAbortMerge() => Repo?.IsMergeInProgress == true;

        public void AbortMerge()
        {
            // Refreshes both the working copy and the log once the abort process finishes.
            if (ConfirmAction("Abort merge", "Abort the merge and discard its changes?"))
                BeginNewProcessDialog(Repo.Handler.GetAbortMergeProcess(Repo.Path), "Aborting merge", true, true);
        }

        #endregion

        #region Ignore, patches, archives

        public bool CanExecuteIgnore() => AnyWorkingCopySelection;

        /// <summary>
        /// Adds patterns for the selected files to the repository's or the global ignore file.
        /// </summary>
        public void Ignore()
        {
            DialogContainer.PushDialog(new IgnoreDialogViewModel((dialog, returnCode) =>
            {
                // The dialog is popped before its result is read; a cancel returns without
                // touching any ignore file.
                DialogContainer.PopDialog();
                var ignore = (IgnoreDialogViewModel)dialog;
                if (returnCode != AbstractDialogViewModel.ReturnCodeOk)
                    return;
                if (ignore.Scope == IgnoreScope.Global)
                    Repo.Handler.AddGlobalIgnores(ignore.Patterns);
                else
                    Repo.Handler.AddIgnores(Repo.Path, ignore.Patterns);
                // The ignore cache is cleared before Refresh, so the refresh runs with the cache
                // empty.
                Repo.ResetFileIgnoreCache();
                Refresh(false);
            }, SelectedPaths(false)));
        }

        public void ApplyPatch()
        {
            // The patch dialog runs its own processes; the tab is refreshed only on OK.
            DialogContainer.PushDialog(new ApplyPatchDialogViewModel(Repo, PopDialogAndRefresh, Services.CustomActionsManager, Services.SchedulerManager, Services.RepositoryManager,
                Services.TraceManager, Services.Dispatcher, Services.AccountManager, Services.FailureHandler, Services.DvcsManager, Services.RepositoryMonitorManager,
                Services.FileListViewManager, Services.FileListContainerViewManager, Services.DiffViewManager, Services.ConfigurationManager, Services.ProcessDialogViewManager,
                Services.ChangeSetViewManager, Services.NotificationsManager));
        }

        /// <summary>
        /// Writes a patch of the commits selected in the log, else of the selected (or all) working-copy
        /// files, staged and unstaged changes apart.
        /// </summary>
        public void CreatePatch()
        {
            // The log lists the newest first; the patch takes the oldest first, so it applies in order.
            var commits = InLog ? SelectedCommits(false).Reverse().ToList() : new List<string>();
            // Selected commits take precedence; in that case working-copy records are not read.
            var records = commits.Count > 0 ? new List<FileStatusRecord>() : SelectedRecords(true);
            // With nothing selected, every working-copy file is used; with no working-copy source,
            // both lists stay empty.
            if (commits.Count == 0 && records.Count == 0)
                records = WorkingCopyView?.AllFileRecords().ToList() ?? new List<FileStatusRecord>();
            // A path that has records in both the staged and unstaged lists appears in both lists.
            var staged = records.Where(IsStaged).Select(r => r.Filepath).Distinct().ToList();
            var unstaged = records.Where(r => !IsStaged(r)).Select(r => r.Filepath).Distinct().ToList();
            // Empty staged or unstaged lists are passed as null. The dialog defaults to
            // <repo>\<Name>.patch and is told whether commits are the source. Creating a patch
            // refreshes no views.
            DialogContainer.PushDialog(new CreatePatchDialogViewModel(PopDialogAndRun<CreatePatchDialogViewModel>(d => commits.Count > 0
                    ? Repo.Handler.GetCreatePatchProcesses(Repo.Path, commits, d.Filename, d.FilePerCommit)
                    : Repo.Handler.GetCreatePatchProcesses(Repo.Path, staged.Count > 0 ? staged : null, unstaged.Count > 0 ? unstaged : null, d.Filename), "Creating patch", false, false),
                Path.Combine(Repo.Path, Repo.Name + ".patch"), commits.Count > 0));
        }

        public void Archive() => ShowArchiveDialog(null);

        public bool CanExecuteArchiveSelected() => SelectedCommit != null;

        public void ArchiveSelected() => ShowArchiveDialog(SelectedCommit);

        private void ShowArchiveDialog(string commit)
        {
            // The separator is trimmed first so that "C:\src\repo\" gives "C:\src"; with no parent
            // folder, the repository folder itself is used.
            var folder = Path.GetDirectoryName(Repo.Path.TrimEnd('/', '\\')) ?? Repo.Path;
            // The default archive is <parent>\<Name>.zip; commit is null for Archive, and the
            // process takes whatever commit the dialog ends with.
            DialogContainer.PushDialog(new ArchiveDialogViewModel(PopDialogAndRun<ArchiveDialogViewModel>(d => new[] { Repo.Handler.GetArchiveProcess(Repo.Path, d.ArchiveFile, d.FolderPrefix, d.Commit) }, "Archiving", false, false),
                commit, Path.Combine(folder, Repo.Name + ".zip")));
        }

        #endregion
    }
}
