/*
 * Base view model for dialogs that hold a repository and a set of services to pass on when they
 * build file lists, diffs, change sets and process views. It only stores what it is given: each
 * argument becomes a getter-only property, set once in the constructor, with no null checks. The
 * shorter constructor forwards to the longer one with a null analytics data manager, so subclasses
 * built through it see AnalyticsDataManager as null. The completion action goes on to the dialog
 * base class.
 */
using System;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Base of the dialogs that build file lists, diffs and process dialogs of their own: it keeps the
    /// repository and the services those need.
    /// </summary>
    public abstract class AbstractContainerBuildingDialogViewModel : AbstractDialogViewModel
    {
        /// <summary>
        /// The same as the full constructor but without analytics: it passes null in the analytics
        /// data manager's place, sixth in the argument list, and forwards every other argument
        /// unchanged.
        /// </summary>
        protected AbstractContainerBuildingDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager, INotificationsManager notificationsManager)
            : this(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, null, traceManager, sourceTreeDispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager,
                diffViewManager, configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
        }

        /// <summary>
        /// The constructor that does the work; the analytics manager sits between the repository
        /// manager and the trace manager, unlike in the shorter overload, and only the completion
        /// action reaches AbstractDialogViewModel, which calls it from Finish with the dialog and
        /// its return code.
        /// </summary>
        protected AbstractContainerBuildingDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            IAnalyticsDataManager analyticsDataManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager,
            IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager,
            INotificationsManager notificationsManager)
            : base(completionAction)
        {
            // No argument is checked, so any null is stored as given.
            Repo = repo;
            CustomActionsManager = customActionsManager;
            SchedulerManager = schedulerManager;
            RepositoryManager = repositoryManager;
            // Null whenever the object was built through the shorter constructor.
            AnalyticsDataManager = analyticsDataManager;
            TraceManager = traceManager;
            SourceTreeDispatcher = sourceTreeDispatcher;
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
        /// These properties are getter-only, so the references are fixed once the constructor
        /// returns; subclasses can read them but cannot replace them.
        /// </summary>
        public Repository Repo { get; }
        public ICustomActionsManager CustomActionsManager { get; }
        public ISchedulerManager SchedulerManager { get; }
        public IRepositoryManager RepositoryManager { get; }
        public IAnalyticsDataManager AnalyticsDataManager { get; }
        public ITraceManager TraceManager { get; }
        public IDispatcher SourceTreeDispatcher { get; }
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
    }
}
