/*
 * Exports, through MEF, the factory for the split staging layout of the file list container and
 * builds the container view models for that layout. The importing constructor receives twelve
 * services and stores each one. GenerateViewModel later passes those services to whichever
 * container view model matches the change set. A working-copy change set gets a split container
 * holding a staged, an unstaged and a general file list view model. A commit change set gets a
 * commit container with only the general list, and any other change set kind throws.
 */
using System;
using System.ComponentModel.Composition;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Container
{
    [Export(typeof(IFileListContainerViewFactory))]
    public class SplitStagingFileListContainerViewFactory : IFileListContainerViewFactory
    {
        /// <summary>
        /// Position of this layout among the container options; it is passed to
        /// FileListContainerUiOption together with the icon resource path below.
        /// </summary>
        private const int    Index    = 1;
        private const string IconPath = "/SourceTree.UI.Theme.Wpf;Component/Icons/Chrome/split_view_staging.tiff";

        public IAccountManager        AccountManager        { get; private set; }
        public ICustomActionsManager  CustomActionsManager  { get; private set; }
        public ISchedulerManager      SchedulerManager      { get; private set; }
        public IRepositoryManager     RepositoryManager     { get; private set; }
        public IRepositoryMonitorManager RepositoryMonitorManager { get; private set; }
        public ITraceManager          TraceManager          { get; private set; }
        public IFailureHandler        FailureHandler        { get; private set; }
        public IDispatcher            Dispatcher            { get; private set; }
        public IDvcsManager           DvcsManager           { get; private set; }
        public IFileListViewManager   FileListViewManager   { get; private set; }
        public IProcessDialogViewManager ProcessDialogViewManager { get; }
        public IConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// Passed to FileListContainerUiOption so that the option carries this factory's own type.
        /// </summary>
        private readonly Type type = typeof(SplitStagingFileListContainerViewFactory);

        /// <summary>
        /// MEF calls this constructor and supplies each argument from exported parts; each argument
        /// goes through Require.ArgumentNotNull before it is stored in its property.
        /// </summary>
        [ImportingConstructor]
        public SplitStagingFileListContainerViewFactory(ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, IProcessDialogViewManager processDialogViewManager, IConfigurationManager configurationManager)
        {
            Require.ArgumentNotNull(() => customActionsManager);
            CustomActionsManager = customActionsManager;

            Require.ArgumentNotNull(() => schedulerManager);
            SchedulerManager = schedulerManager;

            Require.ArgumentNotNull(() => repositoryManager);
            RepositoryManager = repositoryManager;

            Require.ArgumentNotNull(() => traceManager);
            TraceManager = traceManager;

            Require.ArgumentNotNull(() => dispatcher);
            Dispatcher = dispatcher;

            Require.ArgumentNotNull(() => accountManager);
            AccountManager = accountManager;

            Require.ArgumentNotNull(() => failureHandler);
            FailureHandler = failureHandler;

            Require.ArgumentNotNull(() => dvcsManager);
            DvcsManager = dvcsManager;

            Require.ArgumentNotNull(() => repositoryMonitorManager);
            RepositoryMonitorManager = repositoryMonitorManager;

            Require.ArgumentNotNull(() => fileListViewManager);
            FileListViewManager = fileListViewManager;
            
            Require.ArgumentNotNull(() => processDialogViewManager);
            ProcessDialogViewManager = processDialogViewManager;
            
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
        }

        #region IFileListContainerViewFactory implementation

        public Boolean SupportsStaging
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a new option object on every read, from the constant index, this factory's type,
        /// the localised SplitViewStaging label and the icon path.
        /// </summary>
        public FileListContainerUiOption FileListContainerUiOption
        {
            get
            {
                return new FileListContainerUiOption(Index, type, Labels.SplitViewStaging, IconPath);
            }
        }

        public IFileListContainerViewModel GenerateViewModel(AbstractChangeSetViewModel parentChangeSetViewModel, Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, FileListUiOption fileListUiOption)
        {
            // Stays null unless one of the two type checks below matches, and the null check after
            // them turns that case into an exception.
            AbstractFileListContainerViewModel fileListContainerViewModel = null;

            if (parentChangeSetViewModel is WorkingCopyChangeSetViewModel)
            {
                // Only this branch passes ConfigurationManager; the commit container below is
                // constructed without it.
                fileListContainerViewModel = new WorkingCopySplitFileListContainerViewModel(repository, repositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, Dispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, ProcessDialogViewManager, ConfigurationManager);
            }
            if (parentChangeSetViewModel is CommitChangeSetViewModel)
            {
                // Commit change sets get a container that receives no staged or unstaged lists
                // further down.
                fileListContainerViewModel = new CommitFileListContainerViewModel(repository, repositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, Dispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, ProcessDialogViewManager);
            }
            
            if (fileListContainerViewModel == null)
            {
                // For example, a change set view model of any other subtype reaches this line, and
                // the message names that subtype's full type name.
                throw new Exception(string.Format("Unable to generate ViewModel for unsupported ChangeSetViewModel [{0}]", parentChangeSetViewModel.GetType().FullName));
            }

            // Only the split container has the two extra lists; both are generated from the same
            // fileListUiOption, with the container as their parent.
            if (fileListContainerViewModel is WorkingCopySplitFileListContainerViewModel workingCopySplitFileListContainerViewModel)
            {
                workingCopySplitFileListContainerViewModel.StagedFileListViewModel = FileListViewManager.GenerateViewModel(fileListUiOption, fileListContainerViewModel);
                workingCopySplitFileListContainerViewModel.UnstagedFileListViewModel = FileListViewManager.GenerateViewModel(fileListUiOption, fileListContainerViewModel);
            }

            // Runs for both container kinds, after the split lists are assigned, so every returned
            // container has FileListViewModel set.
            fileListContainerViewModel.FileListViewModel = FileListViewManager.GenerateViewModel(fileListUiOption, fileListContainerViewModel);

            return fileListContainerViewModel;
        }
        
        #endregion
    }
}
