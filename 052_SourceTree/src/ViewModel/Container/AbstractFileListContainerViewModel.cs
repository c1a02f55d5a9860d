/*
 * Wraps a replaceable IFileListViewModel and forwards its selection, double-click, staging-toggle,
 * checked-state and sort events through weak subscriptions. Selection and sort changes are raised
 * again as this container's own FileSelectionChanged and FileSortChanged events, with the
 * container as sender. The constructor checks and stores the service dependencies, then calls the
 * abstract RegisterCommands, so a subclass's override runs before that subclass's own constructor
 * body. Selection queries read either the file tree or the flat list, depending on SupportsTree.
 * Most members use FileListViewModel without a null check, so it must be assigned before
 * SearchText or the selection members are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceTree.Shared;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.ViewModel.FileLists;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Container;

public abstract class AbstractFileListContainerViewModel : CommandSink, IFileListContainerViewModel
{
    private FileStatus _filter;
    private string _searchText;
    private IFileListViewModel _fileListViewModel;

    public abstract bool DvcsSupportsStaging { get; }
    
    public abstract bool IsDisplayingWorkingCopy { get; }

    public abstract void RaiseCheckedFileStateChangedEvent();

    public abstract IEnumerable<FileStatusRecord> AllFileRecords();

    public abstract void RaiseFileSelectionDoubleClicked(object sender, EventArgs eventArgs);


    protected abstract void RegisterCommands();


    /// <summary>
    /// Every argument except repository must be non-null; repository is stored as given and may be
    /// null. RegisterCommands comes last, so an override can already read every stored manager.
    /// </summary>
    public AbstractFileListContainerViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, ICustomActionsManager customActionsManager,
        ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
        IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, IProcessDialogViewManager processDialogViewManager)
    {
        Require.ArgumentNotNull(() => customActionsManager); CustomActionsManager = customActionsManager;
        Require.ArgumentNotNull(() => schedulerManager); SchedulerManager = schedulerManager;
        Require.ArgumentNotNull(() => repositoryManager); RepositoryManager = repositoryManager;
        Require.ArgumentNotNull(() => repositoryTabContainerViewModel); RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
        Require.ArgumentNotNull(() => traceManager); TraceManager = traceManager;
        Require.ArgumentNotNull(() => dispatcher); Dispatcher = dispatcher;
        Require.ArgumentNotNull(() => accountManager); AccountManager = accountManager;
        Require.ArgumentNotNull(() => failureHandler); FailureHandler = failureHandler;
        Require.ArgumentNotNull(() => dvcsManager); DvcsManager = dvcsManager;
        Require.ArgumentNotNull(() => repositoryMonitorManager); RepositoryMonitorManager = repositoryMonitorManager;
        Require.ArgumentNotNull(() => fileListViewManager); FileListViewManager = fileListViewManager;
        Require.ArgumentNotNull(() => processDialogViewManager); ProcessDialogViewManager = processDialogViewManager;
        Repository = repository;
        RegisterCommands();        
    }

    public Repository Repository { get; private set; }

    public IRepoTabViewModel SelectedTabVM => RepositoryTabContainerViewModel.SelectedRepoTabViewModel;

    public bool SuppressRaisingSelectionChanged
    {
        get { return FileListViewModel.SuppressRaisingSelectionChanged; }
        set { FileListViewModel.SuppressRaisingSelectionChanged = value; }
    }
    /// <summary>
    /// With no list view-model, the getter reports FileStatusSorting.Nothing. The setter still
    /// raises PropertyChanged and FileSortChanged when there is no list to receive the value.
    /// </summary>
    public virtual FileStatusSorting SortDescription
    {
        get { return FileListViewModel != null ? FileListViewModel.SortDescription: FileStatusSorting.Nothing; }
        set
        {
            if (FileListViewModel != null)
                FileListViewModel.SortDescription = value;
            OnPropertyChanged(nameof(SortDescription));
            OnFileSortChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Handlers are detached from the old list before SetProperty and attached to the new one
    /// afterwards. A replaced list therefore stops forwarding events, and no list ever feeds this
    /// container twice. WeakEventManager keeps the list from holding a strong reference back to the
    /// container.
    /// </summary>
    public IFileListViewModel FileListViewModel
    {
        get { return _fileListViewModel; }
        set
        {
            if (_fileListViewModel != null)
            {
                WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_fileListViewModel, nameof(IFileListViewModel.FileSelectionChanged), RaiseFileSelectionChanged);
                WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_fileListViewModel, nameof(IFileListViewModel.FileSelectionDoubleClicked), RaiseFileSelectionDoubleClicked);
                WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_fileListViewModel, nameof(IFileListViewModel.ToggleStagingForSelection), ToggleStagingForSelection);
                WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_fileListViewModel, nameof(IFileListViewModel.FileCheckedChanged), OnFileCheckedStateChanged);
                WeakEventManager<IFileListViewModel, EventArgs>.RemoveHandler(_fileListViewModel, nameof(IFileListViewModel.SortingOrderChanged), OnFileSortChanged);
            }
            base.SetProperty(ref _fileListViewModel, value);
            
            if (_fileListViewModel != null)
            {
                WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_fileListViewModel, nameof(IFileListViewModel.FileSelectionChanged), RaiseFileSelectionChanged);
                WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_fileListViewModel, nameof(IFileListViewModel.FileSelectionDoubleClicked), RaiseFileSelectionDoubleClicked);
                WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_fileListViewModel, nameof(IFileListViewModel.ToggleStagingForSelection), ToggleStagingForSelection);
                WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_fileListViewModel, nameof(IFileListViewModel.FileCheckedChanged), OnFileCheckedStateChanged);
                WeakEventManager<IFileListViewModel, EventArgs>.AddHandler(_fileListViewModel, nameof(IFileListViewModel.SortingOrderChanged), OnFileSortChanged);
            }
        }
    }

    /// <summary>
    /// Flips Checked on each selected record separately, so a mixed selection stays mixed but
    /// inverted. For example, two checked records and one unchecked record become two unchecked and
    /// one checked.
    /// </summary>
    protected virtual void ToggleStagingForSelection(object sender, EventArgs e)
    {
        foreach (var s in SelectedFileRecords(true))
        {
            s.Checked = !s.Checked;
        }
    }

    public FileStatus Filter
    {
        get { return _filter; }
        set { SetProperty(ref _filter, value); }
    }

    /// <summary>
    /// The value is stored and then pushed to the list with no null check, so it throws
    /// NullReferenceException if no list is assigned. The setter raises no PropertyChanged.
    /// </summary>
    public virtual string SearchText 
    {
        get { return _searchText; }
        set
        {
            _searchText = value;
            FileListViewModel.SearchText = _searchText;
        }
    }

    protected void LogSelected()
    {
        SelectedTabVM.LogSelected();
    }


    public IAccountManager AccountManager { get; private set; }
    public ICustomActionsManager CustomActionsManager { get; private set; }
    public ISchedulerManager SchedulerManager { get; private set; }
    public IRepositoryManager RepositoryManager { get; private set; }
    public IRepositoryMonitorManager RepositoryMonitorManager { get; private set; }
    public ITraceManager TraceManager { get; private set; }
    public IFailureHandler FailureHandler { get; private set; }
    public IDispatcher Dispatcher { get; private set; }
    public IDvcsManager DvcsManager { get; private set; }
    public IFileListViewManager FileListViewManager { get; private set; }
    public IProcessDialogViewManager ProcessDialogViewManager { get; }
    public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; private set; }

    /// <summary>
    /// In tree mode every node is flattened and projected to its record; otherwise AllFiles is
    /// used. Only records with IsSelected set are kept, and Placeholder and Ignored records are
    /// dropped. ToList returns a snapshot taken at call time.
    /// </summary>
    public virtual IList<FileStatusRecord> SelectedFileItemList()
    {
        var allFileRecords = !FileListViewModel.SupportsTree
            ? FileListViewModel.AllFiles
            : ViewHelper.FlattenFileRecords(FileListViewModel.FileTree).Select(r => r.FileRecord);

        return allFileRecords.Where(rec => rec.IsSelected).Where(rec => rec.Status != FileStatus.Placeholder && rec.Status != FileStatus.Ignored).ToList();
    }

    public bool DidRestoreSelection
    {
        get { return FileListViewModel.DidRestoreSelection; }
        set { FileListViewModel.DidRestoreSelection = value; }
    }

    /// <summary>
    /// The tree path is taken only when SupportsTree is set and a tree exists. The flat path uses
    /// the sorted list and accepts a record if either IsSelected or Selected is set. Unlike
    /// SelectedFileItemList, it does not filter by status.
    /// </summary>
    public virtual IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive)
    {
        if (FileListViewModel.SupportsTree && FileListViewModel.FileTree != null)
        {
            return ViewHelper.GetTreeSelectedFileRecords(FileListViewModel.FileTree);
        }
        else
        {
            // Where is lazy, so the result reflects selection state at the moment it is
            // enumerated, not at the moment of the call.
            return FileListViewModel.SortedAllFiles.Where(x => x.IsSelected || x.Selected);
        }
    }

    public virtual void ClearSelection()
    {
        // Does nothing when no list view-model is assigned.
        FileListViewModel?.RaiseClearSelection();
    }

    public event EventHandler<EventArgs> FileSelectionChanged;

    public void RaiseFileSelectionChanged()
    {
        // Subscribers still receive this container as sender, because the overload below ignores
        // the sender it is given.
        RaiseFileSelectionChanged (null, EventArgs.Empty);
    }

    public void RaiseFileSelectionChanged(object sender, EventArgs eventArgs)
    {
        // Replaces the inner list as sender with this container, so subscribers only ever see the
        // container.
        FileSelectionChanged?.Invoke(this, eventArgs);
    }

    public void OnFileCheckedStateChanged(object sender, EventArgs e)
    {
        // Lets the subclass decide how a checkbox change in the list is reported.
        RaiseCheckedFileStateChangedEvent();
    }

    public event EventHandler<EventArgs> FileSortChanged;

    /// <summary>
    /// Reached both from the list's SortingOrderChanged and from the SortDescription setter. It
    /// always raises with this container as sender and EventArgs.Empty.
    /// </summary>
    public virtual void OnFileSortChanged(object sender, EventArgs e)
    {
        FileSortChanged?.Invoke(this, EventArgs.Empty);
    }
}
