/*
 * Base for the change-set views: it holds the shared services and the file list container that
 * shows the files. Two layout choices, a container layout and a file list layout, are read from
 * the settings at construction. Each is written back when the user changes it, and every change
 * rebuilds the container through the container view manager. The container is built lazily on the
 * first read of CurrentFileListContainerViewModel, and subclasses learn of each new one through
 * OnFileListContainerChanged. File queries and the search text are forwarded to the current
 * container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Container;
using SourceTree.View.Controls;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.ViewModel.ChangeSets
{
    /// <summary>
    /// A set of changed files (the working copy, or one or more commits) shown through a file list
    /// container whose layout the user picks; the choice is kept in the settings.
    /// </summary>
    public abstract class AbstractChangeSetViewModel : ReactiveObject, IChangeSetViewModel
    {
        private IFileListContainerViewModel _currentFileListContainerViewModel;
        private FileListUiOption _selectedFileListUiOption;
        private FileListContainerUiOption _selectedFileListContainerUiOption;
        private string _searchText;

        protected AbstractChangeSetViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager,
            INotificationsManager notificationsManager)
        {
            Repository = repository;
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            CustomActionsManager = customActionsManager;
            SchedulerManager = schedulerManager;
            RepositoryManager = repositoryManager;
            TraceManager = traceManager;
            Dispatcher = dispatcher;
            AccountManager = accountManager;
            FailureHandler = failureHandler;
            DvcsManager = dvcsManager;
            RepositoryMonitorManager = repositoryMonitorManager;
            FileListViewManager = fileListViewManager;
            FileListContainerViewManager = fileListContainerViewManager;
            DiffViewManager = diffViewManager;
            ConfigurationManager = configurationManager;
            NotificationsManager = notificationsManager;

            // Without a manager the option lists are empty collections rather than null, so the
            // lookups below and FileListViewModes still work.
            FileListUiOptions = fileListViewManager?.AvailableViewUiOptions ?? new ObservableCollection<FileListUiOption>();
            FileListContainerUiOptions = fileListContainerViewManager?.AvailableViewUiOptions ?? new ObservableCollection<FileListContainerUiOption>();
            // Picks the option whose Index matches the saved mode, else the first option, else
            // null when there are none. The fields are set directly, so construction neither saves
            // nor rebuilds.
            _selectedFileListUiOption = FileListUiOptions.FirstOrDefault(o => o.Index == Settings.Default.FileStatusViewMode) ?? FileListUiOptions.FirstOrDefault();
            _selectedFileListContainerUiOption = FileListContainerUiOptions.FirstOrDefault(o => o.Index == Settings.Default.FileStatusStagingViewMode) ?? FileListContainerUiOptions.FirstOrDefault();
        }

        public Repository Repository { get; }
        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }
        public ICustomActionsManager CustomActionsManager { get; }
        public ISchedulerManager SchedulerManager { get; }
        public IRepositoryManager RepositoryManager { get; }
        public ITraceManager TraceManager { get; }
        public IDispatcher Dispatcher { get; }
        public IAccountManager AccountManager { get; }
        public IFailureHandler FailureHandler { get; }
        public IDvcsManager DvcsManager { get; }
        public IRepositoryMonitorManager RepositoryMonitorManager { get; }
        public IFileListViewManager FileListViewManager { get; }
        public IFileListContainerViewManager FileListContainerViewManager { get; }
        public IDiffViewManager DiffViewManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public INotificationsManager NotificationsManager { get; }

        public ObservableCollection<FileListUiOption> FileListUiOptions { get; }
        public ObservableCollection<FileListContainerUiOption> FileListContainerUiOptions { get; }

        /// <summary>
        /// The entries of the layout drop-down: the container layouts, then the file list layouts.
        /// </summary>
        public IEnumerable<object> FileListViewModes => FileListContainerUiOptions.Cast<object>().Concat(FileListUiOptions).ToList();

        public FileListUiOption SelectedFileListUiOption
        {
            get => _selectedFileListUiOption;
            set
            {
                // Null and the option already chosen are ignored, so choosing the same entry again
                // neither saves nor rebuilds.
                if (value == null || Equals(value, _selectedFileListUiOption))
                    return;
                this.RaiseAndSetIfChanged(ref _selectedFileListUiOption, value);
                // Saved as the option's Index, the same key the constructor matches on.
                Settings.Default.FileStatusViewMode = value.Index;
                RebuildFileListContainer();
            }
        }

        public FileListContainerUiOption SelectedFileListContainerUiOption
        {
            get => _selectedFileListContainerUiOption;
            set
            {
                if (value == null || Equals(value, _selectedFileListContainerUiOption))
                    return;
                this.RaiseAndSetIfChanged(ref _selectedFileListContainerUiOption, value);
                Settings.Default.FileStatusStagingViewMode = value.Index;
                RebuildFileListContainer();
            }
        }

        public IFileListContainerViewModel CurrentFileListContainerViewModel
        {
            get
            {
                // Built on first read. If RebuildFileListContainer returns early or the manager
                // yields null, the field stays null and every later read tries again.
                if (_currentFileListContainerViewModel == null)
                    RebuildFileListContainer();
                return _currentFileListContainerViewModel;
            }
            protected set => this.RaiseAndSetIfChanged(ref _currentFileListContainerViewModel, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                // Passed on only when a container with a file list exists. Otherwise the text
                // waits in the field, and RebuildFileListContainer applies it to the next
                // container.
                if (_currentFileListContainerViewModel?.FileListViewModel != null)
                    _currentFileListContainerViewModel.SearchText = value;
            }
        }

        /// <summary>
        /// The handler for a FileListComboBox: its selected entry is a file list layout or a container layout.
        /// </summary>
        public void FileListViewModeChanged(object sender, EventArgs e)
        {
            // Any other sender, or a selected item of neither type, falls through and changes
            // nothing.
            switch ((sender as FileListComboBox)?.SelectedItem)
            {
                case FileListUiOption listOption:
                    SelectedFileListUiOption = listOption;
                    break;
                case FileListContainerUiOption containerOption:
                    SelectedFileListContainerUiOption = containerOption;
                    break;
            }
        }

        public IEnumerable<FileStatusRecord> AllFileRecords()
        {
            // Reading the property may build the container first; with no container the result is
            // an empty sequence, never null.
            return CurrentFileListContainerViewModel?.AllFileRecords() ?? Enumerable.Empty<FileStatusRecord>();
        }

        public virtual IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive)
        {
            return CurrentFileListContainerViewModel?.SelectedFileRecords(recursive) ?? Enumerable.Empty<FileStatusRecord>();
        }

        public IEnumerable<string> SelectedFiles(bool recursive)
        {
            // Null records and records without a path are dropped, and a path found in two records
            // is returned once.
            return SelectedFileRecords(recursive).Where(r => r != null && !string.IsNullOrEmpty(r.Filepath)).Select(r => r.Filepath).Distinct().ToList();
        }

        public bool RestoreSelection(HashSet<string> savedSelection, IEnumerable<IFileStatusRecord> records)
        {
            // The result says whether any record ended up selected; a null set or null records
            // change nothing and give false.
            bool any = false;
            if (savedSelection == null || records == null)
                return false;
            foreach (var record in records)
            {
                // Every record is assigned, so records missing from the saved set are deselected
                // and a record without a path is always deselected.
                record.IsSelected = record.Filepath != null && savedSelection.Contains(record.Filepath);
                any |= record.IsSelected;
            }
            return any;
        }

        /// <summary>
        /// Builds the container for the chosen layouts and shows the current files in it.
        /// </summary>
        protected void RebuildFileListContainer()
        {
            // Nothing is built without a manager, or when there is neither a chosen container
            // option nor any option to fall back on.
            if (FileListContainerViewManager == null || _selectedFileListContainerUiOption == null && FileListContainerUiOptions.Count == 0)
                return;
            // A null container choice falls back to the first option, while the file list choice
            // is passed as it is, even when null.
            var container = FileListContainerViewManager.GenerateViewModel(_selectedFileListContainerUiOption ?? FileListContainerUiOptions.First(),
                _selectedFileListUiOption, this, Repository, RepositoryTabContainerViewModel);
            // A pending search is carried over to the new container before the container is
            // published.
            if (container != null && !string.IsNullOrEmpty(_searchText) && container.FileListViewModel != null)
                container.SearchText = _searchText;
            // Published before the hook runs, so overrides that read
            // CurrentFileListContainerViewModel find the new container and do not start another
            // lazy build.
            CurrentFileListContainerViewModel = container;
            OnFileListContainerChanged(container);
        }

        /// <summary>
        /// Runs after every rebuild, even when the manager returned null; the base does nothing.
        /// </summary>
        protected virtual void OnFileListContainerChanged(IFileListContainerViewModel container)
        {
        }
    }
}
