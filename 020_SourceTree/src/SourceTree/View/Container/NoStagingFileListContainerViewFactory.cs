/*
 * Provides the no-staging file-list container option and builds its container view models. MEF
 * supplies the services through the importing constructor, which null-checks each one and stores
 * it for later use. GenerateViewModel picks a container view model from the runtime type of the
 * parent change set and passes it those stored services. It then asks FileListViewManager for the
 * inner file-list view model, passing the new container in, and attaches the result.
 * FileListContainerUiOption describes this option on every read, and SupportsStaging always
 * reports false.
 */
using System;
using System.ComponentModel.Composition;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Container;
using SourceTree.ViewModel.Repositories;
using WeeGems.Require;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.View.FileLists;
using System.Linq.Expressions;
using SourceTree.Configuration;
using SourceTree.View.Process;
using SourceTree.Localisation;

namespace SourceTree.View.Container
{
    /// <summary>
    /// Exported under the interface contract, so MEF imports of IFileListContainerViewFactory can
    /// receive this class rather than the concrete type.
    /// </summary>
    [Export(typeof(IFileListContainerViewFactory))]
    public class NoStagingFileListContainerViewFactory : IFileListContainerViewFactory
    {
        /// <summary>
        /// Passed into FileListContainerUiOption together with the factory type, label and icon.
        /// </summary>
        private const int Index = 2;
        /// <summary>
        /// Icon location in WPF pack-URI component form: the assembly name, then the path of the
        /// file inside it.
        /// </summary>
        private const string IconPath = "/SourceTree.UI.Theme.Wpf;Component/Icons/Chrome/no_staging.tiff";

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

        /// <summary>
        /// Getter-only auto-property, so it can be assigned only in the constructor; the properties
        /// above it use private setters instead.
        /// </summary>
        public IProcessDialogViewManager ProcessDialogViewManager { get; }

        public IConfigurationManager ConfigurationManager { get; }
        /// <summary>
        /// Captured once and handed to every FileListContainerUiOption this factory builds.
        /// </summary>
        private readonly Type type = typeof(NoStagingFileListContainerViewFactory);

        /// <summary>
        /// MEF uses this constructor and resolves each parameter from its container when it creates
        /// the export.
        /// </summary>
        [ImportingConstructor]
        public NoStagingFileListContainerViewFactory(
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
        {
            // Each dependency is checked with Require.ArgumentNotNull just before it is stored, in
            // the same order as the parameter list.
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

        /// <summary>
        /// A false value means this option shows one file list, with no separate staged list.
        /// </summary>
        public bool SupportsStaging
        {
            get { return false; }
        }

        public FileListContainerUiOption FileListContainerUiOption
        {
            // A new option object is built on every read from the index, this factory's type, the
            // localised NoStaging label and the icon path.
            get { return new FileListContainerUiOption(Index, type, Labels.NoStaging, IconPath); }
        }

        public IFileListContainerViewModel GenerateViewModel(AbstractChangeSetViewModel parentChangeSetViewModel, Repository repository,
            IRepositoryTabContainerViewModel repositoryTabContainerViewModel, FileListUiOption fileListUiOption)
        {
            IFileListContainerViewModel vm = null;

            // A commit change set gets the commit container, which, unlike the working-copy
            // container, is not given the configuration manager.
            if (parentChangeSetViewModel is CommitChangeSetViewModel)
            {
                vm = new CommitFileListContainerViewModel(repository, repositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, Dispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, ProcessDialogViewManager);
            }

            // A working-copy change set gets the single-list working-copy container, which does
            // take the configuration manager.
            if (parentChangeSetViewModel is WorkingCopyChangeSetViewModel)
            {
                vm = new WorkingCopySingleFileListContainerViewModel(repository, repositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, Dispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, ProcessDialogViewManager, ConfigurationManager);
            }

            // Any other parent type leaves vm unset, and the exception message names that type's
            // full name.
            if (vm == null)
            {
                throw new Exception(string.Format("Unable to generate ViewModel for unsupported WorkingCopyChangeSetViewModel [{0}]", parentChangeSetViewModel.GetType().FullName));
            }

            // The inner file list is created only after the container exists, because the
            // container is passed to FileListViewManager, and members such as
            // SelectionIsStagingArea read FileListViewModel.
            vm.FileListViewModel = FileListViewManager.GenerateViewModel(fileListUiOption, vm);

            return vm;
        }
    }
}
