/*
 * Shows the working copy's changes. File status is read from the repository handler and split into
 * staged and unstaged records when both the chosen layout and the handler support staging. The
 * records then fill the container's lists. A refresh carries the selection and check marks across
 * the reload by path. Ticking a box in the staged or unstaged list stages or unstages the file
 * through the dispatcher unless checkbox staging is suppressed. Every selection change refreshes
 * the diff with options chosen by the selected area, and every new container gets its events wired
 * and a status refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.ChangeSets
{
    /// <summary>
    /// The working copy's changed files, read from the repository handler and shown staged and unstaged
    /// (or as one list when the layout has no staging).
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<WorkingCopyChangeSetViewModel, WorkingCopyChangeSetView>))]
    public class WorkingCopyChangeSetViewModel : AbstractChangeSetViewModel
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(WorkingCopyChangeSetViewModel));
        private bool _isRefreshInProgress;
        private bool _suppressCheckboxStaging;
        private bool _showContextMenu = true;
        private bool _checkNewFilesByDefault;
        private IDiffViewModel _diffVM;
        private AbstractFileListContainerViewModel _selectionSource;

        /// <summary>
        /// Defaults to no tree conflict and no refresh during construction.
        /// </summary>
        public WorkingCopyChangeSetViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager,
            INotificationsManager notificationsManager)
            : this(repository, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, notificationsManager, false, false)
        {
        }

        public WorkingCopyChangeSetViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager,
            INotificationsManager notificationsManager, bool isTreeConflict, bool refreshImmediately)
            : base(repository, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, notificationsManager)
        {
            IsTreeConflict = isTreeConflict;
            // The saved integer is cast to FileStatus, so any stored value passes through
            // unchecked.
            FileStatusFilter = (FileStatus)Settings.Default.FileStatusFilter;
            // RefreshFileList reads CurrentFileListContainerViewModel, which builds the container
            // if none exists yet.
            if (refreshImmediately)
                RefreshStatus();
        }

        public bool IsTreeConflict { get; }

        public FileStatus FileStatusFilter { get; set; }

        public bool IsRefreshInProgress
        {
            get => _isRefreshInProgress;
            private set => SetAndRaise(ref _isRefreshInProgress, value, nameof(IsRefreshInProgress));
        }

        public bool SuppressCheckboxStaging
        {
            get => _suppressCheckboxStaging;
            set
            {
                SetAndRaise(ref _suppressCheckboxStaging, value, nameof(SuppressCheckboxStaging));
                // Also pushed to the current container; OnFileListContainerChanged copies the
                // value into each new container.
                if (CurrentWorkingCopyFileListContainerViewModel != null)
                    CurrentWorkingCopyFileListContainerViewModel.SuppressCheckboxStaging = value;
            }
        }

        public bool ShowContextMenu
        {
            get => _showContextMenu;
            set => SetAndRaise(ref _showContextMenu, value, nameof(ShowContextMenu));
        }

        public bool CheckNewFilesByDefault
        {
            get => _checkNewFilesByDefault;
            set => SetAndRaise(ref _checkNewFilesByDefault, value, nameof(CheckNewFilesByDefault));
        }

        /// <summary>
        /// True when the chosen layout separates staged from unstaged files and the repository can stage.
        /// </summary>
        public bool StagingViewEnabled
        {
            get
            {
                // Both the layout's factory and the handler must support staging; a missing
                // manager, factory or handler gives false.
                var factory = FileListContainerViewManager?.GetFileListViewFactory(SelectedFileListContainerUiOption, Repository);
                return factory != null && factory.SupportsStaging && Repository?.Handler != null && Repository.Handler.SupportsStaging;
            }
        }

        /// <summary>
        /// The diff of the selected files, refreshed when the selection or the working copy changes.
        /// </summary>
        public IDiffViewModel DiffVM => _diffVM ??= DiffViewManager?.GenerateViewModel(Repository, true, true, RepositoryTabContainerViewModel);

        public AbstractWorkingCopyFileListContainerViewModel CurrentWorkingCopyFileListContainerViewModel => CurrentFileListContainerViewModel as AbstractWorkingCopyFileListContainerViewModel;

        public void RefreshStatus()
        {
            // Not awaited; RefreshFileList catches and logs its own errors.
            _ = RefreshFileList(false);
        }

        /// <summary>
        /// Reads the working copy status and shows it; the previous selection is kept unless
        /// clearContents is set.
        /// </summary>
        public async Task RefreshFileList(bool clearContents)
        {
            // With nothing to refresh it returns before IsRefreshInProgress is set.
            var container = CurrentFileListContainerViewModel;
            if (container == null || Repository?.Handler == null)
                return;

            IsRefreshInProgress = true;
            try
            {
                // Selection and check marks are captured by path before the reload replaces the
                // records, and clearContents drops both.
                var selected = clearContents ? new HashSet<string>() : new HashSet<string>(AllFileRecords().Where(r => r.IsSelected && r.Filepath != null).Select(r => r.Filepath));
                var checkedPaths = clearContents ? new HashSet<string>() : new HashSet<string>(AllFileRecords().Where(r => r.Checked && r.Filepath != null).Select(r => r.Filepath));
                // Read once, so the status query and the Staged/Unstaged typing rely on the same
                // answer.
                bool separateStaging = StagingViewEnabled;
                var status = await Repository.Handler.GetFileStatus(Repository.Path, FileStatusFilter, separateStaging);
                // A null list from the handler is treated as empty.
                var staged = status.stagingStatus ?? new List<FileStatusRecord>();
                var unstaged = status.workingCopyStatus ?? new List<FileStatusRecord>();

                if (separateStaging)
                {
                    staged.ForEach(r => r.Type = FileStatusRecord.FileStatusEntityType.Staged);
                    unstaged.ForEach(r => r.Type = FileStatusRecord.FileStatusEntityType.Unstaged);
                }
                foreach (var record in staged.Concat(unstaged))
                {
                    // Because && binds tighter than ||, a record is checked when it was checked
                    // before in a combined list (or with checkbox staging suppressed), when it is
                    // staged, or when its status is Unknown and new files are checked by default.
                    // With separate staging and no suppression, a previously checked unstaged file
                    // therefore comes back unchecked.
                    record.Checked = (!separateStaging || SuppressCheckboxStaging) && checkedPaths.Contains(record.Filepath) || record.IsStaged || CheckNewFilesByDefault && record.Status == FileStatus.Unknown;
                }

                // Records are shown first and the saved selection is then applied to them.
                // DidRestoreSelection is reset, and the diff is refreshed once for the restored
                // selection.
                await ShowFiles(container, staged, unstaged);
                RestoreSelection(selected, staged.Concat(unstaged));
                container.DidRestoreSelection = false;
                OnFileSelectionChanged(container, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to read the working copy status");
            }
            finally
            {
                // Cleared even when the read fails.
                IsRefreshInProgress = false;
            }
        }

        /// <summary>
        /// Checks the files with the given paths (relative to the repository) and unchecks the rest.
        /// </summary>
        public void CheckFiles(IEnumerable<string> paths)
        {
            if (paths == null)
                return;
            // Paths are compared with backslashes turned into slashes, trailing slashes dropped
            // and case ignored, so "src\App\" matches "src/app".
            var set = new HashSet<string>(paths.Select(Normalise), StringComparer.OrdinalIgnoreCase);
            foreach (var record in AllFileRecords())
                record.Checked = record.Filepath != null && set.Contains(Normalise(record.Filepath));
            // Raised once after all records are updated, not once per record.
            CurrentFileListContainerViewModel?.RaiseCheckedFileStateChangedEvent();
        }

        /// <summary>
        /// The paths of the checked files; folders stand for every file below them when recursive.
        /// </summary>
        public IEnumerable<string> GetChoosenFilePaths(bool recursive)
        {
            var records = AllFileRecords().Where(r => r.Checked);
            // Without recursive, the three folder kinds are dropped so only file entries count;
            // with it, folder records stay in and their own paths are returned.
            if (!recursive)
                records = records.Where(r => r.Type != FileStatusRecord.FileStatusEntityType.Folder && r.Type != FileStatusRecord.FileStatusEntityType.StagedFolder
                                             && r.Type != FileStatusRecord.FileStatusEntityType.UnstagedFolder);
            return records.Where(r => !string.IsNullOrEmpty(r.Filepath)).Select(r => r.Filepath).Distinct().ToList();
        }

        /// <summary>
        /// Opens the external diff tool for each selected file.
        /// </summary>
        public void ExternalDiff()
        {
            foreach (var record in SelectedFileRecords(true))
            {
                // A staged file diffs the index against the repository; any other file diffs the
                // working tree against the index.
                var opts = record.IsStaged ? DiffOptions.DiffIndexAgainstRepo : DiffOptions.DiffTreeAgainstIndex;
                // A null process is skipped.
                Repository.Handler.GetExternalDiffProcess(Repository.Path, record.Filepath, opts)?.Launch();
            }
        }

        protected override void OnFileListContainerChanged(IFileListContainerViewModel container)
        {
            if (_selectionSource != null)
                _selectionSource.FileSelectionChanged -= OnFileSelectionChanged;
            _selectionSource = container as AbstractFileListContainerViewModel;
            if (_selectionSource != null)
                _selectionSource.FileSelectionChanged += OnFileSelectionChanged;
            // A working copy container receives the current suppression flag, and each of its two
            // lists reports check changes to OnListFileChecked.
            if (container is AbstractWorkingCopyFileListContainerViewModel wc)
            {
                wc.SuppressCheckboxStaging = _suppressCheckboxStaging;
                foreach (var list in new[] { wc.StagedFileListViewModel, wc.UnstagedFileListViewModel }.Where(l => l != null))
                    list.FileCheckedChanged += OnListFileChecked;
            }
            // Both properties depend on the container and its layout, so the view is told to read
            // them again.
            this.RaisePropertyChanged(nameof(StagingViewEnabled));
            this.RaisePropertyChanged(nameof(CurrentWorkingCopyFileListContainerViewModel));
            // Each new container is filled at once; a null container is left alone.
            if (container != null)
                RefreshStatus();
        }

        private void OnFileSelectionChanged(object sender, EventArgs e)
        {
            // Without staging the working tree is diffed against the repository. With staging, a
            // selection in the staging area diffs the index against the repository, and any other
            // selection diffs the working tree against the index.
            var opts = !StagingViewEnabled ? DiffOptions.DiffTreeAgainstRepo
                : CurrentWorkingCopyFileListContainerViewModel?.SelectionIsStagingArea == true ? DiffOptions.DiffIndexAgainstRepo : DiffOptions.DiffTreeAgainstIndex;
            DiffVM?.RefreshDiffAlways(SelectedFileRecords(false).ToList(), opts);
        }

        /// <summary>
        /// A check box ticked or cleared in the staged or unstaged list stages or unstages its file, once
        /// the binding has set the record (a box shown ticked for a staged file changes nothing).
        /// </summary>
        private void OnListFileChecked(object sender, EventArgs e)
        {
            // Ignored for records without a path, when the layout has no staging, or while
            // checkbox staging is suppressed.
            if (sender is FileStatusRecord record && !string.IsNullOrEmpty(record.Filepath) && StagingViewEnabled && !SuppressCheckboxStaging)
                Dispatcher.InvokeAsync(() =>
                {
                    // The comparison runs when the dispatched action executes, so it sees the
                    // record as it is at that moment.
                    if (record.Checked != record.IsStaged)
                        CurrentFileListContainerViewModel?.SelectedTabVM?.ToggleStaging(record);
                });
        }

        private static async Task ShowFiles(IFileListContainerViewModel container, List<FileStatusRecord> staged, List<FileStatusRecord> unstaged)
        {
            if (container is AbstractWorkingCopyFileListContainerViewModel wc)
            {
                // New collections replace the old ones instead of being updated in place.
                wc.StagedFiles = new ObservableCollection<FileStatusRecord>(staged);
                wc.WorkingCopyFiles = new ObservableCollection<FileStatusRecord>(unstaged);
                if (wc.StagedFileListViewModel != null)
                    await wc.StagedFileListViewModel.ResetAllFileList(staged);
                if (wc.UnstagedFileListViewModel != null)
                    await wc.UnstagedFileListViewModel.ResetAllFileList(unstaged);
            }

            // The combined list receives the staged records followed by the unstaged ones.
            if (container.FileListViewModel != null)
                await container.FileListViewModel.ResetAllFileList(staged.Concat(unstaged).ToList());
        }

        /// <summary>
        /// Null stays null; "a\b\" becomes "a/b".
        /// </summary>
        private static string Normalise(string path) => path?.Replace('\\', '/').TrimEnd('/');

        private void SetAndRaise<T>(ref T field, T value, string name)
        {
            // Uses the type's default equality, so an unchanged value raises no notification.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            this.RaisePropertyChanged(name);
        }
    }
}
