/*
 * Specialises the Mercurial remote-changes dialog for pulling. It supplies the summary label, the
 * process that lists the incoming changesets from a chosen remote, and the pull process run on
 * confirm. That pull updates the working copy and is limited to the chosen revision. All services
 * go straight to the base class unchanged.
 */
using System;
using System.ComponentModel;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Hg
{
    /// <summary>
    /// Lets the view layer resolve this view model to the Mercurial pull dialog view.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<HgPullDialogViewModel, View.Dialogs.HgPullDialog>))]
    public class HgPullDialogViewModel : HgRemoteChangesDialogViewModel
    {
        /// <summary>
        /// Adds no state of its own; every dependency is handed to the base constructor as given.
        /// </summary>
        public HgPullDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher,
            IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager,
            INotificationsManager notificationsManager)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager,
                failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
        }

        /// <summary>
        /// Short label for this operation, used by the base dialog.
        /// </summary>
        protected override string Summary => "Pulling";

        /// <summary>
        /// Lists the incoming changesets from the given remote for the repository's path.
        /// </summary>
        protected override IRepoProcess GetChangesProcess(string remote) => Repo.Handler.GetIncomingProcess(Repo.Path, remote);

        /// <summary>
        /// Pulls from the remote up to the given revision and asks for the working copy to be
        /// updated afterwards; the `null` argument is passed to the handler as it stands.
        /// </summary>
        protected override IRepoProcess GetConfirmProcess(string remote, string revision) => Repo.Handler.GetPullProcess(Repo.Path, remote, HgPostPullMode.Update, null, revision);
    }
}
