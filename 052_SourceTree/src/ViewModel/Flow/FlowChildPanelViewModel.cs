/*
 * Supplies the shared base for the panels hosted inside the flow dialog, so each panel can reach
 * the dialog's services and end the dialog through its container. A panel is built either with
 * every service passed in one by one, or with only the container, whose services are then copied
 * across. Each service is kept in a get-only property that is set once in the constructor and
 * never replaced. Subclasses supply their own heading text, and `HeadingText` asks for it again on
 * every read.
 */
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;

namespace SourceTree.ViewModel.Flow
{
    /// <summary>
    /// One panel of the flow dialog (init, start, finish, choose); it ends the dialog through its
    /// container.
    /// </summary>
    public abstract class FlowChildPanelViewModel : AbstractDialogViewModel
    {
        /// <summary>
        /// Stores the container and each service exactly as given; nothing is checked for null, so
        /// a missing service shows up only when a panel first uses it.
        /// </summary>
        protected FlowChildPanelViewModel(FlowContainerDialogViewModel container, ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager,
            IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager, INotificationsManager notificationsManager)
        {
            Container = container;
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
            ProcessDialogViewManager = processDialogViewManager;
            ChangeSetViewManager = changeSetViewManager;
            NotificationsManager = notificationsManager;
        }

        /// <summary>
        /// Forwards to the full constructor, taking every service from the container's own
        /// properties; the container's `SourceTreeDispatcher` becomes this panel's `Dispatcher`, so
        /// panels built this way share the dialog's services.
        /// </summary>
        protected FlowChildPanelViewModel(FlowContainerDialogViewModel container)
            : this(container, container.CustomActionsManager, container.SchedulerManager, container.RepositoryManager, container.TraceManager,
                container.SourceTreeDispatcher, container.AccountManager, container.FailureHandler, container.DvcsManager, container.RepositoryMonitorManager,
                container.FileListViewManager, container.FileListContainerViewManager, container.DiffViewManager, container.ConfigurationManager,
                container.ProcessDialogViewManager, container.ChangeSetViewManager, container.NotificationsManager)
        {
        }

        /// <summary>
        /// The dialog hosting this panel; panels call `Container.Finish` to close the whole flow
        /// dialog and `Container.ShowPanel` to switch to another panel.
        /// </summary>
        public FlowContainerDialogViewModel Container { get; }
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
        public IProcessDialogViewManager ProcessDialogViewManager { get; }
        public IChangeSetViewManager ChangeSetViewManager { get; }
        public INotificationsManager NotificationsManager { get; }

        /// <summary>
        /// Each concrete panel returns the title for its own flow action.
        /// </summary>
        public abstract string GetHeadingText();

        /// <summary>
        /// Not cached: each read calls `GetHeadingText` again, so it reflects the panel's current
        /// state.
        /// </summary>
        public string HeadingText => GetHeadingText();
    }
}
