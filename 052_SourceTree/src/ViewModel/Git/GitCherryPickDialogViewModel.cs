/*
 * Drives the cherry-pick dialog for a single commit. InitAsync loads details for each parent of
 * the commit so that, for a merge commit, the user can choose the mainline parent. Confirm builds
 * the cherry-pick process from the chosen options and shows it in a process dialog pushed onto the
 * dialog container. Repository updates are suppressed from that point until
 * CherryPickProcessCompleted turns them back on and pops the process dialog. The cherry-pick
 * dialog closes only when the process ends with success or merge conflicts.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Container;
using SourceTree.View.FileLists;
using SourceTree.View.Diff;
using SourceTree.View.Process;
using SourceTree.ViewModel.Utils;
using SourceTree.View.ChangeSets;

using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel.Git
{
    [TypeConverter(typeof(ViewModelToViewConverter<GitCherryPickDialogViewModel, View.Dialogs.GitCherryPick>))]
    public class GitCherryPickDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        private readonly LogRow _commit;
        private ObservableCollection<LogRow> _parents;

        public string Commit => _commit.Revision;

        public ObservableCollection<LogRow> Parents
        {
            get => _parents;
            private set => SetProperty(ref _parents, value);
        }

        public bool CommitImmediately
        {
            get => _commitImmediately;
            set => SetProperty(ref _commitImmediately, value);
        }

        public bool IncludeCommitId
        {
            get => _includeCommitId;
            set => SetProperty(ref _includeCommitId, value);
        }

        public int SelectedParentIndex
        {
            get => _selectedParentIndex;

            set => SetProperty(ref _selectedParentIndex, value);
        }

        /// <summary>
        /// Reads the commit's own parent list, so it is known before InitAsync has loaded anything
        /// into Parents.
        /// </summary>
        public bool HasMultipleMergeParents => _commit.Parents.Length > 1;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ConfirmCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

        /// <summary>
        /// Both options default to on, and the first parent is selected by default.
        /// </summary>
        private bool _commitImmediately = true;

        private bool _includeCommitId = true;

        private int _selectedParentIndex = 0;

        public GitCherryPickDialogViewModel
            (
            LogRow commit,
            Model.Repository repo,
            Action<AbstractDialogViewModel, int> completionAction,

            ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager,
            IRepositoryManager repositoryManager,
            ITraceManager traceManager,
            IDispatcher sourceTreeDispatcher,
            IAccountManager accountManager,
            IFailureHandler failureHandler,
            IDvcsManager dvcsManager,
            IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager,
            IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager,
            IChangeSetViewManager changesetViewManager,
            INotificationsManager notificationsManager
            ) : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
        {
            this._commit = commit;
            this.Parents = new ObservableCollection<LogRow>();

            ConfirmCommand = ReactiveCommand.Create(this.Confirm);
            CancelCommand = ReactiveCommand.Create(() => this.Finish(ReturnCodeCancel));
        }

        private void Confirm()
        {
            // Git numbers mainline parents from 1, so the zero-based selection is shifted by one.
            // For example, index 1 gives mainline 2. Passing -1 means no mainline, which applies
            // when at most one parent was loaded.
            int mainline = Parents.Count > 1 ? SelectedParentIndex + 1 : -1;
            var process = this.Repo.Handler.GetCherryPickProcess(this.Repo.Path, Commit, CommitImmediately, IncludeCommitId, mainline);

            //supress updates until we are done
            this.Repo.SuppressUpdates = true;

            // VetoCloseProcessDialog lets the merge-conflict check decide whether the process
            // dialog may close and with which return code.
            var procDialog = this.ProcessDialogViewManager.GenerateViewModel(this.Repo, this.CherryPickProcessCompleted,
                this.VetoCloseProcessDialog);
            this.DialogContainer.PushDialog(procDialog);
            procDialog.BeginProcess(process, "Cherry pick");
        }

        private bool VetoCloseProcessDialog(ProcessDialogViewModel mdl, out bool decision, out int returncode)
        {
            return RepoHelper.CheckForMergeConflictsAndVetoCloseProcessDialog(mdl, out decision, out returncode);
        }

        /// <summary>
        /// Re-enables updates and pops the process dialog on every outcome. For any return code
        /// other than OK or merge conflicts, the cherry-pick dialog stays open so the user can
        /// change the options and try again.
        /// </summary>
        private void CherryPickProcessCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            //stop skipping updates
            this.Repo.SuppressUpdates = false;

            //Pop our process dialog
            this.DialogContainer.PopDialog();

            //Did it work?
            if (returnCode == ReturnCodeOk || returnCode == ReturnCodeMergeConflicts)
            {
                this.Finish(returnCode);
            }
        }

        public override async Task InitAsync()
        {
            // Parents are loaded one at a time and each is appended after its await. This keeps
            // Parents in the same order as the commit's parent list, which the mainline index in
            // Confirm depends on. The details are fetched on the thread pool, and Parents is
            // changed only through the dispatcher.
            foreach (string commit in _commit.Parents.ToList())
            {
                CommitDetails commitDetails = await Task.Run(() => this.Repo.Handler.GetCommitDetails(this.Repo.Path, commit));
                await this.SourceTreeDispatcher.InvokeAsync(() =>
                {
                    this.Parents.Add(new LogRow
                    {
                        CommitSHA = commitDetails.sha,
                        Revision = commitDetails.sha,
                        MessageFirstLine = commitDetails.messageFirstLine
                    });
                });
            }
        }
    }
}
