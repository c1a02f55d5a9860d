/*
 * Drives a split working-copy view in which unstaged and staged files sit in two separate file
 * lists, each shown either flat or as a tree. Once the unstaged list and its file collection
 * exist, SetupSelect builds the stage-selected and unstage-selected commands, whose enablement
 * tracks selection in both forms of each list. Those commands, the toggle handler and
 * drag-and-drop all gather records and pass them to the inherited stage and unstage methods. Sort
 * order and search text set here are pushed to every child list, and a sort change made in a child
 * list is sent back through SortDescription so all lists keep the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.ViewModel.FileLists;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Container;

/// <summary>
/// Ties this view model type to its container view type through a type converter.
/// </summary>
[TypeConverter(typeof(ViewModelToViewConverter<WorkingCopySplitFileListContainerViewModel, View.Container.WorkingCopySplitFileListContainerView>))]
public class WorkingCopySplitFileListContainerViewModel : AbstractWorkingCopyFileListContainerViewModel, GongSolutions.Wpf.DragDrop.IDropTarget
{
    /// <summary>
    /// Defaults to the split staging layout. The WhenAny subscription fires whenever the unstaged
    /// list view model or its file collection is replaced, and each firing rebuilds both selection
    /// commands; the projected bool is ignored, so SetupSelect does its own null check.
    /// </summary>
    public WorkingCopySplitFileListContainerViewModel(Repository repo, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, IProcessDialogViewManager processDialogViewManager, IConfigurationManager configurationManager)
        : base(repo, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, processDialogViewManager, configurationManager)
    {
        UnstageAllChecked = true;
        StageAllChecked = false;
        StagingViewMode = FileStatusStagingViewMode.Split;

        this.WhenAny(x => x.UnstagedFileListViewModel, x => x.UnstagedFileListViewModel.AllFiles, (vm, allFiles) => vm.Value != null && allFiles.Value != null)
            .Subscribe(p => SetupSelect());
    }

    /// <summary>
    /// Backing field for StageSelectedCommand.
    /// </summary>
    private ReactiveCommand<Unit, Unit> _stageSelectedCommand;

    /// <summary>
    /// Runs again after every replacement of the unstaged list or its files, so each call builds
    /// new command instances and swaps them in through setters that raise change notifications,
    /// letting bound buttons pick up the new commands.
    /// </summary>
    private void SetupSelect()
    {
        if (UnstagedFileListViewModel == null || UnstagedFileListViewModel.AllFiles == null) return;

        // AutoRefresh re-runs the filter whenever an item's IsSelected changes, and the selected
        // count is turned into a bool on the dispatcher thread. Merge forwards whichever stream
        // emitted last, so enablement follows the most recent change in either the flat list or
        // the tree; for example, selecting one flat file emits true even if the tree stream last
        // emitted false.
        var stageSelectedCanExecute = UnstagedFileListViewModel.AllFiles
            .ToObservableChangeSet()
            .AutoRefresh(file => file.IsSelected)
            .Filter(file => file.IsSelected)
            .ToCollection()
            .ObserveOnDispatcher()
            .Select(items => items.Count > 0)
            .Merge(UnstagedFileListViewModel.FileTree
                .ToObservableChangeSet()
                .AutoRefresh(file => file.IsSelected)
                .Filter(file => file.IsSelected || IsAnyFolderSelected(file))
                .ToCollection()
                .ObserveOnDispatcher()
                .Select(items => items.Count > 0));

        // CreateFromTask keeps the command disabled while StageSelectedAsync is running, as well
        // as whenever the observable last reported false.
        StageSelectedCommand = ReactiveCommand.CreateFromTask(StageSelectedAsync, stageSelectedCanExecute);

        // Same construction over the staged list, used as the CanExecute of the unstage command.
        var unstageSelectedCanExecute = StagedFileListViewModel.AllFiles
            .ToObservableChangeSet()
            .AutoRefresh(file => file.IsSelected)
            .Filter(file => file.IsSelected)
            .ToCollection()
            .ObserveOnDispatcher()
            .Select(items => items.Count > 0)
            .Merge(StagedFileListViewModel.FileTree
                .ToObservableChangeSet()
                .AutoRefresh(file => file.IsSelected)
                .Filter(file => file.IsSelected || IsAnyFolderSelected(file))
                .ToCollection()
                .ObserveOnDispatcher()
                .Select(items => items.Count > 0));

        UnstageSelectedCommand = ReactiveCommand.CreateFromTask(UnstageSelectedAsync, unstageSelectedCanExecute);
    }
    
    private static bool IsAnyFolderSelected(FileStatusTreeViewNode file)
    {
        return true;
    }

    /// <summary>
    /// The private setter means only SetupSelect replaces the command; SetProperty notifies
    /// bindings of each swap.
    /// </summary>
    public ReactiveCommand<Unit, Unit> StageSelectedCommand
    {
        get => _stageSelectedCommand;
        private set => SetProperty(ref _stageSelectedCommand, value);
    }
    
    private ReactiveCommand<Unit, Unit> _unstageSelectedCommand;

    public ReactiveCommand<Unit, Unit> UnstageSelectedCommand
    {
        get => _unstageSelectedCommand;
        private set => SetProperty(ref _unstageSelectedCommand, value);
    }

    /// <summary>
    /// True when any record in the staged list is selected. In tree mode it searches the flattened
    /// staged tree, otherwise the flat StagedFiles list, and a null list yields false. Other
    /// members use it to decide which flat list to read the selection from.
    /// </summary>
    public override bool SelectionIsStagingArea
    {
        get => StagedFileListViewModel.SupportsTree
            ? StagedFileListViewModel.FileTree.FlattenFileRecords().Any(x => x.IsSelected)
            : StagedFiles != null && StagedFiles.Any(x => x.IsSelected);
    }

    public override FileStatusSorting SortDescription
    {
        // Falls back to path order when there is no main file list.
        get => FileListViewModel != null ? FileListViewModel.SortDescription : FileStatusSorting.PathAlphabetically;
        // Writes the same sort to each of the three list view models that exist, then raises
        // change notification. Calling OnFileSortChanged with this as sender reaches the base
        // handler, so it does not loop back into this setter.
        set
        {
            if (FileListViewModel != null) FileListViewModel.SortDescription = value;

            if (UnstagedFileListViewModel != null) UnstagedFileListViewModel.SortDescription = value;

            if (StagedFileListViewModel != null) StagedFileListViewModel.SortDescription = value;

            OnPropertyChanged(nameof(SortDescription));
            OnFileSortChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Starts with every selected record in the unstaged flat list, then adds files reached through
    /// the tree: all descendants of a selected top-level node or, for an unselected top-level node,
    /// the descendants of any child folder that is selected or is checked and of folder type. The
    /// combined list is staged in a single StageFilesAsync call.
    /// </summary>
    private async Task StageSelectedAsync()
    {
        var filesToStage = UnstagedFileListViewModel.AllFiles.Where(p => p.IsSelected).ToList();

        foreach (var item in UnstagedFileListViewModel.FileTree)
        {
            if (item.IsSelected)
            {
                var children = item.GetAllChildren();
                if (children != null && children.Any()) filesToStage.Add(children);
            }
            else
            {
                var childFolders = item.GetAllChildFolders();
                foreach (var child in childFolders)
                {
                    if (child.IsSelected || child.Checked == true && child.Type == FileStatusRecord.FileStatusEntityType.Folder)
                    {
                        var children = child.GetAllChildren();
                        if (children != null && children.Any()) filesToStage.Add(children);
                    }
                }
            }
        }

        await StageFilesAsync(filesToStage.AsEnumerable());
    }
    
    /// <summary>
    /// Uses the selected records in the staged flat list and walks the staged tree only when that
    /// selection is empty. The walk takes all descendants of a selected top-level node; otherwise
    /// it takes the descendants of child folders that are selected or are checked and of file type.
    /// </summary>
    private async Task UnstageSelectedAsync()
    {
        var filesToUnstage = StagedFileListViewModel.AllFiles.Where(p => p.IsSelected).ToList();

        if (!filesToUnstage.Any())
        {
            foreach(var item in StagedFileListViewModel.FileTree)
            {
                if (item.IsSelected)
                {
                    var itemChildren = item.GetAllChildren();
                    if (itemChildren != null && itemChildren.Any()) filesToUnstage.Add(itemChildren);
                    continue;
                }
                var childFolders = item.GetAllChildFolders();
                foreach (var child in childFolders)
                {
                    if (child.IsSelected || child.Checked == true && child.Type == FileStatusRecord.FileStatusEntityType.File)
                    {
                        var children = child.GetAllChildren();
                        if (children != null && children.Any()) filesToUnstage.Add(children);
                    }
                }
            }
        }

        await UnstageFilesAsync(filesToUnstage);
    }

    /// <summary>
    /// Treats unchecked selected records as ones to stage and checked ones as ones to unstage. It
    /// awaits the staging batch before the unstaging batch, then clears IsSelected on the records.
    /// </summary>
    protected override async void ToggleStagingForSelection(object sender, EventArgs e)
    {
        var filesToStage = SelectedFileRecords(true).Where(r => !r.Checked);
        var filesToUnstage = SelectedFileRecords(true).Where(r => r.Checked);

        await StageFilesAsync(filesToStage);
        await UnstageFilesAsync(filesToUnstage);

        foreach (var r in filesToStage)
        {
            r.IsSelected = false;
        }

        foreach (var r in filesToUnstage)
        {
            r.IsSelected = false;
        }
    }

    public override string SearchText
    {
        get => base.SearchText;
        // Stores the text in the base first, then copies the value read back through the getter
        // into both child lists so each pane filters on the same text.
        set
        {
            base.SearchText = value;
            StagedFileListViewModel.SearchText = SearchText;
            UnstagedFileListViewModel.SearchText = SearchText;
        }
    }

    /// <summary>
    /// Fixed values: this container always reports staging support and never reports itself as the
    /// working-copy display.
    /// </summary>
    public override bool DvcsSupportsStaging => true;

    public override bool IsDisplayingWorkingCopy
    {
        get => false;
    }

    public bool ShowStageSelectedButtons => true;

    public void DragEnter(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
    {
    }

    /// <summary>
    /// A drop is refused when there is no drag info or when source and target resolve to the same
    /// list. Any drag between two different lists shows a move effect with an insert adorner.
    /// </summary>
    public void DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
    {
        if (dropInfo.DragInfo == null)
        {
            dropInfo.Effects = System.Windows.DragDropEffects.None;
        }
        else
        {
            var sourceSet = DragAndDropHelper.GetDragDropList(dropInfo.DragInfo.SourceCollection);
            var targetSet = DragAndDropHelper.GetDragDropList(dropInfo.TargetCollection);

            if (sourceSet == targetSet)
            {
                dropInfo.Effects = System.Windows.DragDropEffects.None;
            }
            else
            {
                dropInfo.Effects = System.Windows.DragDropEffects.Move;
                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
            }
        }
    }

    public void DragLeave(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
    {
    }

    /// <summary>
    /// Only FileStatusRecord items are kept from the dragged data. Direction is decided by list
    /// identity: working copy to staged stages the records, staged to working copy unstages them,
    /// and any other pairing or an empty typed list does nothing.
    /// </summary>
    public void Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
    {
        if (dropInfo.DragInfo == null) return;

        var sourceSet = DragAndDropHelper.GetDragDropList(dropInfo.DragInfo.SourceCollection);
        var targetSet = DragAndDropHelper.GetDragDropList(dropInfo.TargetCollection);

        var draggedItems = DragAndDropHelper.ExtractDraggedItemsFromDropInfo(dropInfo);

        var typedList = new List<FileStatusRecord>();

        foreach (var item in draggedItems)
        {
            if (item is FileStatusRecord draggedItem) typedList.Add(draggedItem);
        }

        if (typedList.Count > 0)
            if (sourceSet == WorkingCopyFiles && targetSet == StagedFiles)
                StageFiles(typedList);
            else if (sourceSet == StagedFiles && targetSet == WorkingCopyFiles)
                UnstageFiles(typedList);
    }

    /// <summary>
    /// When both panes are trees, the search covers both flattened trees, mapping each node to its
    /// FileRecord. Otherwise only one flat list is searched, chosen by SelectionIsStagingArea, with
    /// a null list treated as empty. Records with Unknown or Placeholder status are dropped even
    /// when selected.
    /// </summary>
    public override IList<FileStatusRecord> SelectedFileItemList()
    {
        var searcheableList = UnstagedFileListViewModel.SupportsTree && StagedFileListViewModel.SupportsTree
            ? UnstagedFileListViewModel.FileTree
                .FlattenFileRecords()
                .Concat(StagedFileListViewModel.FileTree.FlattenFileRecords())
                .Select(r => r.FileRecord)
            : SelectionIsStagingArea
                ? StagedFiles.EmptyIfNull()
                : WorkingCopyFiles.EmptyIfNull();

        return searcheableList.Where(
                rec => rec.IsSelected && rec.Status != FileStatus.Unknown &&
                       rec.Status != FileStatus.Placeholder)
            .ToList();
    }

    /// <summary>
    /// Tree mode collects selected records from both trees. Flat mode reads only the staged list
    /// when it holds a selection, and otherwise the working-copy list. The result is ordered by the
    /// current SortDescription and copied into a new list, so later changes to the source lists do
    /// not alter it.
    /// </summary>
    public override IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive)
    {
        var files = new List<FileStatusRecord>();
        var comparer = new FileStatusComparer(SortDescription);

        if (UnstagedFileListViewModel.SupportsTree && StagedFileListViewModel.SupportsTree)
        {
            files.AddRange(UnstagedFileListViewModel.FileTree.GetTreeSelectedFileRecords());
            files.AddRange(StagedFileListViewModel.FileTree.GetTreeSelectedFileRecords());
        }
        else
        {
            if (SelectionIsStagingArea && StagedFiles != null)
                files.AddRange(StagedFiles.Where(x => x.IsSelected));
            else if (WorkingCopyFiles != null) files.AddRange(WorkingCopyFiles.Where(x => x.IsSelected));
        }

        return files.OrderBy(e => e, comparer).ToList();
    }

    /// <summary>
    /// Called when a list's sort changes. Adopting that list's sort through the SortDescription
    /// setter pushes it to every list, and the setter's own call back here, with this as sender,
    /// goes to the base handler. Example: choosing a sort in the staged pane also applies it to the
    /// unstaged list and the main list.
    /// </summary>
    public override void OnFileSortChanged(object sender, EventArgs e)
    {
        if (sender == StagedFileListViewModel)
            SortDescription = StagedFileListViewModel.SortDescription;
        else if (sender == UnstagedFileListViewModel)
            SortDescription = UnstagedFileListViewModel.SortDescription;
        else base.OnFileSortChanged(sender, e);
    }
}
