/*
 * Hosts the staged and unstaged file lists of a working-copy view and runs staging and unstaging
 * for them. Two IFileListViewModel instances are attached through weak event handlers, and a
 * selection change in either list clears the other one. Staging and unstaging run either as
 * process dialogs started quietly, whose completion callbacks refresh repository status and push
 * or pop the dialog, or through async calls on the selected repository tab. The async path toggles
 * StagingUnstagingInProgress, which gates the stage-all and unstage-all commands. StagingViewMode
 * picks which collections the bulk operations read: in Split the separate staged and working-copy
 * collections, otherwise the shared list's AllFiles.
 */
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.ViewModel.FileLists;
using SourceTree.Logging;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Repositories;
using System.Reactive.Subjects;

namespace SourceTree.ViewModel.Container
{
    public abstract class AbstractWorkingCopyFileListContainerViewModel : AbstractFileListContainerViewModel
    {
        ///Working Copy is the Unstaged FILE STATUS LIST VIEW
        protected AbstractWorkingCopyFileListContainerViewModel(Model.Repository repo,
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
            IProcessDialogViewManager processDialogViewManager,
            IConfigurationManager configurationManager)
            : base(repo, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher, accountManager,
                failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, processDialogViewManager)
        {
            _configurationManager = configurationManager;

            // Produces a value whenever the unstaged list view model or its AllFiles collection is
            // replaced. The subscriber ignores the computed bool, so every emission, including one
            // where either part is null, rebuilds both bulk commands through SetupSelect.
            var fileListViewModelObservable = this.WhenAny(
                x => x.UnstagedFileListViewModel,
                allFiles => allFiles.UnstagedFileListViewModel.AllFiles,
                (vm, allFiles) => vm.Value != null && allFiles.Value != null
            );

            fileListViewModelObservable
                .Subscribe(p => SetupSelect());
        }
        
        private void SetupSelect()
        {
            // Each call replaces both command instances, so a view bound to the old command must
            // pick up the change notification for these properties. The cancellation token passed
            // by FromAsync is ignored. A command can run only while StagingUnstagingInProgress is
            // false, and its results are delivered on the UI thread scheduler.
            StageAllCommand = ReactiveCommand.CreateFromObservable(() =>
                    Observable.FromAsync(xx => StageAllAsync()),
                this.WhenAnyValue(vm => vm.StagingUnstagingInProgress, inProgress => !inProgress),
                RxApp.MainThreadScheduler);

            UnstageAllCommand = ReactiveCommand.CreateFromObservable(() =>
                    Observable.FromAsync(xx => UnstageAllAsync()),
                this.WhenAnyValue(vm => vm.StagingUnstagingInProgress, inProgress => !inProgress),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Derived view models decide whether the current selection lies in the staged area.
        /// </summary>
        public abstract bool SelectionIsStagingArea { get; }

        #region Properties

        /// <summary>
        /// Swapping the staged list detaches every handler from the old instance before attaching
        /// them to the new one, so a replaced list no longer drives this container.
        /// WeakEventManager keeps the list from holding this container alive through its handlers.
        /// </summary>
        public IFileListViewModel StagedFileListViewModel
        {
            get { return _stagedFileListViewModel; }
            set
            {
                // Null is allowed for both the old and the new value; handlers are removed or
                // added only for a non-null instance.
                if (_stagedFileListViewModel != null)
                {
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.FileSelectionChanged), RaiseFileSelectionChanged);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.FileSelectionChanged), ResetFileListSelections);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.FileSelectionDoubleClicked), RaiseFileSelectionDoubleClicked);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.ToggleStagingForSelection), ToggleStagingForSelection);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.SortingOrderChanged), OnFileSortChanged);
                }

                SetProperty(ref _stagedFileListViewModel, value);

                if (_stagedFileListViewModel != null)
                {
                    // ResetFileListSelections is added ahead of RaiseFileSelectionChanged on the
                    // same event, so the other list's selection is cleared as part of the same
                    // change.
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.FileSelectionChanged), ResetFileListSelections);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.FileSelectionChanged), RaiseFileSelectionChanged);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.FileSelectionDoubleClicked), RaiseFileSelectionDoubleClicked);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.ToggleStagingForSelection), ToggleStagingForSelection);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_stagedFileListViewModel,
                        nameof(_stagedFileListViewModel.SortingOrderChanged), OnFileSortChanged);
                }
            }
        }

        /// <summary>
        /// Mirrors the staged list setter for the working-copy list: detach from the old instance,
        /// store, attach to the new one. Assigning this property also triggers the constructor's
        /// observable, which rebuilds the bulk commands.
        /// </summary>
        public IFileListViewModel UnstagedFileListViewModel
        {
            get { return _unstagedFileListViewModel; }
            set
            {
                if (_unstagedFileListViewModel != null)
                {
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.FileSelectionChanged), RaiseFileSelectionChanged);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.FileSelectionDoubleClicked), RaiseFileSelectionDoubleClicked);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.ToggleStagingForSelection), ToggleStagingForSelection);
                    WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.SortingOrderChanged), OnFileSortChanged);
                }

                SetProperty(ref _unstagedFileListViewModel, value);

                if (_unstagedFileListViewModel != null)
                {
                    // As with the staged list, a selection change here clears the staged list's
                    // selection through ResetFileListSelections.
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.FileSelectionChanged), ResetFileListSelections);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.FileSelectionChanged), RaiseFileSelectionChanged);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.FileSelectionDoubleClicked), RaiseFileSelectionDoubleClicked);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.ToggleStagingForSelection), ToggleStagingForSelection);
                    WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_unstagedFileListViewModel,
                        nameof(_unstagedFileListViewModel.SortingOrderChanged), OnFileSortChanged);
                }
            }
        }

        public HashSet<string> SavedSelection { get; set; }

        #region WorkingFiles

        /// <summary>
        /// Never returns null: when the field is unset the getter hands out a new empty collection
        /// on each read, so items added to that returned collection are not kept.
        /// </summary>
        public ObservableCollection<Model.FileStatusRecord> WorkingCopyFiles
        {
            get { return _workingCopyFiles == null ? new ObservableCollection<Model.FileStatusRecord>() : _workingCopyFiles; }
            set
            {
                // Re-raising both enabled flags makes bindings read their getters again, which
                // recompute from the new collection.
                SetProperty(ref _workingCopyFiles, value);

                OnPropertyChanged(nameof(UnstageAllEnabled));
                OnPropertyChanged(nameof(StageAllEnabled));
            }
        }

        public ObservableCollection<Model.FileStatusRecord> StagedFiles
        {
            // Unlike WorkingCopyFiles, this getter can return null.
            get { return _stagedFiles; }
            set
            {
                SetProperty(ref _stagedFiles, value);

                OnPropertyChanged(nameof(UnstageAllEnabled));
                OnPropertyChanged(nameof(StageAllEnabled));
            }
        }

        /// <summary>
        /// The getter recomputes on every read: true when either collection holds any record with
        /// IsStaged set. For example, one staged record in StagedFiles gives true even when
        /// WorkingCopyFiles is empty. If enumeration throws, for instance because a collection
        /// changed mid-read, the exception is logged and the last cached value, initially true, is
        /// returned.
        /// </summary>
        public bool UnstageAllEnabled
        {
            get
            {
                try
                {
                    // && binds tighter than ||, so each collection is null-checked before it is
                    // enumerated.
                    unstageAllEnabled = _stagedFiles != null && _stagedFiles.Any(x => x.IsStaged) || _workingCopyFiles != null && _workingCopyFiles.Any(x => x.IsStaged);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Exception while retrieving files");
                }

                return unstageAllEnabled;
            }
            set
            {
                // A value set here is stored and announced, but the next read of the getter
                // replaces it with the value computed from the collections.
                if (value != unstageAllEnabled)
                {
                    unstageAllEnabled = value;
                    OnPropertyChanged(nameof(UnstageAllEnabled));
                }
            }
        }

        /// <summary>
        /// Same scheme as UnstageAllEnabled, testing IsUnstaged instead. It is true when either
        /// collection holds a record with IsUnstaged, and the last cached value is kept when
        /// enumeration fails.
        /// </summary>
        public bool StageAllEnabled
        {
            get
            {
                try
                {
                    stageAllEnabled = _stagedFiles != null && _stagedFiles.Any(x => x.IsUnstaged) || _workingCopyFiles != null && _workingCopyFiles.Any(x => x.IsUnstaged);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Exception while retrieving files");
                }

                return stageAllEnabled;
            }
            set
            {
                if (value != stageAllEnabled)
                {
                    stageAllEnabled = value;
                    OnPropertyChanged(nameof(StageAllEnabled));
                }
            }
        }

        #endregion WorkingFiles

        public FileStatusStagingViewMode StagingViewMode
        {
            get { return _stagingViewMode; }
            set
            {
                // StagingViewModeUpdatedEvent is raised on every assignment, including one that
                // leaves the mode unchanged.
                SetProperty(ref _stagingViewMode, value);
                StagingViewModeUpdatedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Assigned in SetupSelect. The protected setter lets derived classes install their own
        /// command; UnstageAllCommand can only be set here.
        /// </summary>
        public ReactiveCommand<Unit, Unit> StageAllCommand { get; protected set; }

        public ReactiveCommand<Unit, Unit> UnstageAllCommand { get; private set; }

        public bool StageAllChecked
        {
            get { return _stageAllChecked; }
            set
            {
                SetProperty(ref _stageAllChecked, value);
                // ActivityInProgress is recomputed only from this setter and FileListInProgress.
                // This is why the async staging methods clear StagingUnstagingInProgress before
                // resetting StageAllChecked.
                ActivityInProgress = FileListInProgress || StagingUnstagingInProgress;
            }
        }

        public bool FileListInProgress
        {
            get { return _fileListInprogress; }
            set
            {
                SetProperty(ref _fileListInprogress, value);
                ActivityInProgress = FileListInProgress || StagingUnstagingInProgress;
            }
        }

        public bool UnstageAllChecked
        {
            get { return _unstageAllChecked; }
            set
            {
                SetProperty(ref _unstageAllChecked, value);
            }
        }

        /// <summary>
        /// Derived state: true while the file list is loading or staging or unstaging is running,
        /// as of the last recompute.
        /// </summary>
        public bool ActivityInProgress
        {
            get { return _activityInProgress; }
            private set
            {
                SetProperty(ref _activityInProgress, value);
            }
        }

        public bool SuppressCheckboxStaging
        {
            get { return _suppressCheckboxStaging; }
            set { SetProperty(ref _suppressCheckboxStaging, value); }
        }

        /// <summary>
        /// Created on first read. The same list is handed to the process dialog manager when tasks
        /// start, and ManageDialog removes finished dialogs from it.
        /// </summary>
        public List<AbstractDialogViewModel> ProcessDialogs
        {
            get
            {
                if (_processDialogs == null)
                    _processDialogs = new List<AbstractDialogViewModel>();
                return _processDialogs;
            }
        }

        public ICommand StageFileCommand
        {
            get
            {
                // Created once on first read. A parameter that is not a FileStatusRecord reaches
                // StageFile as null. After staging, UpdateViewMode switches a None view to Split.
                if (_stageFileCommand == null)
                    _stageFileCommand = new RelayCommand((p) =>
                    {
                        StageFile(p as Model.FileStatusRecord);
                        UpdateViewMode();
                    });
                return _stageFileCommand;
            }
        }

        #endregion Properties

        #region Selection

        /// <summary>
        /// Returns a new list. In tree modes it copies AllFiles unfiltered. In FlatList it takes
        /// staged records, then working-copy records, keeping only File and NewFile types (and the
        /// split layout's Staged and Unstaged), so folders are dropped. A record present in both
        /// collections appears twice.
        /// </summary>
        public override IEnumerable<Model.FileStatusRecord> AllFileRecords()
        {
            // The branch tests only for Split. Every other mode, tree layouts included, copies
            // AllFiles unfiltered. In Split, staged records keep File, NewFile and Staged types,
            // and working-copy records keep File, NewFile and Unstaged types.
            var files = new List<Model.FileStatusRecord>();
            if (StagingViewMode != FileStatusStagingViewMode.Split)
            {
                foreach (var f in FileListViewModel.AllFiles)
                {
                    files.Add(f);
                }
            }
            else
            {
                if (StagedFiles != null)
                {
                    foreach (var f in StagedFiles)
                    {
                        if (f.Type == Model.FileStatusRecord.FileStatusEntityType.File || f.Type == Model.FileStatusRecord.FileStatusEntityType.NewFile || f.Type == Model.FileStatusRecord.FileStatusEntityType.Staged)
                        {
                            files.Add(f);
                        }
                    }
                }

                if (WorkingCopyFiles != null)
                {
                    foreach (var f in WorkingCopyFiles)
                    {
                        if (f.Type == Model.FileStatusRecord.FileStatusEntityType.File || f.Type == Model.FileStatusRecord.FileStatusEntityType.NewFile || f.Type == Model.FileStatusRecord.FileStatusEntityType.Unstaged)
                        {
                            files.Add(f);
                        }
                    }
                }
            }
            
            return files;
        }

        public override void RaiseCheckedFileStateChangedEvent()
        {
            CheckedFileStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Selecting in one list clears the other so only one list holds a selection at a time. The
        /// sender is matched by reference against the current list instances. Suppression is
        /// switched on around the clear so the cleared list does not raise its own selection
        /// change, which would call back here and clear the list the user just selected in.
        /// </summary>
        private void ResetFileListSelections(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, StagedFileListViewModel))
            {
                UnstagedFileListViewModel.SuppressRaisingSelectionChanged = true;
                UnstagedFileListViewModel.RaiseClearSelection();
                UnstagedFileListViewModel.SuppressRaisingSelectionChanged = false;
            }
            if (ReferenceEquals(sender, UnstagedFileListViewModel))
            {
                StagedFileListViewModel.SuppressRaisingSelectionChanged = true;
                StagedFileListViewModel.RaiseClearSelection();
                StagedFileListViewModel.SuppressRaisingSelectionChanged = false;
            }
        }

        /// <summary>
        /// Every routed command is forwarded to the selected tab's view model and can execute only
        /// when that view model exists and its own CanExecute check allows it. AddCommand and
        /// StageCommand share the same predicate and action. An exception while registering is
        /// swallowed, so commands registered before it stay and the rest are skipped.
        /// </summary>
        protected override void RegisterCommands()
        {
            try
            {
                RegisterCommand(RoutedCommands.AddCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteStage(),
                    p => SelectedTabVM.Stage());
                RegisterCommand(RoutedCommands.TrackInGitLfsCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteTrackInGitLfs(),
                    p => SelectedTabVM.TrackInGitLfs());
                RegisterCommand(RoutedCommands.AddRemoveCommand,
                    p => SelectedTabVM != null,
                    p =>
                        SelectedTabVM.AddRemove());
                RegisterCommand(RoutedCommands.RemoveCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteRemove(),
                    p => SelectedTabVM.Remove());
                RegisterCommand(RoutedCommands.StageCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteStage(),
                    p => SelectedTabVM.Stage());
                RegisterCommand(RoutedCommands.UnstageCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteUnstage(),
                    p => SelectedTabVM.Unstage());
                // The single and multiple toggle commands share one predicate and differ only in
                // how the parameter is cast: one record or a sequence of records. Either cast
                // yields null on a mismatched type.
                RegisterCommand(RoutedCommands.ToggleStagingCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteToggleStaging(),
                    p => SelectedTabVM.ToggleStaging(p as Model.IFileStatusRecord));
                RegisterCommand(RoutedCommands.ToggleStagingMultipleCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteToggleStaging(),
                    p => SelectedTabVM.ToggleStaging(p as IEnumerable<Model.IFileStatusRecord>));
                RegisterCommand(RoutedCommands.DiscardSelectedCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteDiscardSelected(),
                    p => SelectedTabVM.DiscardSelected());
                RegisterCommand(RoutedCommands.ExternalDiffCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteExternalDiff(),
                    p => SelectedTabVM.ExternalDiff());
                RegisterCommand(RoutedCommands.IgnoreCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteIgnore(),
                    p => SelectedTabVM.Ignore());
                RegisterCommand(RoutedCommands.ResolveExtMergeCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteResolveAction(),
                    p => SelectedTabVM.ResolveExtMerge());
                RegisterCommand(RoutedCommands.ResolveUsingTheirsCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteResolveAction(),
                    p => SelectedTabVM.ResolveUsingTheirs());
                RegisterCommand(RoutedCommands.ResolveRestartMergeCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteResolveRestartUnresolveAction(),
                    p => SelectedTabVM.ResolveRestartMerge());
                RegisterCommand(RoutedCommands.ResolveUsingMineCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteResolveAction(),
                    p => SelectedTabVM.ResolveUsingMine());
                RegisterCommand(RoutedCommands.ResolveMarkResolvedCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteResolveAction(),
                    p => SelectedTabVM.ResolveMarkResolved());
                RegisterCommand(RoutedCommands.ResolveMarkUnresolvedCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteResolveRestartUnresolveAction(),
                    p => SelectedTabVM.ResolveMarkUnresolved());
                RegisterCommand(RoutedCommands.CopyPathCommand,
                    p => CanExecuteCopyPath(),
                    p => SelectedTabVM.CopyPath());
                RegisterCommand(RoutedCommands.LogSelectedCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteLogSelected(),
                    p => SelectedTabVM.LogSelected());
                RegisterCommand(RoutedCommands.BlameSelectedCommand,
                    p => SelectedTabVM != null && SelectedTabVM.CanExecuteBlameSelected(),
                    p => SelectedTabVM.BlameSelected());
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Unlike the other predicates, the copy-path check sits in its own method, with the same
        /// null guard.
        /// </summary>
        private bool CanExecuteCopyPath()
        {
            return SelectedTabVM != null && SelectedTabVM.CanExecuteCopyPath();
        }

        /// <summary>
        /// Depth-first collection of leaf nodes only, in tree order. Folder nodes are descended
        /// into but not returned. For a folder A holding leaves a1 and a2, followed by leaf b, the
        /// result is [a1, a2, b]. A null input gives an empty list.
        /// </summary>
        private IEnumerable<Model.FileStatusTreeViewNode> GetAllTreeViewLeafNodes(IEnumerable<Model.FileStatusTreeViewNode> nodes)
        {
            var leaves = new List<Model.FileStatusTreeViewNode>();
            if (nodes != null)
            {
                foreach (var n in nodes)
                {
                    if (n.IsLeaf)
                        leaves.Add(n);
                    else
                        leaves.AddRange(GetAllTreeViewLeafNodes(n.Children.Cast<Model.FileStatusTreeViewNode>()));
                }
            }
            return leaves;
        }

        #region Public

        /// <summary>
        /// Opening on double-click requires the selected tab's view model to implement
        /// IRepoTabBaseViewModel; the cast throws otherwise.
        /// </summary>
        public override void RaiseFileSelectionDoubleClicked(object sender, EventArgs eventArgs)
        {
            ((IRepoTabBaseViewModel)SelectedTabVM).OpenSelection(false, true);
        }

        /// <summary>
        /// The flags are independent, so one call can mark matching records in several collections.
        /// With all flags false nothing changes.
        /// </summary>
        public void SelectFileRecords(IEnumerable<Model.FileStatusRecord> records, bool selectStagedFiles = false, bool selectWorkingCopyFiles = false, bool selectAnyFile = false)
        {
            if (selectStagedFiles) SelectFilesForCollections(StagedFiles, records);
            if (selectWorkingCopyFiles) SelectFilesForCollections(WorkingCopyFiles, records);
            if (selectAnyFile) SelectFilesForCollections(FileListViewModel.AllFiles, records);
        }

        /// <summary>
        /// Only sets IsSelected to true on records found in recordsToSelect, using their default
        /// equality. Records already selected that are not in the list stay selected. The lookup
        /// runs recordsToSelect once per collection item, so cost grows with the product of both
        /// sizes.
        /// </summary>
        private void SelectFilesForCollections(IEnumerable<Model.FileStatusRecord> collection, IEnumerable<Model.FileStatusRecord> recordsToSelect)
        {
            if (collection != null && recordsToSelect != null)
            {
                foreach (var cr in collection)
                {
                    if (recordsToSelect.Contains(cr))
                    {
                        cr.IsSelected = true;
                    }
                }
            }
        }

        #endregion Selection

        #region Events

        public event EventHandler<FileIndexSelectionEventArgs> WorkingCopySelectedFileIndexChanged;

        /// <summary>
        /// Only raises the event with the index; the view handling
        /// WorkingCopySelectedFileIndexChanged performs the selection.
        /// </summary>
        public void SelectWorkingCopyFileIndex(int idx)
        {
            WorkingCopySelectedFileIndexChanged?.Invoke(this, new FileIndexSelectionEventArgs { Index = idx });
        }

        public event EventHandler<FileIndexSelectionEventArgs> StagedSelectedFileIndexChanged;

        /// <summary>
        /// Same pattern as the working-copy variant, but for the staged list.
        /// </summary>
        public void SelectStagingFileIndex(int idx)
        {
            StagedSelectedFileIndexChanged?.Invoke(this, new FileIndexSelectionEventArgs { Index = idx });
        }

        public event EventHandler<FileIndexSelectionEventArgs> SelectedFileIndexChanged;

        /// <summary>
        /// Same pattern again, for the single combined list.
        /// </summary>
        public void SelectFileIndex(int idx)
        {
            SelectedFileIndexChanged?.Invoke(this, new FileIndexSelectionEventArgs { Index = idx });
        }

        /// <summary>
        /// Carries the index the view should select; this class sets no range on it.
        /// </summary>
        public class FileIndexSelectionEventArgs : EventArgs
        {
            public int Index { get; set; }
        }

        public event EventHandler<EventArgs> StagingViewModeUpdatedEvent;

        /// <summary>
        /// Pre-order flattening that keeps every node's record, folders included. A folder F
        /// holding x and y gives [F, x, y]. A null input gives an empty list.
        /// </summary>
        protected IEnumerable<Model.FileStatusRecord> FileTreeToFlatList(IEnumerable<Model.FileStatusTreeViewNode> nodes)
        {
            var records = new List<Model.FileStatusRecord>();
            if (nodes != null)
            {
                foreach (var n in nodes)
                {
                    records.Add(n.FileRecord);
                    records.AddRange(FileTreeToFlatList(n.Children.Cast<Model.FileStatusTreeViewNode>()));
                }
            }
            return records;
        }

        /// <summary>
        /// Raised by UpdateViewMode after a stage action switches the view out of None.
        /// </summary>
        internal event EventHandler<AbstractWorkingCopyFileListContainerViewModelEventArgs> FileStagedFromNoStagingViewEventHandler;

        /// <summary>
        /// Staging from the None mode moves the view to Split and notifies listeners. In any other
        /// mode this does nothing.
        /// </summary>
        protected void UpdateViewMode()
        {
            if (StagingViewMode == FileStatusStagingViewMode.None)
            {
                StagingViewMode = FileStatusStagingViewMode.Split;

                FileStagedFromNoStagingViewEventHandler?.Invoke(this, new AbstractWorkingCopyFileListContainerViewModelEventArgs(this));
            }
        }

        #endregion Events
        /// <summary>
        /// Shared by all instances. Used only to record enumeration failures in the enabled-flag
        /// getters.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractWorkingCopyFileListContainerViewModel));
        /// <summary>
        /// Both flags start true so the bulk actions look enabled until the first getter read
        /// recomputes them.
        /// </summary>
        private bool unstageAllEnabled = true;
        private bool stageAllEnabled = true;
        private bool _activityInProgress;
        private bool _fileListInprogress;
        /// <summary>
        /// Filled lazily through ProcessDialogs.
        /// </summary>
        private List<AbstractDialogViewModel> _processDialogs;
        private bool _stageAllChecked;
        private IFileListViewModel _stagedFileListViewModel;
        private ObservableCollection<Model.FileStatusRecord> _stagedFiles;
        private ObservableCollection<Model.FileStatusTreeViewNode> _stagedFileTree;
        private ICommand _stageFileCommand;
        private FileStatusStagingViewMode _stagingViewMode;
        private bool _suppressCheckboxStaging;
        private bool _unstageAllChecked;
        private IFileListViewModel _unstagedFileListViewModel;
        private ObservableCollection<Model.FileStatusTreeViewNode> _unstagedFileTree;
        private ObservableCollection<Model.FileStatusRecord> _workingCopyFiles;
        private IConfigurationManager _configurationManager;
        /// <summary>
        /// Backs StagingUnstagingInProgress, which the bulk commands observe to decide whether they
        /// can execute.
        /// </summary>
        private bool _stagingUnstagingInProgress;

        #endregion

        /// <summary>
        /// Raised by RaiseCheckedFileStateChangedEvent and by StageUnstageFile when checkbox
        /// staging is not applied directly.
        /// </summary>
        public event EventHandler<EventArgs> CheckedFileStateChanged;
        /// <summary>
        /// Builds stage processes from the records and runs them as quiet process dialogs tracked
        /// in ProcessDialogs. Both callbacks end in CompleteStageFilesProcess, so success and
        /// failure follow the same cleanup path.
        /// </summary>
        public void StageFiles(IEnumerable<Model.FileStatusRecord> records)
        {
            var procs = records.StageFilesProcesses(Repository);
            ProcessDialogViewManager.StartTasksQuietly(ProcessDialogs, Repository, procs, Labels.StagingFiles, StageFilesCompleted,
                StageFilesProcessCompleted);
        }

        /// <summary>
        /// Delegates to the selected repository tab and holds StagingUnstagingInProgress true while
        /// awaiting, which disables both bulk commands. Clearing the flag before resetting
        /// StageAllChecked lets ActivityInProgress be recomputed as false.
        /// </summary>
        public async Task StageFilesAsync(IEnumerable<Model.FileStatusRecord> records)
        {
            StagingUnstagingInProgress = true;

            await RepositoryTabContainerViewModel.SelectedRepoTabViewModel
                .StageAsync(records);
            
            StagingUnstagingInProgress = false;
            StageAllChecked = false;
        }

        /// <summary>
        /// Wraps one record in a list so single-file staging shares the batch path.
        /// </summary>
        protected void StageFile(Model.FileStatusRecord record)
        {
            StageFiles(new List<Model.FileStatusRecord> { record });
        }

        /// <summary>
        /// Turns off repository update notifications before the unstage processes start.
        /// UpdateRepoStatus, reached through either completion callback, turns them back on and
        /// requests a refresh.
        /// </summary>
        public void UnstageFiles(IEnumerable<Model.FileStatusRecord> records)
        {
            var procs = records.UnstageFilesProcesses(Repository);
            Repository.SuppressUpdates = true;
            ProcessDialogViewManager.StartTasksQuietly(ProcessDialogs, Repository, procs, Labels.UnstagingFiles, UnstageFilesCompleted,
                UnstageFilesProcessCompleted);
        }

        /// <summary>
        /// Same pattern as StageFilesAsync: the flag stays true for the duration of the tab's
        /// UnstageAsync call.
        /// </summary>
        public async Task UnstageFilesAsync(IEnumerable<Model.FileStatusRecord> records)
        {
            StagingUnstagingInProgress = true;

            await RepositoryTabContainerViewModel.SelectedRepoTabViewModel
                .UnstageAsync(records);
            
            StagingUnstagingInProgress = false;
            StageAllChecked = false;
        }

        /// <summary>
        /// Wraps one record in a list so single-file unstaging shares the batch path.
        /// </summary>
        protected void UnstageFile(Model.FileStatusRecord record)
        {
            UnstageFiles(new List<Model.FileStatusRecord> { record });
        }

        /// <summary>
        /// Applies a checkbox toggle directly only in Fluid or Split mode with checkbox staging not
        /// suppressed. There a NewFile record is staged and a File record is unstaged, and other
        /// types are left alone. In any other mode, or when suppressed, only
        /// CheckedFileStateChanged is raised.
        /// </summary>
        protected void StageUnstageFile(Model.FileStatusRecord record)
        {
            if ((StagingViewMode == FileStatusStagingViewMode.Fluid || StagingViewMode == FileStatusStagingViewMode.Split) && !SuppressCheckboxStaging)
            {
                if (record.Type == Model.FileStatusRecord.FileStatusEntityType.NewFile)
                    StageFile(record);
                else if (record.Type == Model.FileStatusRecord.FileStatusEntityType.File)
                    UnstageFile(record);
            }
            else
            {
                RaiseCheckedFileStateChangedEvent(); //needs to raise events to change the state of parent node, top node etc.
            }
        }

        /// <summary>
        /// Chooses the records to unstage by mode. In Split it takes every non-null staged record;
        /// if StagedFiles is null, records stays null and is passed on as is. Otherwise it takes
        /// the non-null AllFiles entries of type File. The queries are lazy and are enumerated only
        /// when the tab consumes them.
        /// </summary>
        protected async Task UnstageAllAsync()
        {
            StagingUnstagingInProgress = true;
            IEnumerable<Model.FileStatusRecord> records = null;

            if (StagingViewMode == FileStatusStagingViewMode.Split)
            {
                if (StagedFiles != null)
                    records = StagedFiles.Where(x => x != null);
            }
            else
                records = FileListViewModel.AllFiles.Where(x => x != null).Where(x => x.Type == Model.FileStatusRecord.FileStatusEntityType.File);

            await UnstageFilesAsync(records);
        }

        /// <summary>
        /// Both stage callbacks share CompleteStageFilesProcess, whatever the return code.
        /// </summary>
        protected void StageFilesProcessCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            CompleteStageFilesProcess(dlg, returnCode);
        }

        /// <summary>
        /// Same cleanup as StageFilesProcessCompleted.
        /// </summary>
        protected void StageFilesCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            CompleteStageFilesProcess(dlg, returnCode);
        }

        /// <summary>
        /// Settles the dialog first, then re-enables updates and refreshes the repository, and
        /// finally clears StageAllChecked.
        /// </summary>
        private void CompleteStageFilesProcess(AbstractDialogViewModel dlg, int returnCode)
        {
            ManageDialog(dlg, returnCode);
            UpdateRepoStatus();
            StageAllChecked = false;
        }

        /// <summary>
        /// Both unstage callbacks share CompleteUnstageFilesProcess.
        /// </summary>
        protected void UnstageFilesProcessCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            CompleteUnstageFilesProcess(dlg, returnCode);
        }

        /// <summary>
        /// Same cleanup as UnstageFilesProcessCompleted.
        /// </summary>
        protected void UnstageFilesCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            CompleteUnstageFilesProcess(dlg, returnCode);
        }

        /// <summary>
        /// Same order as the staging completion, except that it sets UnstageAllChecked to true
        /// instead of clearing a checkbox.
        /// </summary>
        private void CompleteUnstageFilesProcess(AbstractDialogViewModel dlg, int returnCode)
        {
            ManageDialog(dlg, returnCode);
            UpdateRepoStatus();
            UnstageAllChecked = true;
        }

        /// <summary>
        /// Lifts the suppression set by UnstageFiles, then asks the repository monitor for a manual
        /// update of this repository's path.
        /// </summary>
        private void UpdateRepoStatus()
        {
            Repository.SuppressUpdates = false;
            RepositoryMonitorManager.RepoMonitor.RaiseManualRepoUpdate(Repository.Path, true, false, true);
        }

        /// <summary>
        /// A failed process whose dialog is not already on top is pushed onto the repository's
        /// dialog stack so it becomes visible. Otherwise, on a ReturnCodeOk result or when the
        /// dialog is already on top, it is dropped from ProcessDialogs and the top dialog is
        /// popped.
        /// </summary>
        private void ManageDialog(AbstractDialogViewModel dlg, int returnCode)
        {
            if (returnCode != AbstractDialogViewModel.ReturnCodeOk
                && !RepositoryTabContainerViewModel.GetDialogContainer(Repository).IsDialogTopOfTheStack(dlg))
            {
                RepositoryTabContainerViewModel.GetDialogContainer(Repository).PushDialog(dlg);
            }
            else
            {
                ProcessDialogs.Remove(dlg);
                RepositoryTabContainerViewModel.GetDialogContainer(Repository).PopDialog();
            }
        }

        /// <summary>
        /// Outside Split this stages AllFiles entries of type NewFile or NewFolder. In Split it
        /// stages every working-copy record. After staging, UpdateViewMode moves a None view to
        /// Split.
        /// </summary>
        public async Task StageAllAsync()
        {
            StagingUnstagingInProgress = true;

            var records = StagingViewMode != FileStatusStagingViewMode.Split
                ? FileListViewModel.AllFiles.Where(x =>
                    x.Type == Model.FileStatusRecord.FileStatusEntityType.NewFile ||
                    x.Type == Model.FileStatusRecord.FileStatusEntityType.NewFolder)
                : WorkingCopyFiles.EmptyIfNull();

            await StageFilesAsync(records);
            UpdateViewMode();
        }

        /// <summary>
        /// Depth-first search that stops at the first selected node of type File or Folder.
        /// Children are visited only when HasChildren is true, and a null input returns false.
        /// </summary>
        public bool AnyStagedTreeViewNodeSelected(IEnumerable<Model.FileStatusTreeViewNode> nodes)
        {
            if (nodes != null)
            {
                foreach (var n in nodes)
                {
                    if (n.IsSelected &&
                        (n.Type == Model.FileStatusRecord.FileStatusEntityType.File || n.Type == Model.FileStatusRecord.FileStatusEntityType.Folder))
                        return true; //  Go on the assumption that any one file being selected from the staged section means we can proceed.
                    if (n.HasChildren)
                    {
                        if (AnyStagedTreeViewNodeSelected(n.Children.Cast<Model.FileStatusTreeViewNode>()))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Non-recursive mode returns a selected node's own record without its children and
        /// descends only into unselected nodes. Recursive mode returns only leaf records, and a
        /// selected folder passes ignoreSelectedState down so all its leaves count. For a selected
        /// folder F holding unselected leaves x and y, recursive gives [x, y] and non-recursive
        /// gives [F].
        /// </summary>
        public IEnumerable<Model.FileStatusRecord> GetSelectedFileStatusRecords(IEnumerable<Model.FileStatusTreeViewNode> nodes, bool recursive, bool ignoreSelectedState = false)
        {
            List<Model.FileStatusRecord> selectedFiles = new List<Model.FileStatusRecord>();
            if (nodes != null)
            {
                foreach (var n in nodes)
                {
                    if (!recursive)
                    {
                        if (n.IsSelected)
                            selectedFiles.Add(n.FileRecord);
                        else
                            selectedFiles.AddRange(GetSelectedFileStatusRecords(n.Children.Cast<Model.FileStatusTreeViewNode>(), recursive, ignoreSelectedState || n.IsSelected));
                    }
                    else
                    {
                        // | binds tighter than &&, so this reads as IsLeaf && (IsSelected |
                        // ignoreSelectedState).
                        if (n.IsLeaf && n.IsSelected | ignoreSelectedState)
                            selectedFiles.Add(n.FileRecord);
                        else if (!n.IsLeaf)
                            selectedFiles.AddRange(GetSelectedFileStatusRecords(n.Children.Cast<Model.FileStatusTreeViewNode>(), recursive, ignoreSelectedState || n.IsSelected));
                    }
                }
            }

            return selectedFiles;
        }

        #region Selection

        /// <summary>
        /// Clears the base selection first, then each list that is assigned.
        /// </summary>
        public override void ClearSelection()
        {
            base.ClearSelection();
            StagedFileListViewModel?.RaiseClearSelection();
            UnstagedFileListViewModel?.RaiseClearSelection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set by the async stage and unstage methods. The bulk commands observe it through
        /// WhenAnyValue, so changing it enables or disables them immediately.
        /// </summary>
        public bool StagingUnstagingInProgress
        {
            get { return _stagingUnstagingInProgress; }
            set { SetProperty(ref _stagingUnstagingInProgress, value); }
        }

        #endregion
    }
}
