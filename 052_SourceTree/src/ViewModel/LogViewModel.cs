/*
 * Backs the commit log panel of a repository tab. Refresh reads up to Limit revisions on a worker
 * thread and adds graph data before replacing LogRows with a new collection. The selection is kept
 * as a snapshot of rows whose IsSelected is set; LogSelectionChanged rebuilds it and raises
 * SelectionChanged. SelectCommit marks rows by SHA prefix, and when a refresh is running the
 * request is held until the rows arrive. The context-menu commands and the double click forward to
 * the optional repository tab and are disabled without one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Scheduler;
using SourceTree.View.Repo;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The log panel: the repository's commits with their graph columns, newest first. A double click
    /// on one commit asks the repository tab to check it out.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<LogViewModel, LogViewPanel>))]
    public class LogViewModel : ReactiveObject, ILogViewModel, IInitAsync
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(LogViewModel));
        private ObservableCollection<LogRow> _logRows = new ObservableCollection<LogRow>();
        private List<LogRow> _selectedLogRows = new List<LogRow>();
        private bool _isLoading;
        /// <summary>
        /// A commit requested during loading; Refresh selects it once the new rows are in.
        /// </summary>
        private string _pendingCommit;

        public LogViewModel(Repository repository, IDispatcher dispatcher, IRepoTabBaseViewModel repoTab = null)
        {
            Repository = repository;
            Dispatcher = dispatcher;
            RepoTab = repoTab;
        }

        public Repository Repository { get; }

        public IDispatcher Dispatcher { get; }

        public IRepoTabBaseViewModel RepoTab { get; set; }

        /// <summary>
        /// The most revisions one refresh reads.
        /// </summary>
        public uint Limit { get; set; } = 1000;

        public string Branch { get; set; }

        public LogOptions Options { get; set; } = LogOptions.IncludeMerges | LogOptions.IncludeRemotes;

        public ObservableCollection<LogRow> LogRows
        {
            get => _logRows;
            private set => this.RaiseAndSetIfChanged(ref _logRows, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public IEnumerable<LogRow> SelectedLogRows => _selectedLogRows;

        public event EventHandler<EventArgs> SelectionChanged;

        public Task InitAsync() => Refresh();

        /// <summary>
        /// Reads the commits again and lays out their graph.
        /// </summary>
        public async Task Refresh()
        {
            if (Repository?.Handler == null)
                return;
            IsLoading = true;
            try
            {
                // Reading and graph layout both run off the UI thread. ClearBranchColors is called
                // before the rows get their graph info.
                var rows = await Task.Run(() =>
                {
                    // A null result from the handler yields an empty log rather than an error.
                    var list = Repository.Handler.LogRevisions(Repository.Path, 0, Limit, Branch, Options, null)?.ToList() ?? new List<LogRow>();
                    GraphHelper.ClearBranchColors();
                    GraphHelper.AddGraphInfoToLogRows(list);
                    return list;
                });
                // Replacing the whole collection raises one property change instead of one per
                // row.
                LogRows = new ObservableCollection<LogRow>(rows);
                // Cleared before applying the pending commit, because SelectCommit would otherwise
                // store it again and return.
                IsLoading = false;
                // Taken and cleared before use so the pending commit is applied once.
                var pending = _pendingCommit;
                _pendingCommit = null;
                if (pending != null)
                    SelectCommit(pending);
                else
                    LogSelectionChanged();
            }
            catch (Exception ex)
            {
                // A failed read is logged, and the previous rows stay.
                Logger.LogError(ex, "Unable to read the log");
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void LogSelectionChanged()
        {
            // The snapshot is a copy, so later IsSelected changes show only after this runs again.
            _selectedLogRows = LogRows.Where(r => r.IsSelected).ToList();
            this.RaisePropertyChanged(nameof(SelectedLogRows));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SelectCommit(string commitSha)
        {
            if (string.IsNullOrEmpty(commitSha))
                return;
            // While the rows are still being read, the commit is selected once they are in.
            if (IsLoading)
            {
                _pendingCommit = commitSha;
                return;
            }
            // Every row is written, so earlier selections are cleared. The match works both ways
            // and ignores case: "AB12" selects "ab12f0…", and a full SHA selects a row holding its
            // prefix. All rows sharing the prefix are selected.
            foreach (var row in LogRows)
                row.IsSelected = row.CommitSHA != null && (row.CommitSHA.StartsWith(commitSha, StringComparison.OrdinalIgnoreCase)
                                                           || commitSha.StartsWith(row.CommitSHA, StringComparison.OrdinalIgnoreCase));
            LogSelectionChanged();
        }

        public bool CanExecuteLogDoubleClick()
        {
            // Enabled only for exactly one selected commit and when the tab allows checkout.
            return _selectedLogRows.Count == 1 && RepoTab != null && RepoTab.CanExecuteCheckoutSelected();
        }

        public void ExecuteDoubleClickCommand()
        {
            if (CanExecuteLogDoubleClick())
                RepoTab.CheckoutSelected();
        }

        // The commit list's context menu: each runs the tab's action on the selected commits.
        public ICommand CheckoutCommand => TabCommand(t => t.CheckoutSelected(), t => t.CanExecuteCheckoutSelected());
        public ICommand BranchCommand => TabCommand(t => t.BranchSelected(), t => t.CanExecuteBranchSelected());
        public ICommand TagCommand => TabCommand(t => t.TagSelected(), t => t.CanExecuteTagSelected());
        public ICommand MergeCommand => TabCommand(t => t.MergeSelected(), t => t.CanExecuteMergeSelected());
        public ICommand RebaseCommand => TabCommand(t => t.RebaseSelected(), t => t.CanExecuteRebaseSelected());
        /// <summary>
        /// This command and CreatePatchCommand check only the selection count, not a CanExecute
        /// method of the tab.
        /// </summary>
        public ICommand InteractiveRebaseCommand => TabCommand(t => t.InteractiveRebaseFromCommit(), t => _selectedLogRows.Count == 1);
        public ICommand ResetCommand => TabCommand(t => t.ResetToCommit(), t => t.CanExecuteResetToCommit());
        public ICommand ReverseCommand => TabCommand(t => t.ReverseCommit(), t => t.CanExecuteReverseCommit());
        public ICommand CherryPickCommand => TabCommand(t => t.CherryPick(), t => t.CanExecuteCherryPick());
        public ICommand ArchiveCommand => TabCommand(t => t.ArchiveSelected(), t => t.CanExecuteArchiveSelected());
        public ICommand CreatePatchCommand => TabCommand(t => t.CreatePatch(), t => _selectedLogRows.Count > 0);

        /// <summary>
        /// Each getter builds a new command. Both delegates read RepoTab when they are invoked, so
        /// a tab assigned later is picked up.
        /// </summary>
        private ICommand TabCommand(Action<IRepoTabBaseViewModel> run, Func<IRepoTabBaseViewModel, bool> canRun)
            => new RelayCommand(p => run(RepoTab), p => RepoTab != null && canRun(RepoTab));
    }
}
