/*
 * Builds and caches change-set view models for repository tabs, keeping one instance per requested
 * view-model type. MEF constructs it through the importing constructor, which takes every service
 * the view models need. GenerateViewModel then passes those stored services to a new
 * WorkingCopyChangeSetViewModel or CommitChangeSetViewModel. Both overloads share one cache keyed
 * only by type, so a model built for one repository is replaced once the same type is requested
 * for another. A caller asking for a commit view model must pass a tab container whose selected
 * tab is set, because its LogVM is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Repositories;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.Web;
using SourceTree.Configuration;
using SourceTree.Notifications;

namespace SourceTree.View.ChangeSets
{
    [Export(typeof (IChangeSetViewManager))]
    public class ChangeSetViewManager : IChangeSetViewManager
    {
        ////////////////////////////////////////////////////////////////////////////////
        // Members - Private                                                          //
        ////////////////////////////////////////////////////////////////////////////////

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof (ChangeSetViewManager));

        /// <summary>
        /// Maps each requested view-model type to the last model stored for it, so it holds at most
        /// one model per type. On lookup, the model's Repository is compared with the requested
        /// repository to decide whether the model can be reused.
        /// </summary>
        private readonly Dictionary<Type, IChangeSetViewModel> cache = new Dictionary<Type, IChangeSetViewModel>();


        /// <summary>
        /// MEF calls this constructor and supplies every parameter from its exports.
        /// </summary>
        [ImportingConstructor]
        public ChangeSetViewManager(ICustomActionsManager customActionsManager, 
															ISchedulerManager schedulerManager,
                                                            IRepositoryManager repositoryManager,
                                                            ITraceManager traceManager,
                                                            IDispatcher dispatcher,
                                                            IAccountManager accountManager,
															IFailureHandler failureHandler,
											                IDvcsManager dvcsManager,
                                                            IRepositoryMonitorManager repositoryMonitorManager,
                                                            IFileListViewManager fileListViewManager,
                                                            IFileListContainerViewManager fileListContainerViewManager,
                                                            IDiffViewManager diffViewManager,
                                                            IWebManager webManager,
                                                            IConfigurationManager configurationManager,
                                                            IProcessDialogViewManager processDialogViewManager,
                                                            INotificationsManager notificationsManager
            )
        {
            // Each argument is checked for null before it is stored, so a missing service fails
            // construction instead of failing later inside a view model.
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
            Require.ArgumentNotNull(() => fileListContainerViewManager);
            FileListContainerViewManager = fileListContainerViewManager;
            Require.ArgumentNotNull(() => diffViewManager);
            DiffViewManager = diffViewManager;
            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => processDialogViewManager);
            ProcessDialogViewManager = processDialogViewManager;
            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
        }

        /// <summary>
        /// Returns the cached model for T when it belongs to the same repository, and otherwise
        /// builds a new one. With ignoreCache true the cache is neither read nor written, so the
        /// caller gets a fresh model and any cached one stays for other callers. A type that is
        /// neither view model ends in an exception, which is logged and rethrown.
        /// </summary>
        public T GenerateViewModel<T>(Repository repository,
            IRepositoryTabContainerViewModel repositoryTabContainerViewModel, bool ignoreCache = false
            ) where T : IChangeSetViewModel
        {
            Type type = typeof (T);
            var model = default(IChangeSetViewModel);
            try
            {
                IChangeSetViewModel cachedModel;
                // Reuse needs both a cache entry and a matching repository. For example, a model
                // cached for repository A is not returned for B and is overwritten below.
                if (!ignoreCache && cache.TryGetValue(type, out cachedModel) && cachedModel?.Repository == repository)
                {
                    return (T) cachedModel;
                }

                // IsAssignableFrom accepts T when it is WorkingCopyChangeSetViewModel or a type
                // derived from it; the model built is always the base class itself.
                if (typeof(WorkingCopyChangeSetViewModel).IsAssignableFrom(type))
                {
                    // The tree-conflict flag comes from the repository's RepoType, and the last
                    // argument is passed as false.
                    model = new WorkingCopyChangeSetViewModel(repository, repositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, Dispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, FileListContainerViewManager, DiffViewManager, ConfigurationManager, NotificationsManager, (repository.RepoType == RepoType.TreeConflict), false);
                }
                else if (typeof(CommitChangeSetViewModel).IsAssignableFrom(type))
                {
                    // The selected tab is switched to the log view before LogVM is read, so the
                    // constructor below receives LogVM as it stands after that switch.
                    if (repositoryTabContainerViewModel.SelectedRepoTabViewModel.LogVM == null)
                    {
                        Logger.LogDebug("LogViewModel not initialized, forcing");
                        repositoryTabContainerViewModel.SelectedRepoTabViewModel.CurrentRepoView = RepoViewMode.Log;
                    }

                    model = new CommitChangeSetViewModel(repository,
                        repositoryTabContainerViewModel.SelectedRepoTabViewModel.LogVM,
                        repositoryTabContainerViewModel,
                        CustomActionsManager,
                        SchedulerManager,
                        RepositoryManager,
                        TraceManager,
                        Dispatcher,
                        AccountManager,
                        FailureHandler,
                        DvcsManager,
                        RepositoryMonitorManager,
                        FileListViewManager,
                        FileListContainerViewManager,
                        DiffViewManager,
                        WebManager,
                        ConfigurationManager,
                        NotificationsManager
                        );
                }
                else
                {
                    // This is caught below, logged, and rethrown to the caller.
                    throw new Exception($"Unable to find or generate model for [{type}]");
                }

                // The cache is only written when it was also consulted, so calls with ignoreCache
                // leave the existing entry untouched.
                if (!ignoreCache)
                    cache[type] = model;
                return (T) model;
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                Logger.LogError(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Uses the same reuse rule as the other overload, but always caches the model it returns
        /// and never throws for an unknown type. If T matches neither view model and nothing is
        /// cached, the result is null cast to T.
        /// </summary>
        public T GenerateViewModel<T>(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, bool refreshImmediately, FileStatus fileStatusFilter) where T: IChangeSetViewModel
        {
            IChangeSetViewModel model;
            // TryGetValue leaves model null on a miss, and the check below treats that as a miss.
            cache.TryGetValue(typeof (T), out model);
            if (model == null || model.Repository != repository)
            {
                if (typeof(WorkingCopyChangeSetViewModel).IsAssignableFrom(typeof(T)))
                {
                    model = new WorkingCopyChangeSetViewModel(repository, repositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, Dispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, FileListContainerViewManager, DiffViewManager, ConfigurationManager, NotificationsManager, (repository.RepoType == RepoType.TreeConflict), false);
                }
                // This is a separate if rather than an else-if; for a T matching only one of the
                // two types, exactly one branch runs.
                if (typeof(CommitChangeSetViewModel).IsAssignableFrom(typeof(T)))
                {
                    if (repositoryTabContainerViewModel.SelectedRepoTabViewModel.LogVM == null)
                    {
                        Logger.LogDebug("LogViewModel not initialized, forcing");
                        repositoryTabContainerViewModel.SelectedRepoTabViewModel.CurrentRepoView = RepoViewMode.Log;
                    }

                    model = new CommitChangeSetViewModel(repository, 
                        repositoryTabContainerViewModel.SelectedRepoTabViewModel.LogVM, 
                        repositoryTabContainerViewModel, 
                        CustomActionsManager,
                        SchedulerManager, 
                        RepositoryManager, 
                        TraceManager, 
                        Dispatcher, 
                        AccountManager,
                        FailureHandler,
                        DvcsManager,
                        RepositoryMonitorManager,
                        FileListViewManager, 
                        FileListContainerViewManager,
                        DiffViewManager,
                        WebManager,
                        ConfigurationManager,
                        NotificationsManager
                        );
                }
            }
            // The model is written back even when it came from the cache, which simply stores the
            // same reference again.
            if (model != null)
            {
                cache[typeof(T)] = model;
            }
            return (T) model;
        }

        /// <summary>
        /// These services are set once by the constructor and never reassigned. The generate
        /// methods pass them on to each view model they build.
        /// </summary>
        public IAccountManager AccountManager { get; }

        public ICustomActionsManager CustomActionsManager { get; }

        public ISchedulerManager SchedulerManager { get; }

        public IRepositoryManager RepositoryManager { get; }

        public IRepositoryMonitorManager RepositoryMonitorManager { get; }

        public ITraceManager TraceManager { get; }

        public IFailureHandler FailureHandler { get; }

        public IDispatcher Dispatcher { get; }

        public IDvcsManager DvcsManager { get; }

        public IFileListViewManager FileListViewManager { get; }

        public IFileListContainerViewManager FileListContainerViewManager { get; }

        public IDiffViewManager DiffViewManager { get; }

        public IWebManager WebManager { get; }

        public IConfigurationManager ConfigurationManager { get; }

        public IProcessDialogViewManager ProcessDialogViewManager { get; }

        public INotificationsManager NotificationsManager { get; }
    }
}
