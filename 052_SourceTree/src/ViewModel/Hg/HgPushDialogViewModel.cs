/*
 * Supplies the push side of the Mercurial remote-changes dialog. The base class lists changesets
 * from the process returned by GetChangesProcess. On confirm it runs the process from
 * GetConfirmProcess in a process dialog and passes it Summary as its label.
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
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Hg
{
    [TypeConverter(typeof(ViewModelToViewConverter<HgPushDialogViewModel, View.Dialogs.HgPushDialog>))]
    public class HgPushDialogViewModel : HgRemoteChangesDialogViewModel
    {
        public HgPushDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, ICustomActionsManager customActionsManager,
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
        /// Passed to the process dialog as its summary while the push runs.
        /// </summary>
        protected override string Summary => "Pushing";

        /// <summary>
        /// Asks the repository handler for the outgoing changesets of the chosen remote. The base
        /// class runs this process on a worker thread and parses each output line into a log row.
        /// </summary>
        protected override IRepoProcess GetChangesProcess(string remote) => Repo.Handler.GetOutgoingProcess(Repo.Path, remote);

        /// <summary>
        /// Pushes to the chosen remote up to revision, which is null when no changeset is selected;
        /// the null and false arguments go to the handler as they stand.
        /// </summary>
        protected override IRepoProcess GetConfirmProcess(string remote, string revision) => Repo.Handler.GetPushProcess(Repo.Path, remote, null, revision, false);
    }
}
