/*
 * Drives a dialog that resets the repository's current branch to a given commit, using a reset
 * mode the user chooses. Confirm asks the repository handler for a reset process. It turns off
 * repository updates, pushes a process dialog onto the dialog container and starts the process
 * there. When the process ends, ResetProcessCompleted turns updates back on and pops the process
 * dialog. It finishes this dialog only when the process returned ReturnCodeOk.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Container;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.View.ChangeSets;
using SourceTree.View.Diff;

namespace SourceTree.ViewModel.Git
{
    /// <summary>
    /// The type converter pairs this view model with the GitResetBranchDialog view.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<GitResetBranchDialogViewModel, View.Dialogs.GitResetBranchDialog>))]
    public class GitResetBranchDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        private string _branch;
        private ICommand _cancelCommand;
        private string _commit;
        private string _commitDesc;
        private ICommand _confirmCommand;
        private ResetMode _resetMode;

        public GitResetBranchDialogViewModel(Repository repo,
                                             Action<AbstractDialogViewModel, int> completionAction,
                                             string commit,
                                             string commitDesc,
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
                                             INotificationsManager notificationsManager)
            : base(repo,
                   completionAction,
                   customActionsManager,
                   schedulerManager,
                   repositoryManager,
                   traceManager,
                   sourceTreeDispatcher,
                   accountManager,
                   failureHandler,
                   dvcsManager,
                   repositoryMonitorManager,
                   fileListViewManager,
                   fileListContainerViewManager,
                   diffViewManager,
                   configurationManager,
                   processDialogViewManager,
                   changesetViewManager,
                   notificationsManager)
        {
            // The commit and its description come only from the caller; Confirm passes Commit to
            // the reset process and uses CommitDesc only in the progress caption.
            _commit = commit;
            _commitDesc = commitDesc;

            // Mixed is the starting choice, so the confirmation prompt for Hard only appears if
            // the user picks Hard.
            ResetMode = ResetMode.Mixed;
            Branch = Repo.CurrentBranch;
        }

        public string Branch
        {
            get { return _branch; }
            set { SetProperty(ref _branch, value, "Branch"); }
        }

        public string Commit
        {
            get { return _commit; }
            set { SetProperty(ref _commit, value, "Commit"); }
        }

        public string CommitDesc
        {
            get { return _commitDesc; }
            set { SetProperty(ref _commitDesc, value, "CommitDesc"); }
        }

        public ResetMode ResetMode
        {
            get { return _resetMode; }
            set { SetProperty(ref _resetMode, value, "ResetMode"); }
        }

        public ICommand ConfirmCommand
        {
            // The command is built on the first read and cached, so every binding gets the same
            // RelayCommand instance.
            get { return _confirmCommand ?? (_confirmCommand = new RelayCommand(p => Confirm())); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(p => Cancel())); }
        }

        private void Cancel()
        {
            // ReturnCodeCancel goes to the completion action, so the caller can tell a cancel
            // apart from a successful reset.
            Finish(ReturnCodeCancel);
        }

        private void Confirm()
        {
            // Only Hard mode asks for an extra yes/no confirmation. Declining returns before any
            // process is created, so the dialog stays open with its settings intact.
            if (ResetMode == ResetMode.Hard)
            {
                if (!NotificationsManager.ShowNotificationDialogWithYesConfirmation(Localisation.Messages.ConfirmResetBranchHardTitle, Localisation.Messages.ConfirmResetBranchHardMsg))
                {
                    return;
                }
            }

            var handler = Repo.Handler;
            // The repository handler must implement IBranchSupport; with any other handler this
            // cast throws InvalidCastException.
            var process = ((IBranchSupport) handler).GetResetBranchProcess(Repo.Path, Commit, ResetMode);

            // Updates stay suppressed from here until ResetProcessCompleted clears the flag, so
            // the suppression covers the whole run of the reset process.
            Repo.SuppressUpdates = true;

            // ResetProcessCompleted is passed as the callback, so the process dialog reports its
            // return code back to this view model.
            var dialogViewModel = ProcessDialogViewManager.GenerateViewModel(Repo, ResetProcessCompleted);
            DialogContainer.PushDialog(dialogViewModel);
            // The caption is built from CommitDesc. For example, a description of "abc123 Fix
            // build" shows "Resetting to abc123 Fix build".
            dialogViewModel.BeginProcess(process, $"Resetting to {CommitDesc}");
        }

        private void ResetProcessCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            // This runs for every outcome, success or failure, so updates are never left
            // suppressed once the process ends.
            Repo.SuppressUpdates = false;
            DialogContainer.PopDialog();

            // On any code other than ReturnCodeOk, only the process dialog is popped and this
            // dialog remains open, so the user can change the mode and retry, or cancel.
            if (returnCode == ReturnCodeOk)
            {
                Finish(returnCode);
            }
        }
    }
}
