/*
 * Base for the file list layouts. _allFiles holds the records, and every other collection is
 * derived from it. Resort rebuilds the sorted view, the selected list is rebuilt from each
 * record's IsSelected flag, and tree layouts rebuild the node tree while keeping expansion and the
 * search filter. ResetAllFileList and ResetFileTree run their work on the scheduler and return a
 * Task that completes, or faults, when that work ends. The Raise methods turn UI gestures into the
 * list's events, and the drag-and-drop handlers are empty hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using GongSolutions.Wpf.DragDrop;
using ReactiveUI;
using SourceTree.CustomActions;
using SourceTree.Model;
using SourceTree.Shared;
using SourceTree.Utils;

namespace SourceTree.ViewModel.FileLists
{
    /// <summary>
    /// Base of the file list layouts (flat single column, multi column, tree): it holds the records and
    /// the tree built from them, their sorted and selected views, and raises the list's events.
    /// </summary>
    public abstract class AbstractFileListViewModel : ReactiveObject, IFileListViewModel
    {
        /// <summary>
        /// The master list of records. All the other collections are derived from it.
        /// </summary>
        private readonly ObservableCollection<FileStatusRecord> _allFiles = new ObservableCollection<FileStatusRecord>();
        /// <summary>
        /// Rebuilt by Resort whenever the records or the sort order change.
        /// </summary>
        private readonly ObservableCollection<FileStatusRecord> _sortedAllFiles = new ObservableCollection<FileStatusRecord>();
        /// <summary>
        /// Mirrors the records whose IsSelected is true, in _allFiles order.
        /// </summary>
        private readonly ObservableCollection<FileStatusRecord> _selectedFiles = new ObservableCollection<FileStatusRecord>();
        private readonly ObservableCollection<FileStatusTreeViewNode> _fileTree = new ObservableCollection<FileStatusTreeViewNode>();
        /// <summary>
        /// ResetTree fills this with the same root nodes, in the same order, as _fileTree.
        /// </summary>
        private readonly ObservableCollection<FileStatusTreeViewNode> _sortedFileTree = new ObservableCollection<FileStatusTreeViewNode>();
        private readonly IScheduler _scheduler;
        private string _searchText;
        private FileStatusSorting _sortDescription = FileStatusSorting.PathAlphabetically;

        protected AbstractFileListViewModel(ICustomActionsManager customActionsManager, bool perFileCheckBoxesEnabled, bool dvcsSupportsStaging,
            bool isDisplayingWorkingCopy, IScheduler scheduler)
        {
            CustomActionsManager = customActionsManager;
            PerFileCheckBoxesEnabled = perFileCheckBoxesEnabled;
            DvcsSupportsStaging = dvcsSupportsStaging;
            IsDisplayingWorkingCopy = isDisplayingWorkingCopy;
            // A null scheduler falls back to ReactiveUI's main-thread scheduler, so collection
            // changes happen on the UI thread.
            _scheduler = scheduler ?? RxApp.MainThreadScheduler;
            // The read-only wrappers are live views: callers see every change but cannot modify
            // the collections.
            AllFiles = new ReadOnlyObservableCollection<FileStatusRecord>(_allFiles);
            SortedAllFiles = new ReadOnlyObservableCollection<FileStatusRecord>(_sortedAllFiles);
            SelectedFiles = new ReadOnlyObservableCollection<FileStatusRecord>(_selectedFiles);
            FileTree = new ReadOnlyObservableCollection<FileStatusTreeViewNode>(_fileTree);
            SortedFileTree = new ReadOnlyObservableCollection<FileStatusTreeViewNode>(_sortedFileTree);
        }

        public ICustomActionsManager CustomActionsManager { get; }

        /// <summary>
        /// When true, RaiseFileSelectionChanged still rebuilds SelectedFiles but raises no
        /// FileSelectionChanged event.
        /// </summary>
        public bool SuppressRaisingSelectionChanged { get; set; }
        public bool DidRestoreSelection { get; set; }
        public ReadOnlyObservableCollection<FileStatusRecord> AllFiles { get; }
        public ReadOnlyObservableCollection<FileStatusRecord> SortedAllFiles { get; }
        public ReadOnlyObservableCollection<FileStatusRecord> SelectedFiles { get; }
        public ReadOnlyObservableCollection<FileStatusTreeViewNode> FileTree { get; }
        public ReadOnlyObservableCollection<FileStatusTreeViewNode> SortedFileTree { get; }

        /// <summary>
        /// The records the list shows, in the current sort order.
        /// </summary>
        public ReadOnlyObservableCollection<FileStatusRecord> Files => SortedAllFiles;

        public virtual bool SupportsTree => false;
        public bool PerFileCheckBoxesEnabled { get; }
        public bool DvcsSupportsStaging { get; }
        public bool IsDisplayingWorkingCopy { get; }

        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                // Only tree layouts are filtered here, and a null search text filters as empty.
                // The flat lists are not filtered by this setter.
                if (SupportsTree)
                    TreeHelper.FilterFileTree(_fileTree, value ?? string.Empty, out _);
            }
        }

        public FileStatusSorting SortDescription
        {
            get => _sortDescription;
            set
            {
                this.RaiseAndSetIfChanged(ref _sortDescription, value);
                // Resorts on every set but does not raise SortingOrderChanged. Only
                // RaiseSortingChangedFromUI raises that event.
                Resort();
            }
        }

        public event EventHandler<EventArgs> FileSelectionChanged;
        public event EventHandler<EventArgs> FileSelectionDoubleClicked;
        public event EventHandler<EventArgs> ClearFileSelection;
        public event EventHandler<EventArgs> ToggleStagingForSelection;
        public event EventHandler<EventArgs> FileCheckedChanged;
        public event EventHandler<EventArgs> SortingOrderChanged;

        public void ToggleCheckboxesOnSelection()
        {
            var selected = _allFiles.Where(f => f.IsSelected).ToList();
            ToggleMultiSelectNodes(selected);
        }

        /// <summary>
        /// Flips the check box of each record: all become checked unless all already are.
        /// </summary>
        public void ToggleMultiSelectNodes(IList<FileStatusRecord> records)
        {
            if (records == null || records.Count == 0)
                return;
            // Example: with three records, two of them checked, not all are checked, so check is
            // true and all three become checked. Calling again then unchecks all three.
            bool check = !records.All(r => r.Checked);
            foreach (var record in records)
                record.Checked = check;
            // Raises one event for the whole batch, with this list as the sender.
            FileCheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseFileCheckedChanged(FileStatusRecord record)
        {
            // The sender is the changed record, or the list itself when no record is given.
            FileCheckedChanged?.Invoke(record ?? (object)this, EventArgs.Empty);
        }

        public void RaiseSortingChangedFromUI()
        {
            Resort();
            SortingOrderChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseFileSelectionChanged()
        {
            // SelectedFiles is rebuilt from scratch, so it never keeps a stale entry.
            _selectedFiles.Clear();
            foreach (var f in _allFiles.Where(f => f.IsSelected))
                _selectedFiles.Add(f);
            if (!SuppressRaisingSelectionChanged)
                FileSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseFileDoubleClicked() => FileSelectionDoubleClicked?.Invoke(this, EventArgs.Empty);

        public void RaiseToggleStagingForSelection() => ToggleStagingForSelection?.Invoke(this, EventArgs.Empty);

        public void RaiseClearSelection()
        {
            // Clears the flag on every record as well as emptying the collection, so a later
            // rebuild finds nothing selected.
            foreach (var f in _allFiles)
                f.IsSelected = false;
            _selectedFiles.Clear();
            ClearFileSelection?.Invoke(this, EventArgs.Empty);
        }

        public Task ResetAllFileList(IList<FileStatusRecord> files)
        {
            // All of the work runs on the scheduler. The returned Task completes afterwards, or
            // carries any exception thrown.
            return OnScheduler(() =>
            {
                _allFiles.Clear();
                // A null list is treated as empty.
                foreach (var f in files ?? new List<FileStatusRecord>())
                    _allFiles.Add(f);
                // The selection is re-derived from the new records' own IsSelected flags.
                _selectedFiles.Clear();
                foreach (var f in _allFiles.Where(f => f.IsSelected))
                    _selectedFiles.Add(f);
                Resort();
                // Only tree layouts rebuild the tree from the flat records.
                if (SupportsTree)
                    ResetTree(TreeHelper.FlatFileEntityListToTree(_allFiles).ToList());
            });
        }

        public Task ResetFileTree(IList<FileStatusTreeViewNode> files) => OnScheduler(() => ResetTree(files));

        public virtual void DragEnter(IDropInfo dropInfo)
        {
        }

        public virtual void DragOver(IDropInfo dropInfo)
        {
        }

        public virtual void DragLeave(IDropInfo dropInfo)
        {
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
        }

        private void ResetTree(IList<FileStatusTreeViewNode> nodes)
        {
            // Expanded paths are captured before the tree is cleared, so the new nodes can reopen
            // where the old ones were.
            var expanded = Scheduler.ViewHelper.ExpandedFilePaths(_fileTree);
            _fileTree.Clear();
            _sortedFileTree.Clear();
            foreach (var n in nodes ?? new List<FileStatusTreeViewNode>())
            {
                _fileTree.Add(n);
                _sortedFileTree.Add(n);
            }
            // A node is expanded only if it has children, and either nothing was expanded before
            // or its Filename was. On a first fill, with no saved paths, every folder opens. Leaf
            // nodes stay collapsed.
            Scheduler.ViewHelper.TraverseFileStatusTreeViewNodes(_fileTree, n => n.IsExpanded = n.HasChildren && (expanded.Count == 0 || expanded.Contains(n.Filename)));
            // The current search is reapplied to the new nodes.
            if (!string.IsNullOrEmpty(SearchText))
                TreeHelper.FilterFileTree(_fileTree, SearchText, out _);
        }

        private void Resort()
        {
            // A sort value with no case here keeps insertion order.
            IEnumerable<FileStatusRecord> sorted = _allFiles;
            switch (SortDescription)
            {
                // Path and name sorts compare case-insensitively in the current culture. The
                // status and check sorts break ties by Filepath using the default comparer.
                case FileStatusSorting.PathAlphabetically: sorted = _allFiles.OrderBy(f => f.Filepath, StringComparer.CurrentCultureIgnoreCase); break;
                case FileStatusSorting.PathAlphabeticallyReversed: sorted = _allFiles.OrderByDescending(f => f.Filepath, StringComparer.CurrentCultureIgnoreCase); break;
                case FileStatusSorting.FileNameAlphabetically: sorted = _allFiles.OrderBy(f => f.Filename, StringComparer.CurrentCultureIgnoreCase); break;
                case FileStatusSorting.FileNameAlphabeticallyReversed: sorted = _allFiles.OrderByDescending(f => f.Filename, StringComparer.CurrentCultureIgnoreCase); break;
                case FileStatusSorting.FileStatus: sorted = _allFiles.OrderBy(f => f.Status).ThenBy(f => f.Filepath); break;
                // Ordering the booleans in descending order puts checked records first.
                case FileStatusSorting.CheckedUnchecked: sorted = _allFiles.OrderByDescending(f => f.Checked).ThenBy(f => f.Filepath); break;
            }

            // The sort is evaluated in full before the sorted collection is cleared and refilled.
            var list = sorted.ToList();
            _sortedAllFiles.Clear();
            foreach (var f in list)
                _sortedAllFiles.Add(f);
        }

        private Task OnScheduler(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            // Exceptions are caught on the scheduler and passed into the Task, so the caller sees
            // them when awaiting.
            _scheduler.Schedule(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}
