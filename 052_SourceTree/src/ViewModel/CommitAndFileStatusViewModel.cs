/*
 * Extends the working-copy change set view with a commit message and a commit mode.
 * EnterCommitMode switches the mode on, loads the repository's draft message into an empty box and
 * refreshes the files. Commit builds a commit process, sets the committing flag and
 * Repository.SuppressUpdates, and hands the process to a process dialog. The dialog's callback
 * clears both flags. It then either clears the message and draft and reports success to
 * CompletionAction, or shows the process output, and it refreshes the files in both cases.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ReactiveUI;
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
using SourceTree.View.Utils;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The working copy's files with a commit message under them. In commit mode Commit commits the
    /// staged files (the checked ones when the layout has no staging) and reports the result through
    /// CompletionAction.
    /// </summary>
    public class CommitAndFileStatusViewModel : WorkingCopyChangeSetViewModel
    {
        /// <summary>
        /// Starts as an empty string rather than null, so the IsNullOrEmpty check in
        /// EnterCommitMode sees an empty box and loads the draft.
        /// </summary>
        private string _commitMessage = string.Empty;
        private bool _isCommitMode;
        /// <summary>
        /// Set from the start of Commit until the process dialog calls back. CommitCommand's
        /// can-execute reads it, so a second commit cannot start meanwhile.
        /// </summary>
        private bool _isCommitting;

        public CommitAndFileStatusViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            IAnalyticsDataManager analyticsDataManager, ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager,
            IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            IChangeSetViewManager changeSetViewManager, IProcessDialogViewManager processDialogViewManager, IConfigurationManager configurationManager,
            INotificationsManager notificationsManager, bool refreshImmediately, FileStatus fileStatusFilter)
            : base(repository, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, notificationsManager, false, false)
        {
            AnalyticsDataManager = analyticsDataManager;
            ChangeSetViewManager = changeSetViewManager;
            ProcessDialogViewManager = processDialogViewManager;
            // default(FileStatus) means no filter was given, so the base class's filter is kept.
            if (fileStatusFilter != default(FileStatus))
                FileStatusFilter = fileStatusFilter;
            // Commit needs four things at once: commit mode on, no commit running, no refresh in
            // progress, and a non-blank message.
            CommitCommand = new RelayCommand(p => Commit(), p => IsCommitMode && !_isCommitting && !IsRefreshInProgress && !string.IsNullOrWhiteSpace(CommitMessage));
            // Cancel reports ReturnCodeCancel and leaves the message and the draft untouched.
            CancelCommand = new RelayCommand(p => CompletionAction?.Invoke(this, AbstractDialogViewModel.ReturnCodeCancel));
            // With false, reading the files is left until EnterCommitMode calls RefreshStatus.
            if (refreshImmediately)
                RefreshStatus();
        }

        public IAnalyticsDataManager AnalyticsDataManager { get; }
        public IChangeSetViewManager ChangeSetViewManager { get; }
        public IProcessDialogViewManager ProcessDialogViewManager { get; }

        /// <summary>
        /// Told the outcome of a commit (or a cancel) with the dialog return code.
        /// </summary>
        public Action<CommitAndFileStatusViewModel, int> CompletionAction { get; set; }

        public string CommitMessage
        {
            get => _commitMessage;
            set => this.RaiseAndSetIfChanged(ref _commitMessage, value);
        }

        public bool IsCommitMode
        {
            get => _isCommitMode;
            private set => this.RaiseAndSetIfChanged(ref _isCommitMode, value);
        }

        public ICommand CommitCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Shows the commit message box, with the repository's draft message, and reads the files.
        /// </summary>
        public void EnterCommitMode()
        {
            IsCommitMode = true;
            // The draft is loaded only into an empty box, so text already typed is not replaced.
            if (string.IsNullOrEmpty(CommitMessage) && !string.IsNullOrEmpty(Repository.DraftCommitMsg))
                CommitMessage = Repository.DraftCommitMsg;
            RefreshStatus();
        }

        private void Commit()
        {
            // With the staging view, the commit takes what is staged and no file list is passed.
            // Without it, the files from GetChoosenFilePaths(false) are listed explicitly.
            IRepoProcess process = StagingViewEnabled
                ? Repository.Handler.CommitProcess(Repository.Path, CommitMessage, null, 0)
                : Repository.Handler.CommitProcess(Repository.Path, GetChoosenFilePaths(false).ToList(), CommitMessage, null, 0);
            AnalyticsDataManager?.AddInteraction("commit", new[] { "Action", "Click", "Source", "Commit Panel" });
            _isCommitting = true;
            // Repository updates stay suppressed while the process runs. The dialog callback turns
            // them back on.
            Repository.SuppressUpdates = true;
            var dialog = ProcessDialogViewManager.GenerateViewModel(Repository, null, (dlg, returnCode) =>
            {
                _isCommitting = false;
                Repository.SuppressUpdates = false;
                // Only ReturnCodeOk clears the draft and message and notifies CompletionAction.
                // Any other code keeps the message so the user can retry.
                if (returnCode == AbstractDialogViewModel.ReturnCodeOk)
                {
                    Repository.DraftCommitMsg = null;
                    CommitMessage = string.Empty;
                    CompletionAction?.Invoke(this, returnCode);
                }
                else
                {
                    // The callback's dialog is cast to ProcessDialogViewModel to read the process
                    // output for the notification.
                    NotificationsManager?.ShowNotificationDialog(Localisation.Labels.Commit, ((ProcessDialogViewModel)dlg).Output);
                }
                // Runs after success and failure alike, so the list reflects what the commit did.
                RefreshStatus();
            });
            // Starts the process. The lambda above runs when the dialog completes.
            dialog.BeginProcess(process, Localisation.Labels.Commit);
        }
    }
}
