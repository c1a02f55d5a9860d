/*
 * Hosts the flow dialog and holds the one panel currently shown, such as choose, init, start or
 * finish. The constructor builds the panel for the requested mode, `InitAsync` passes
 * initialisation on to that panel, and `ShowPanel` lets a panel swap itself for another one.
 * `CreatePanel` maps each `FlowMode` to a panel type and passes each type the dependencies it
 * uses. Panels reach back through `Container` to call `Finish`, which runs the completion action
 * given to this dialog.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Accounts;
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
using SourceTree.View.Flow;
using SourceTree.View.Process;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Flow
{
    /// <summary>
    /// The flow dialog: it shows the panel of one flow action (choose, init, start or finish) and
    /// finishes when that panel is done.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<FlowContainerDialogViewModel, FlowContainerDialog>))]
    public class FlowContainerDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        /// <summary>
        /// Backs `CurrentPanel`; changes raise property notifications so the view can switch to the
        /// new panel.
        /// </summary>
        private FlowChildPanelViewModel _currentPanel;

        public FlowContainerDialogViewModel(Repository repo, FlowMode mode, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            Action<AbstractDialogViewModel, int> completionAction, ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager,
            IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager,
            IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager,
            INotificationsManager notificationsManager)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager,
                failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            // Builds the panel before the first `InitAsync`, so `CurrentPanel` is already set when
            // the dialog is initialised.
            CurrentPanel = CreatePanel(mode);
        }

        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }

        public FlowChildPanelViewModel CurrentPanel
        {
            get => _currentPanel;
            private set => this.RaiseAndSetIfChanged(ref _currentPanel, value);
        }

        /// <summary>
        /// The dialog's own initialisation is simply the current panel's; the null check falls back
        /// to a completed task.
        /// </summary>
        public override Task InitAsync() => CurrentPanel?.InitAsync() ?? Task.CompletedTask;

        /// <summary>
        /// Replaces the panel with the one for another flow action.
        /// </summary>
        public Task ShowPanel(FlowMode mode)
        {
            // The panel is swapped before it is initialised, so the view shows the new panel while
            // its data is still loading.
            CurrentPanel = CreatePanel(mode);
            return CurrentPanel.InitAsync();
        }

        /// <summary>
        /// Maps a mode to its panel; any mode not listed below, including the choose mode, falls
        /// through to the choose panel.
        /// </summary>
        private FlowChildPanelViewModel CreatePanel(FlowMode mode)
        {
            switch (mode)
            {
                case FlowMode.Init:
                    // The init panel is given every service explicitly.
                    return new FlowInitPanelViewModel(Repo, this, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, SourceTreeDispatcher,
                        AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, FileListContainerViewManager, DiffViewManager,
                        ConfigurationManager, ProcessDialogViewManager, ChangeSetViewManager, NotificationsManager);
                case FlowMode.StartFeature:
                case FlowMode.StartRelease:
                case FlowMode.StartHotfix:
                    // Start panels also get the repository tab container, which the other panels
                    // do not receive.
                    return new FlowStartPanelViewModel(Repo, mode, this, RepositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager,
                        TraceManager, SourceTreeDispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager,
                        FileListContainerViewManager, DiffViewManager, ConfigurationManager, ProcessDialogViewManager, ChangeSetViewManager, NotificationsManager);
                case FlowMode.FinishFeature:
                case FlowMode.FinishRelease:
                case FlowMode.FinishHotfix:
                    // Finish panels take only the container and copy their services from it
                    // through the base constructor.
                    return new FlowFinishPanelViewModel(Repo, mode, this);
                default:
                    return new FlowChoosePanelViewModel(Repo, this);
            }
        }
    }
}
