/*
 * Runs a search process for the entered text and mode on a worker thread, parses each output line
 * into a log row and replaces the result list with them. IsSearching disables the search command
 * while a run is under way. The view reports selection changes through SelectionChanged, which
 * takes a snapshot of the selected results that ViewInFullLog and SelectedLogRows then use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.View.Repo;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The search panel: commits whose message, changes or author match the text; a double click on a
    /// result shows it in the full log.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<SearchViewModel, SearchViewPanel>))]
    public class SearchViewModel : ReactiveObject
    {
        private string _searchText;
        private SearchMode _searchMode;
        private bool _isSearching;
        private List<LogRow> _selectedLogRows = new List<LogRow>();

        public SearchViewModel(Repository repository, IRepoTabViewModel repoTab = null)
        {
            Repository = repository;
            RepoTab = repoTab;
            // The can-execute test reads IsSearching and SearchText, so a second search cannot
            // start until the first finishes, and blank text never starts one.
            SearchCommand = new RelayCommand(async p => await Search(), p => !IsSearching && !string.IsNullOrWhiteSpace(SearchText));
        }

        public Repository Repository { get; }

        public IRepoTabViewModel RepoTab { get; set; }

        public ObservableCollection<LogRow> Results { get; } = new ObservableCollection<LogRow>();

        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        public SearchMode SearchMode
        {
            get => _searchMode;
            set => this.RaiseAndSetIfChanged(ref _searchMode, value);
        }

        public bool IsSearching
        {
            get => _isSearching;
            private set => this.RaiseAndSetIfChanged(ref _isSearching, value);
        }

        public ICommand SearchCommand { get; }

        public IEnumerable<LogRow> SelectedLogRows => _selectedLogRows;

        public async Task Search()
        {
            // Text and mode are copied before the await, so edits made while the search runs do
            // not change it.
            var text = SearchText;
            var mode = SearchMode;
            IsSearching = true;
            try
            {
                var rows = await Task.Run(() =>
                {
                    var process = Repository.Handler.GetSearchProcess(Repository.Path, text, mode);
                    process.Run();
                    // Output is split on '\n' and each line's trailing '\r' is removed, so both
                    // line-ending styles parse; blank lines and lines for which ParseLogLine
                    // returns null are dropped. For example, output "a\r\n\r\nb" yields the lines
                    // "a" and "b".
                    return (process.Output ?? string.Empty).Split('\n').Where(l => !string.IsNullOrWhiteSpace(l))
                        .Select(l => Repository.Handler.ParseLogLine(l.TrimEnd('\r'))).Where(r => r != null).ToList();
                });
                // Results are cleared only once the new rows are ready; if the process or the
                // parsing throws, the previous results stay.
                Results.Clear();
                foreach (var row in rows)
                    Results.Add(row);
            }
            finally
            {
                IsSearching = false;
                // This asks WPF's CommandManager to re-query can-execute, so controls bound to the
                // search command see that IsSearching is false again.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Called by the view when the selected results change.
        /// </summary>
        public Task SelectionChanged()
        {
            // The snapshot keeps Results order, so the first selected row is the one highest in
            // the list.
            _selectedLogRows = Results.Where(r => r.IsSelected).ToList();
            this.RaisePropertyChanged(nameof(SelectedLogRows));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Shows the selected commit in the repository's full log.
        /// </summary>
        public void ViewInFullLog()
        {
            // With several rows selected only the first is shown; with none, or with no RepoTab,
            // nothing happens.
            var row = _selectedLogRows.FirstOrDefault();
            if (row != null)
                RepoTab?.ShowCommitInLog(row.CommitSHA, true);
        }
    }
}
