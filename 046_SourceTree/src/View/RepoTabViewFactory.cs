/*
 * Builds repository tab view models and flow dialog view models. The flow dialog gets its many
 * services from AppRoot.Current at call time rather than through imports.
 */
using System;
using System.ComponentModel.Composition;
using SourceTree.Model;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Flow;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View
{
    /// <summary>
    /// The program's repository tabs and their flow dialogs, made with the services AppRoot holds.
    /// </summary>
    [Export(typeof(IRepoTabViewFactory))]
    public class RepoTabViewFactory : IRepoTabViewFactory
    {
        public IRepoTabViewModel GenerateViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, string tabName = null)
        {
            // The container is cast to the concrete RepositoryTabContainerViewModel, so any other
            // implementation throws InvalidCastException.
            var tab = new RepoTabViewModel(repository, (RepositoryTabContainerViewModel)repositoryTabContainerViewModel);
            // A null tabName leaves the tab's own default title.
            if (tabName != null)
                tab.TabTitle = tabName;
            return tab;
        }

        public AbstractDialogViewModel GenerateFlowContainerDialogViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, FlowMode mode, Action<AbstractDialogViewModel, int> completionAction)
        {
            // AppRoot.Current is read on each call and must already be set.
            var app = AppRoot.Current;
            return new FlowContainerDialogViewModel(repository, mode, repositoryTabContainerViewModel, completionAction, app.CustomActionsManager, app.SchedulerManager,
                app.RepositoryManager, app.TraceManager, app.Dispatcher, app.AccountManager, app.FailureHandler, app.DvcsManager, app.RepositoryMonitorManager,
                app.FileListViewManager, app.FileListContainerViewManager, app.DiffViewManager, app.ConfigurationManager, app.ProcessDialogViewManager,
                app.ChangeSetViewManager, app.NotificationsManager);
        }
    }
}
