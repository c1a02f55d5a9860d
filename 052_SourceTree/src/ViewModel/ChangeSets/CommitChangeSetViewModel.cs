/*
 * Shows the commit or commits selected in the log view. Every log selection change calls
 * ShowCommits, which reads details and changed files from the repository handler on worker
 * threads. It stores them together with the selected rows and pushes the files into the current
 * file list container. The container's file selection then drives the diff view, which diffs a
 * single commit, a merge or a range depending on the stored rows. When the container is replaced,
 * the selection subscription moves to the new one and the stored files are shown again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;
using SourceTree.Web;

namespace SourceTree.ViewModel.ChangeSets
{
    /// <summary>
    /// The details and changed files of the commit selected in the log, or of the range between the
    /// first and last of several selected commits.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<CommitChangeSetViewModel, CommitChangeSetView>))]
    public class CommitChangeSetViewModel : AbstractChangeSetViewModel
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(CommitChangeSetViewModel));
        private CommitDetails _commitDetails;
        private Tuple<CommitDetails, CommitDetails> _commitRange;
        /// <summary>
        /// Both lists start empty, so ShowFiles and OnFileSelectionChanged can run before any
        /// commit is shown; the number of rows decides which diff is made.
        /// </summary>
        private List<FileStatusRecord> _files = new List<FileStatusRecord>();
        private List<LogRow> _rows = new List<LogRow>();
        /// <summary>
        /// Set only for ranges: the oldest commit's first parent, or the oldest commit itself when
        /// it has no parent.
        /// </summary>
        private string _rangeBase;
        private IDiffViewModel _diffVM;
        /// <summary>
        /// The container the selection handler is attached to, kept so the handler can be detached
        /// when the container is replaced.
        /// </summary>
        private AbstractFileListContainerViewModel _selectionSource;

        public CommitChangeSetViewModel(Repository repository, ILogViewModel logViewModel, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IWebManager webManager,
            IConfigurationManager configurationManager, INotificationsManager notificationsManager)
            : base(repository, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, notificationsManager)
        {
            LogViewModel = logViewModel;
            WebManager = webManager;
            // Enabled only for string parameters; with a null log view the command does nothing.
            CommitLinkCommand = new RelayCommand(p => LogViewModel?.SelectCommit(p as string), p => p is string);
            if (LogViewModel != null)
                LogViewModel.SelectionChanged += async (s, e) => await ShowCommits(LogViewModel.SelectedLogRows.ToList());
        }

        public ILogViewModel LogViewModel { get; }

        public IWebManager WebManager { get; }

        /// <summary>
        /// Selects the commit whose SHA is the command parameter in the log.
        /// </summary>
        public ICommand CommitLinkCommand { get; }

        public CommitDetails CommitDetails
        {
            get => _commitDetails;
            private set => this.RaiseAndSetIfChanged(ref _commitDetails, value);
        }

        public Tuple<CommitDetails, CommitDetails> CommitRange
        {
            get => _commitRange;
            private set => this.RaiseAndSetIfChanged(ref _commitRange, value);
        }

        /// <summary>
        /// The diff of the selected files in the shown commit, merge or range, refreshed when the selection or the commits change.
        /// </summary>
        public IDiffViewModel DiffVM => _diffVM ??= DiffViewManager?.GenerateViewModel(Repository, false, true, RepositoryTabContainerViewModel);

        /// <summary>
        /// Shows one commit, or the range from the oldest to the newest of several.
        /// </summary>
        public async Task ShowCommits(IList<LogRow> rows)
        {
            // An empty selection leaves the previously shown commit in place.
            if (rows == null || rows.Count == 0 || Repository?.Handler == null)
                return;
            try
            {
                // The code takes the rows as newest first, so the first row is the newest and the
                // last row is the oldest.
                var newest = rows.First();
                var oldest = rows.Last();
                var path = Repository.Path;
                if (rows.Count == 1)
                {
                    // Handler calls run on the thread pool. Passing the commit's parents lets a
                    // merge report its file changes, and CommitDetails is set only after both
                    // reads succeed.
                    var details = await Task.Run(() => Repository.Handler.GetCommitDetails(path, newest.CommitSHA));
                    _files = (await Task.Run(() => Repository.Handler.GetMergeCommitFileChanges(path, newest.CommitSHA, newest.Parents)))?.ToList() ?? new List<FileStatusRecord>();
                    CommitDetails = details;
                }
                else
                {
                    var from = await Task.Run(() => Repository.Handler.GetCommitDetails(path, oldest.CommitSHA));
                    var to = await Task.Run(() => Repository.Handler.GetCommitDetails(path, newest.CommitSHA));
                    // The range starts at the oldest commit's first parent, so the oldest commit's
                    // own changes are included. For example, selecting C3 down to C1, whose parent
                    // is C0, lists the files changed from C0 to C3.
                    _rangeBase = oldest.Parents.FirstOrDefault() ?? oldest.CommitSHA;
                    _files = (await Task.Run(() => Repository.Handler.GetMergeCommitFileChanges(path, newest.CommitSHA, new[] { _rangeBase })))?.ToList()
                             ?? new List<FileStatusRecord>();
                    // Several commits set only CommitRange and one commit sets only CommitDetails;
                    // the other property keeps its value.
                    CommitRange = Tuple.Create(from, to);
                }

                // Rows are stored after the reads, so a failed read keeps the old rows for
                // diffing.
                _rows = rows.ToList();
                await ShowFiles(CurrentFileListContainerViewModel);
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the selection event handler never faults.
                Logger.LogError(ex, "Unable to read the selected commits");
            }
        }

        protected override void OnFileListContainerChanged(IFileListContainerViewModel container)
        {
            // Detaches from the old container before attaching to the new one, so each selection
            // change is handled once.
            if (_selectionSource != null)
                _selectionSource.FileSelectionChanged -= OnFileSelectionChanged;
            _selectionSource = container as AbstractFileListContainerViewModel;
            if (_selectionSource != null)
                _selectionSource.FileSelectionChanged += OnFileSelectionChanged;
            // Not awaited, because this override is synchronous; the refill runs on its own.
            _ = ShowFiles(container);
        }

        private async Task ShowFiles(IFileListContainerViewModel container)
        {
            // A missing container, or one without a file list, shows nothing.
            if (container?.FileListViewModel == null)
                return;
            await container.FileListViewModel.ResetAllFileList(_files);
            // Refreshes the diff for the new files at once instead of waiting for a selection
            // event.
            OnFileSelectionChanged(container, EventArgs.Empty);
        }

        /// <summary>
        /// One commit is diffed against its parent (a merge against its first), several from the oldest's parent to the newest.
        /// </summary>
        private void OnFileSelectionChanged(object sender, EventArgs e)
        {
            // Nothing can be diffed until ShowCommits has stored rows.
            if (_rows.Count == 0)
                return;
            var files = SelectedFileRecords(false).ToList();
            var commit = _rows[0];
            // A range diffs from _rangeBase to the newest row. A commit with more than one parent
            // takes the merge diff with all its parents, while a null Parents makes the test false
            // and so takes the plain diff.
            if (_rows.Count > 1)
                DiffVM?.RefreshDiffForCommitRange(files, _rangeBase, commit.CommitSHA);
            else if (commit.Parents?.Length > 1)
                DiffVM?.RefreshDiffForMergeCommit(files, commit.CommitSHA, commit.Parents);
            else
                DiffVM?.RefreshDiffForCommit(files, commit.CommitSHA);
        }
    }
}
