/*
 * Runs the commit dialog: it collects a message, author, sign-off, amend and push options, builds
 * the version-control processes that carry out the commit, and hands them to a process dialog. The
 * constructor reads settings and repository state to pick the commit mode, default push remote,
 * author and starting message, and creates the file status view model that the other members read.
 * Commit starts the flow, which can detour through a submodule check dialog before FinaliseCommit
 * confirms with the user, builds add, remove, commit and push processes, and pushes a process
 * dialog. CommitProcessCompleted then runs when that dialog ends, restores repository updates and
 * closes this dialog. Files and staging commands from the dialog's file lists are routed to the
 * selected repository tab through the command sink members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using TaskDialogInterop;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repo;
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
using SourceTree.ViewModel.Utils;
using Labels = SourceTree.Localisation.Labels;
using Messages = SourceTree.Localisation.Messages;

namespace SourceTree.ViewModel
{

    /// <summary>
    /// View model behind the commit dialog; the type converter links it to the CommitDialog view.
    /// It works on one repository passed to the constructor and finishes with ReturnCodeOk after a
    /// commit or ReturnCodeCancel when cancelled.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<CommitDialogViewModel, SourceTree.View.Dialogs.CommitDialog>))]
    public class CommitDialogViewModel : AbstractContainerBuildingDialogViewModel, ICommandSink
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(CommitDialogViewModel));

        /// <summary>
        /// Only this value and AlternativeFileStatusFilter are accepted from the saved
        /// FileStatusFilter setting; any other saved value falls back to this one.
        /// </summary>
        private const FileStatus DefaultFileStatusFilter = (FileStatus)0xFEFE;
        private const FileStatus AlternativeFileStatusFilter = (FileStatus)0x267E;

        /// <summary>
        /// Number of processes that make up the commit itself, counted before any push processes
        /// are appended. CommitProcessCompleted compares it with the process dialog's success count
        /// to tell a failed push from a failed commit.
        /// </summary>
        private int _commitProcessCount;
        /// <summary>
        /// Paths collected by the submodule check dialog, which gets this list when Commit opens
        /// it. A fresh list is made on every Commit; SubmoduleDialogCompleted sets it to null once
        /// it has staged these paths.
        /// </summary>
        private List<string> _extraSubmodCommits;
        /// <summary>
        /// Author string the dialog started with, or the one loaded for an amend. FinaliseCommit
        /// passes an author to the commit only when Author differs from this value.
        /// </summary>
        private string _origAuthor;
        /// <summary>
        /// Files to check in the file list once it has loaded; null means nothing is pre-checked.
        /// </summary>
        private readonly IEnumerable<string> _preCheckFiles;

        private bool _signOff;
        private string _commitMessage = string.Empty;
        private ObservableCollection<string> _previousCommitMessages;
        private CommitMode _selectedCommitMode;
        private string _author;
        private bool _pushImmediately;
        private bool _createPullRequest;
        private ObservableCollection<string> _remoteList;
        private string _pushRemote;
        private bool _amendLastCommit;
        private bool _amendLastCommitEnabled;
        private int _selectedPreviousCommitMessage;
        private ICommand _commitCommand;
        private ICommand _cancelCommand;
        private FontFamily _commitTextFontFamily;
        private WorkingCopyChangeSetViewModel _fileStatusVM;
        private bool _showColumnGuide;
        private double _columnGuideWidth;

        /// <summary>
        /// Remote branch the push targets, set only by AddPushProcesses when push processes are
        /// added; it stays null when no push is queued.
        /// </summary>
        public string PushedRemoteBranch { get; set; }

        /**
         * Construction and Setup
         */
        public CommitDialogViewModel(Repository repo,
            Action<AbstractDialogViewModel, int> completionAction,
            ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager, 
            IRepositoryManager repositoryManager, 
            IAnalyticsDataManager analyticsDataManager, 
            ITraceManager traceManager, 
            IDispatcher sourceTreeDispatcher, 
            IAccountManager accountManager,
            IFailureHandler failureHandler,
            IDvcsManager dvcsManager,
            IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager,
            IDiffViewManager diffViewManager,
            IChangeSetViewManager changeSetViewManager,
            IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager, 
            IChangeSetViewManager changesetViewManager,
            INotificationsManager notificationsManager, 
            CommitMode commitMode = CommitMode.Auto, 
            IEnumerable<string> preCheckFiles = null,
            IRepositoryTabContainerViewModel repositoryTabContainerViewModel = null)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, analyticsDataManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
        {
            // Stored before the file status view model is generated, because that call reads this
            // property.
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            _preCheckFiles = preCheckFiles;
            if (SourceTree.Properties.Settings.Default.UseFixedWidthCommitFont)
            {
                _commitTextFontFamily = new FontFamily("Consolas");  // Consolas is MS standard font for Visual Studio
            }
            else
            {
                _commitTextFontFamily = System.Windows.SystemFonts.MessageFontFamily;
            }

            // Read the file status filter from the global settings,
            // falling back to the default filter if the setting holds any other value.
            FileStatus fileStatusFilter = (FileStatus)Settings.Default.FileStatusFilter;
            // Only the two known filter values are kept; any other saved number is replaced by the
            // default.
            if (fileStatusFilter != DefaultFileStatusFilter && fileStatusFilter != AlternativeFileStatusFilter)
            {
                fileStatusFilter = DefaultFileStatusFilter;
            }

            // Must be assigned before Refresh and the commit mode logic below, since both read the
            // file status view model.
            _fileStatusVM = changeSetViewManager.GenerateViewModel<WorkingCopyChangeSetViewModel>(repo, RepositoryTabContainerViewModel, false, fileStatusFilter);
            // Auto picks a mode from the repository: Git uses staged files when the staging view
            // is on and all files otherwise, and every other repository type commits selected
            // files. An explicit mode is used unchanged.
            if (commitMode == CommitMode.Auto)
            {
                if (Repo.RepoType == RepoType.Git)
                {
                    _selectedCommitMode = _fileStatusVM.StagingViewEnabled ? CommitMode.StagedFiles : CommitMode.AllFiles;
                }
                else
                {
                    _selectedCommitMode = CommitMode.SelectedFiles;
                }
            }
            else
            {
                _selectedCommitMode = commitMode;
            }
            // The column guide needs both settings on; with a proportional font the guide stays
            // off whatever its own setting says.
            ShowColumnGuide = SourceTree.Properties.Settings.Default.UseFixedWidthCommitFont && SourceTree.Properties.Settings.Default.ShowCommitColumnGuide;

            // Refresh(false) here loads the file status before the dialog is shown; Refresh
            // dereferences FileStatusVM, so this order matters.
            ReconfigureStatusView();
            Refresh(false);

            // setup auto complete values
            var remoteNames = repo.Handler.GetRemoteRepositories(repo.Path).Keys.ToList();
            // "Subversion" is added as a pseudo-remote when git-svn interop is present;
            // AddPushProcesses treats that name as a request to dcommit instead of pushing.
            if (repo.Handler.HasSvnInterop(repo.Path))
            {
                remoteNames.Add("Subversion");
            }

            RemoteList = new ObservableCollection<string>(remoteNames);

            // Worked out once at construction; nothing in this class recalculates it later.
            _amendLastCommitEnabled = repo.Handler.IsSafeToAmendLastCommit(repo.Path);

            // See if the 'default' remote name is in the list (usually "origin")
            string defaultRemoteName = Repo.RepoType == RepoType.Git ? "origin" : "default";
            // The push option is preset from the PushOnCommit setting only when the default remote
            // exists. With other remotes the first one listed becomes the push target but pushing
            // stays off; with none, PushRemote stays null.
            if (remoteNames.Contains(defaultRemoteName))
            {
                PushRemote = defaultRemoteName;
                PushImmediately = SourceTree.Properties.Settings.Default.PushOnCommit;
            }
            else if (remoteNames.Count > 0)
            {
                PushRemote = remoteNames[0];
            }

            // Kept in _origAuthor so that FinaliseCommit can tell whether the user edited the
            // author.
            _origAuthor = repo.Handler.GetDefaultAuthorDisplayString(repo.Path);
            Author = _origAuthor;

            // Get the commit message, try to pull from the repo history first
            // (may be uncommitted state), otherwise try merge message (if applicable),
            // otherwise try to get the default text
            string commitMessage = null;
            // The order is draft, then merge message, then template. For example, a repository
            // with a saved draft keeps that draft even during a merge, and the template is read
            // only when both earlier sources are empty.
            if (!string.IsNullOrEmpty(repo.DraftCommitMsg))
            {
                commitMessage = repo.DraftCommitMsg;
            }
            else if (repo.IsMergeInProgress)
            {
                commitMessage = repo.Handler.GetDefaultMergeMessage(repo.Path);
            }

            // just retrieve from hgrc or gitconfig
            if (string.IsNullOrEmpty(commitMessage))
            {
                commitMessage = repo.Handler.GetCommitMessageTemplate(repo.Path);
            }

            // If the template is also null, CommitMessage keeps its initial empty string rather
            // than becoming null.
            if (commitMessage != null)
            {
                CommitMessage = commitMessage;
            }

            if (SourceTree.Properties.Settings.Default.PreviousCommitMessages == null)
            {
                PreviousCommitMessages = new ObservableCollection<string>();
            }
            else
            {
                PreviousCommitMessages = new ObservableCollection<string>(SourceTree.Properties.Settings.Default.PreviousCommitMessages.Cast<string>());
            }

            // Index 0 holds a label, not a message; ApplyPreviousCommitMessage ignores index 0, so
            // the saved messages start at index 1.
            PreviousCommitMessages.Insert(0, Labels.RecentMessages);
            // Selecting index 0 runs ApplyPreviousCommitMessage, which does nothing for that
            // index, so the message loaded above is left untouched.
            SelectedPreviousCommitMessage = 0;
        }

		public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get;  private set; }

        private void ReconfigureStatusView()
        {
        }

        /**
         * Local Properties 
         */
        public bool SignOff
        {
            get { return _signOff;  }
            set { SetProperty(ref _signOff, value); }
        }

        public string CommitMessage
        {
            get { return _commitMessage; }
            set { SetProperty(ref _commitMessage, value); }
        }

        public ObservableCollection<string> PreviousCommitMessages
        {
            get { return _previousCommitMessages; }
            set { SetProperty(ref _previousCommitMessages, value); }
        }

        public CommitMode SelectedCommitMode
        {
            get { return _selectedCommitMode; }
            set
            {
                // Changing the mode refreshes with clearContents true, so the file list is
                // reloaded for the new mode.
                SetProperty(ref _selectedCommitMode, value);
                ReconfigureStatusView();
                Refresh(true);
            }
        }

        public string Author
        {
            get { return _author; }
            set { SetProperty(ref _author, value); }
        }

        public bool PushImmediately
        {
            get { return _pushImmediately; }
            set { SetProperty(ref _pushImmediately, value); }
        }

        public bool CreatePullRequest
        {
            get { return _createPullRequest; }
            set { SetProperty(ref _createPullRequest, value); }
        }

        public ObservableCollection<string> RemoteList
        {
            get{ return _remoteList; }
            set{ SetProperty(ref _remoteList, value); }
        }

        public string PushRemote
        {
            get { return _pushRemote; }
            set { SetProperty(ref _pushRemote, value); }
        }

        public bool IsGit { get { return Repo.RepoType == RepoType.Git; } }

        public bool AmendLastCommit
        {
            get { return _amendLastCommit; }
            set 
            { 
                // The flag is stored before anything else runs, so when the user declines to
                // replace the text below, amend stays switched on and FinaliseCommit still adds
                // the Amend option.
                SetProperty(ref _amendLastCommit, value);
                if (_amendLastCommit)
                {
                    // Load previous commit
                    Model.CommitDetails commitDetails = Repo.Handler.GetLatestCommitDetails(Repo.Path);
                    // If there is already non-empty text and the user declines replacing it, the
                    // method returns without loading the previous commit. In that case Author,
                    // _origAuthor and SignOff are left unchanged.
                    if (CommitMessage != null 
                        && CommitMessage.Trim().Length > 0
                        && !NotificationsManager.ShowNotificationDialogWithYesConfirmation(
                            Messages.ConfirmReplaceCommitTextTitle, 
                            Messages.ConfirmReplaceCommitTextMsg))
                    {
                        return;
                    }

                    // For an amend, the previous commit's message replaces the current text
                    // outright; nothing is appended.
                    CommitMessage = commitDetails.message;
                    if (!string.IsNullOrEmpty(commitDetails.author))
                    {
                        Author = commitDetails.author;
                    }
                    else
                    {
                        Author = Repo.Handler.GetDefaultAuthorDisplayString(Repo.Path);
                    }

                    // The loaded author becomes the new baseline, so an amend keeps the previous
                    // commit's author unless the user edits it.
                    _origAuthor = Author;

                    // Auto-detect signoff
                    string signOffPattern = "^Signed-off-by:.*";
                    // Multiline makes ^ match at the start of any line, so a Signed-off-by trailer
                    // anywhere in the message turns SignOff on, and a message without one turns it
                    // off.
                    SignOff = CommitMessage != null && Regex.IsMatch(CommitMessage, signOffPattern, RegexOptions.Multiline);
                }
                else
                {
                    // Restore Author to default
                    Author = Repo.Handler.GetDefaultAuthorDisplayString(Repo.Path);
                    // Turning amend off resets the author and its baseline, but the loaded message
                    // and SignOff are left as they are.
                    _origAuthor = Author;
                }
            }
        }

        public bool AmendLastCommitEnabled
        {
            get { return _amendLastCommitEnabled; }
            set { SetProperty(ref _amendLastCommitEnabled, value); }
        }

        public int SelectedPreviousCommitMessage
        {
            get { return _selectedPreviousCommitMessage; }
            set 
            { 
                // Setting any index above 0 appends that message and then sets the index back to
                // 0; that second set runs the apply step again, which stops because the index is
                // 0.
                SetProperty(ref _selectedPreviousCommitMessage, value); 

                // Do apply
                ApplyPreviousCommitMessage();
            }
        }

        public ICommand CommitCommand 
        {
            get
            {
                if (_commitCommand == null)
                {
                    // The command is disabled while the file list is refreshing, so a commit
                    // cannot be built from a partly loaded list.
                    _commitCommand = new RelayCommand(p => Commit(), p => CanExecuteCommit());
                }
                return _commitCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(p => Cancel());
                }
                return _cancelCommand;
            }
        }

        public FontFamily CommitTextFontFamily
        {
            get { return _commitTextFontFamily; }
            set { SetProperty(ref _commitTextFontFamily, value); }
        }

        public WorkingCopyChangeSetViewModel FileStatusVM
        {
            get { return _fileStatusVM; }
            set { SetProperty(ref _fileStatusVM, value); }
        }

        public bool ShowColumnGuide
        {
            get { return _showColumnGuide; }
            set { SetProperty(ref _showColumnGuide, value); }
        }

        public double ColumnGuideWidth
        {
            get { return _columnGuideWidth; }
            set { SetProperty(ref _columnGuideWidth, value); }
        }


        /// <summary>
        /// The files the dialog was opened for start checked once the list has been read.
        /// </summary>
        public override async Task InitAsync()
        {
            // Without pre-check files the list is left to load in the normal way.
            if (_preCheckFiles == null)
                return;
            // The refresh is awaited so the file records exist before CheckFiles tries to tick
            // them.
            await FileStatusVM.RefreshFileList(false);
            FileStatusVM.CheckFiles(_preCheckFiles);
        }

        /**
         * Local initialization 
         */
        public sealed override void Refresh(bool clearContents)
        {
            // Sealed because the constructor calls it; the base refresh runs first and then the
            // file status is refreshed.
            base.Refresh(clearContents);

            FileStatusVM.RefreshStatus();
        }

        /**
         * Logic to perform on events
         */
        private void AddCommitMessage()
        {
            // Messages are trimmed before saving, so "fix " and "fix" are stored as one entry.
            string toAdd = CommitMessage != null? CommitMessage.Trim() : string.Empty;
            if (toAdd.Length > 0)
            {
                StringCollection messageList = Settings.Default.PreviousCommitMessages;
                if (messageList == null)
                {
                    Settings.Default.PreviousCommitMessages = messageList = new StringCollection();
                }

                // The history is newest first, with no duplicates and at most 20 entries. A
                // message that is already stored is not moved to the front; a new 21st message
                // pushes out the oldest entry at the end.
                if (!messageList.Contains(toAdd))
                {
                    messageList.Insert(0, toAdd);
                    while (messageList.Count > 20)
                    {
                        messageList.RemoveAt(messageList.Count - 1);
                    }
                }
            }            
        }

        private void Cancel()
        {
            // Save off the draft message before closing
            if (CommitMessage != null)
            {
                // The trimmed text is kept as a draft in the repository config, so the constructor
                // reloads it the next time the dialog opens.
                string message = CommitMessage.Trim();
                Repo.DraftCommitMsg = message;
            }
            else
            {
                Repo.DraftCommitMsg = string.Empty;
            }

            Logger.LogDebug("CustomSettings. Saving config...");
            // Saved before Finish so the draft is written even though the dialog then closes.
            Repo.SaveConfig();

            Finish(ReturnCodeCancel);
        }

        private bool IsMercurialAndNotPushedToDefaults()
        {
            // True for Mercurial when no push runs, or when the push goes to a remote other than
            // "default" or "default-push". In those cases the new commit counts as outgoing, so
            // the outgoing count is raised by one.
            return Repo.RepoType == RepoType.Mercurial && 
                (!PushImmediately || (!String.Equals(PushRemote, "default") && !String.Equals(PushRemote, "default-push")));
        }

        private void CommitProcessCompleted(AbstractDialogViewModel repoDlg, int returnCode)
        {
            // Updates were paused in FinaliseCommit before the processes started; they are resumed
            // here for every outcome.
            Repo.SuppressUpdates = false;

            // Removes the process dialog that FinaliseCommit pushed, so the container returns to
            // this dialog.
            ProcessDialogViewModel processViewModel = DialogContainer.PopDialog() as ProcessDialogViewModel;
            if (returnCode == ReturnCodeOk)
            {
                if (IsMercurialAndNotPushedToDefaults())
                {
                    // If outgoing simply increase by the amount commited, otherwise recalc, so remotes are showing latest info
                    Repo.NotifyRemoteChangesIncomingOutgoing(Repo.IncomingChangesCount, Repo.OutgoingChangesCount + 1);
                }

                if (Repo.RepoType == RepoType.Git)
                {
                    // For Git the remote status is checked again instead of adjusted by hand.
                    RepositoryManager.CheckRemoteForUpdates(Repo, true, false);
                }
                else if (PushImmediately)
                {
                    if (String.Equals(PushRemote, "default") || 
                        String.Equals(PushRemote, "default-push"))
                    {
                        // A Mercurial push to the default remote leaves nothing outgoing, so the
                        // outgoing count is set to 0.
                        Repo.NotifyRemoteChangesIncomingOutgoing(Repo.IncomingChangesCount, 0);
                    }
                }

                Finish(returnCode);
            }
            //If we are committing and pushing then we pass through this code twice
            //once directly after the commit is made and again after the second push process is complete
            //The commit to repo and first process will likely always successfully complete the second
            //process "repository availability" can fail if remote connections are unavailable
            //In that event we still commit successfully but the die to no remote connection
            //Changes we want to jump out and finish with a OK response in this scenario
            else if (PushImmediately && processViewModel != null && processViewModel.SuccessfulProcessCount == _commitProcessCount)
            {
                if (IsMercurialAndNotPushedToDefaults())
                {
                    // If outgoing simply increase by the amount commited, otherwise recalc, so remotes are showing latest info
                    Repo.NotifyRemoteChangesIncomingOutgoing(Repo.IncomingChangesCount, Repo.OutgoingChangesCount + 1);
                }

                Finish(ReturnCodeOk);

                NotificationsManager.ShowNotificationDialog(Messages.PushFromCommitFailedTitle, Messages.PushFromCommitFailedMsg);

            }
        }

        private void Commit()
        {
            // A fresh list on every attempt, so paths from an earlier, cancelled submodule check
            // are not carried over.
            _extraSubmodCommits = new List<string>();
            // Check submodule status
            if (Settings.Default.GitCheckSubmodulesOnCommit && Repo.Handler.HasSubmodules(Repo.Path))
            {
                SubmoduleCheckDialogViewModel.Mode mode = SubmoduleCheckDialogViewModel.Mode.Commit;
                // Uses the same condition as AddPushProcesses, so the submodule check knows
                // whether a push will follow the commit.
                if (PushImmediately && !String.IsNullOrEmpty(PushRemote))
                {
                    mode = SubmoduleCheckDialogViewModel.Mode.CommitAndPush;
                }

                SubmoduleCheckDialogViewModel submodCheckDialog = new SubmoduleCheckDialogViewModel(Repo, mode, _extraSubmodCommits, SubmoduleDialogCompleted, RepositoryTabContainerViewModel, CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, SourceTreeDispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager, FileListContainerViewManager, DiffViewManager, ChangeSetViewManager, ConfigurationManager, ProcessDialogViewManager, NotificationsManager);
                // The commit goes on from SubmoduleDialogCompleted once this dialog closes.
                DialogContainer.PushDialog(submodCheckDialog);
            }
            else
            {
                FinaliseCommit();
            }
        }

        private bool CanExecuteCommit()
        {
            return FileStatusVM != null && !FileStatusVM.IsRefreshInProgress;
        }

        private void SubmoduleDialogCompleted(AbstractDialogViewModel repoDlg, int returnCode)
        {
            // If the submodule check is cancelled, nothing is committed and the commit dialog
            // stays open.
            DialogContainer.PopDialog();
            if (returnCode == ReturnCodeOk)
            {
                // In staged mode the extra submodule paths are added to the index here, since the
                // staged commit below takes no file list. In the other modes they are joined to
                // the selected files inside FinaliseCommit instead.
                if (Repo.RepoType == RepoType.Git 
                    && _extraSubmodCommits != null 
                    && _extraSubmodCommits.Count > 0 
                    && SelectedCommitMode == CommitMode.StagedFiles)
                {
                    foreach (IRepoProcess proc in Repo.Handler.AddProcesses(Repo.Path, _extraSubmodCommits))
                    {
                        proc.Run(ProcessPriorityClass.Normal);
                    }
                    _extraSubmodCommits = null; // Can now forget about these
                }

                FinaliseCommit();
            }
        }

        private void FinaliseCommit()
        {
            // Null is turned into an empty string so the Trim calls below and in the commit
            // processes have a value to work on.
            if (CommitMessage == null)
            {
                CommitMessage = string.Empty;
            }
            
            // Check for an empty commit message
            if (CommitMessage.Trim().Length == 0)
            {
                // Asks before an empty commit unless the user has suppressed this warning;
                // anything other than OK aborts and leaves the dialog open.
                TaskDialogSimpleResult showingEmptyDialog =
                    DialogHelper.MaybeShowSuppressedMessageBox(
                        Messages.EmptyCommitMessageTitle,
                        Messages.EmptyCommitMessage,
                        TaskDialogCommonButtons.OKCancel,
                        SourceTree.Properties.Settings.Default.SuppressWarningOnEmptyCommit,
                        b => { SourceTree.Properties.Settings.Default.SuppressWarningOnEmptyCommit = b; });

                if (showingEmptyDialog != TaskDialogSimpleResult.Ok)
                {
                    return;
                }
            }

            // The message joins the history before the amend confirmation, so it is remembered
            // even if the user then cancels the amend.
            AddCommitMessage();

            // Options build up as flags: Amend and Signoff here, and CommitAll further down for
            // whichever mode applies.
            CommitOptions options = 0;
            if (AmendLastCommit)
            {
                TaskDialogSimpleResult showingConfirmationDialog =
                    DialogHelper.MaybeShowSuppressedMessageBox(
                        Messages.CommitAmendWarningTitle,
                        Messages.CommitAmendWarningMsg,
                        TaskDialogCommonButtons.OKCancel,
                        SourceTree.Properties.Settings.Default.SuppressWarningOnAmendCommit,
                        b => { SourceTree.Properties.Settings.Default.SuppressWarningOnAmendCommit = b; });

                if (showingConfirmationDialog != TaskDialogSimpleResult.Ok)
                {
                    return;
                }
                
                options |= CommitOptions.Amend;
            }
            
            if (SignOff)
            {
                options |= CommitOptions.Signoff;
            }

            // Only mention the author if it has been changed
            string author = null;
            // An empty or unchanged author is passed as null, so the repository default author is
            // used.
            if (!string.IsNullOrEmpty(Author) && !Author.Equals(_origAuthor))
            {
                author = Author;
            }

            // Generate the associated processes
            if (SelectedCommitMode == CommitMode.StagedFiles)
            {
                // the way that amend works is it auto stages everything so make sure we don't prompt
                if (!AmendLastCommit && !Repo.IsMergeInProgress && !_fileStatusVM.AllFileRecords().Any(r => r.IsStaged))
                {
                    if (NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.NoStagedChangesCommitAllTitle, Messages.NoStagedChangesCommitAllMsg))
                    {
                        options |= CommitOptions.CommitAll;
                    }
                    else
                    {
                        return;
                    }
                }
            
                List<IRepoProcess> processes = new List<IRepoProcess>();
                // Add files
                AnalyticsDataManager.AddInteraction("commit", new[] { "Action", "Click", "Source", "Commit Sheet" });
                processes.Add(Repo.Handler.CommitProcess(Repo.Path, CommitMessage, author, options));
                // Taken before push processes are added, so the count covers only the commit; in
                // this mode it is always 1.
                _commitProcessCount = processes.Count;

                // Push immediately?
                AddPushProcesses(processes);

                // Clear any draft messge from the saved state - we're committing this to the repo history
                Repo.DraftCommitMsg = null;

                Logger.LogDebug("CustomSettings. Saving config...");
                Repo.SaveConfig();

                // Updates stay paused until CommitProcessCompleted resets this flag.
                Repo.SuppressUpdates = true;

                // Show extra window
                ProcessDialogViewModel processViewModel = ProcessDialogViewManager.GenerateViewModel(Repo, 
                    CommitProcessCompleted);
                DialogContainer.PushDialog(processViewModel);
                processViewModel.BeginProcess(processes, "Committing");
            }
            else
            {
                List<IRepoProcess> processes = new List<IRepoProcess>();

                IEnumerable<FileStatusRecord> fileRecords = _fileStatusVM.AllFileRecords();
                
                // Find which files are checked
                List<string> selectedFiles = new List<string>();
                List<string> newFiles = new List<string>();
                List<string> deletedFiles = new List<string>();

                // As the files Enumerable is lazy, let's keep track of the predicate of not every file is checked; 
                // if these ever diverge, this means not every file was checked, and thus we can't just use the -a option.
                bool fileStatusDoesNotEqualAllFileRecords = false;
                // Checked untracked files go into an add list and checked deleted files into a
                // remove list, and every checked file also goes into selectedFiles. An unchecked
                // file that is tracked sets the flag; an unchecked untracked file does not, so the
                // all-files commit is still used when only untracked files are left unchecked.
                foreach (FileStatusRecord record in fileRecords)
                {
                    if (record.Checked)
                    {
                        selectedFiles.Add(record.Filepath);
                        if (record.Status == FileStatus.Unknown)
                        {
                            newFiles.Add(record.Filepath);
                        }
                        else if (record.Status == FileStatus.Deleted)
                        {
                            deletedFiles.Add(record.Filepath);
                        }

                        continue;
                    }

                    // in theory we should never see anything that's !fileRecord.Checked, 
                    // but if that's ever the case, this means that not every file was checked, so we should treat this commit differently.
                    if (record.Status != FileStatus.Unknown)
                    {
                        fileStatusDoesNotEqualAllFileRecords = true;
                    }
                }

                // Committing with nothing selected is allowed only when amending, merging, or on a
                // new branch.
                if (selectedFiles.Count == 0 && !AmendLastCommit && !Repo.IsMergeInProgress && !Repo.IsNewBranch)
                {
                    NotificationsManager.ShowNotificationDialog(Messages.NoFilesToCommit, Messages.NoFilesToCommitMessage);
                    return;
                }

                // Untracked files selected (exist already, but not like in the repository)            
                if (newFiles.Count > 0)
                {
                    // Check we want to do this
                    TaskDialogSimpleResult showingUntrackedFileDialog =
                        DialogHelper.MaybeShowSuppressedMessageBox(
                            Messages.ConfirmAddFilesTitle,
                            string.Format(
                                Messages.ConfirmAddFilesMessage,
                                DialogHelper.ListToStringForDialog(newFiles)),
                            TaskDialogCommonButtons.OKCancel,
                            SourceTree.Properties.Settings.Default.SuppressAddOnCommitWarning,
                            b => { SourceTree.Properties.Settings.Default.SuppressAddOnCommitWarning = b; });

                    // Declining the add prompt aborts the whole commit, not just the add step.
                    if (showingUntrackedFileDialog != TaskDialogSimpleResult.Ok)
                    {
                        return;
                    }

                    // Check for file size
                    if (!RepoHelper.CheckForOversizedFiles(newFiles, Repo)) { return; }

                    processes.AddRange(Repo.Handler.AddProcesses(Repo.Path, newFiles));
                }

                // Removed files - these have been deleted but their deletion is not committed yet
                if (deletedFiles.Count > 0)
                {
                    // Check we want to do this
                    TaskDialogSimpleResult showingDeletedFileDialog =
                        DialogHelper.MaybeShowSuppressedMessageBox(
                            Messages.ConfirmRemove,
                            string.Format(
                                Messages.ConfirmRemoveFilesMsg,
                                DialogHelper.ListToStringForDialog(deletedFiles)),
                            TaskDialogCommonButtons.OKCancel,
                            SourceTree.Properties.Settings.Default.SuppressAddOnCommitWarning,
                            b => { SourceTree.Properties.Settings.Default.SuppressAddOnCommitWarning = b; });

                    if (showingDeletedFileDialog != TaskDialogSimpleResult.Ok)
                    {
                        return;
                    }

                    processes.AddRange(Repo.Handler.RemoveProcesses(Repo.Path, deletedFiles));
                }

                // When every tracked file is checked, a single commit with CommitAll is used
                // without a file list. The extra submodule paths are not added in this case.
                if (!fileStatusDoesNotEqualAllFileRecords)
                {
                    // Existing files may have been deleted
                    options |= CommitOptions.CommitAll;

                    // And commit... this way particular files don't need to be adding, saves us asking for permission
                    processes.Add(Repo.Handler.CommitProcess(Repo.Path, CommitMessage, author, options));
                }
                else
                {
                    // Include any extra files from submodule checks
                    if (Repo.RepoType == RepoType.Git
                        && _extraSubmodCommits != null
                        && _extraSubmodCommits.Count > 0)
                    {
                        selectedFiles.AddRange(_extraSubmodCommits);
                    }

                    // Do commit
                    processes.Add(Repo.Handler.CommitProcess(Repo.Path, selectedFiles, CommitMessage, author, options));
                }

                // Example: one add process, one remove process and one commit give 3 here, before
                // any push processes are appended.
                _commitProcessCount = processes.Count;

                // Push immediately?
                AddPushProcesses(processes);

                // Clear any draft message in the repo - it's been saved off already
                Repo.DraftCommitMsg = null;

                Logger.LogDebug("CustomSettings. Saving config...");
                Repo.SaveConfig();

                Repo.SuppressUpdates = true;

                // Show extra window
                ProcessDialogViewModel processViewModel = ProcessDialogViewManager.GenerateViewModel(Repo, 
                    CommitProcessCompleted);
                DialogContainer.PushDialog(processViewModel);
                processViewModel.BeginProcess(processes, "Committing");
            }
        }

        /// <summary>
        /// Appends the chosen message straight onto the current text with no separator. For
        /// example, "WIP" followed by a selected "fix typo" gives "WIPfix typo".
        /// </summary>
        private void ApplyPreviousCommitMessage()
        {
            if (SelectedPreviousCommitMessage != 0)
            {
                string message = PreviousCommitMessages[SelectedPreviousCommitMessage];
                if (CommitMessage == null)
                {
                    CommitMessage = message;
                }
                else
                {
                    CommitMessage += message;
                }

                SelectedPreviousCommitMessage = 0;
            }
        }

        private void AddPushProcesses(List<IRepoProcess> processes)
        {
            // Nothing is added unless pushing is on and a remote is chosen, so PushedRemoteBranch
            // stays as it was.
            if (PushImmediately && !String.IsNullOrEmpty(PushRemote))
            {
                AnalyticsDataManager.AddInteraction("push", new[] { "Action", "Cascade", "Source", "Commit Sheet" });
                if (Repo.RepoType == RepoType.Git)
                {
                    if (PushRemote.Equals("Subversion"))
                    {
                        TaskDialogSimpleResult showingPushConfirmationDialog =
                            DialogHelper.MaybeShowSuppressedMessageBox(
                                Messages.GitSvnPushConfirmTitle,
                                Messages.GitSvnPushConfirmMsg,
                                TaskDialogCommonButtons.YesNo,
                                SourceTree.Properties.Settings.Default.SuppressWarningOnPushGitSvn,
                                b => { SourceTree.Properties.Settings.Default.SuppressWarningOnPushGitSvn = b; });

                        // Answering No skips the dcommit, but the commit processes already in the
                        // list still run.
                        if (showingPushConfirmationDialog != TaskDialogSimpleResult.Yes)
                        {
                            return;
                        }

                        processes.AddRange(Repo.Handler.GetSvnDCommitProcesses(Repo.Path, null));
                    }
                    else
                    {
                        RemoteInfo remoteInfo = Repo.Handler.GetRemoteInfo(Repo.Path, PushRemote, false);
                        PushBranchEntry entry = new PushBranchEntry();
                        entry.LocalBranch = Repo.CurrentBranch;
                        entry.Push = true;
                        entry.Track = true;
                        string s;
                        // The remote's branch mapping for the current branch decides the push
                        // target; without one, a branch of the same name is used. For example,
                        // local "feature" with no mapping pushes to "feature".
                        if (remoteInfo.LocalToRemoteBranchPush.TryGetValue(entry.LocalBranch, out s))
                        {
                            entry.RemoteBranch = s;
                        }
                        else
                        {
                            entry.RemoteBranch = entry.LocalBranch;
                        }

                        List<PushBranchEntry> entries = new List<PushBranchEntry>();
                        entries.Add(entry);
                        processes.AddRange(Repo.Handler.GetPushProcesses(Repo.Path, PushRemote, entries, false));
                        // Recorded so callers can read where the push went once the dialog has
                        // finished.
                        PushedRemoteBranch = entry.RemoteBranch;
                    }
                }
                else
                {
                    processes.Add(Repo.Handler.GetPushProcess(Repo.Path, PushRemote, null, null, false));
                    // Non-Git pushes use the current branch name as the recorded target branch.
                    PushedRemoteBranch = Repo.CurrentBranch;
                }
            }
        }
        
        public override IEnumerable<string> SelectedFiles(bool recursive)
        {
            // Selection queries are answered by the embedded file status view model.
            return FileStatusVM.SelectedFiles(recursive: recursive);
        }

        public override IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive)
        {
            return FileStatusVM.SelectedFileRecords(recursive: recursive);
        }

        public override bool SelectionIsStagingArea()
        {
            // True only when a file list container exists and its current selection is in the
            // staging area.
            return FileStatusVM.CurrentFileListContainerViewModel != null && FileStatusVM.CurrentWorkingCopyFileListContainerViewModel.SelectionIsStagingArea;
        }

        public override bool IsStagingViewEnabled()
        {
            return FileStatusVM.StagingViewEnabled;
        }

        public override void ExternalDiff()
        {
            FileStatusVM.ExternalDiff();
        }

        #region Command Sink
        private IRepoTabViewModel SelectedTabVM
        {
            get { return RepositoryTabContainerViewModel.SelectedRepoTabViewModel; }
        }

        /// <summary>
        /// Claims the four staging commands: the first three ask the selected repository tab
        /// whether they can run, and AddRemove only needs a tab to be selected. Every other command
        /// is reported as not handled, so it can be routed elsewhere.
        /// </summary>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            if (command == RoutedCommands.AddCommand)
            {
                handled = true;
                return SelectedTabVM != null && SelectedTabVM.CanExecuteStage();
            }

            if (command == RoutedCommands.UnstageCommand)
            {
                handled = true;
                return SelectedTabVM != null && SelectedTabVM.CanExecuteUnstage();
            }

            if (command == RoutedCommands.RemoveCommand)
            {
                handled = true;
                return SelectedTabVM != null && SelectedTabVM.CanExecuteRemove();
            }

            if (command == RoutedCommands.AddRemoveCommand)
            {
                handled = true;
                return SelectedTabVM != null;
            }

            handled = false;
            return false;
        }


        public void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            // Each of the four staging commands is marked handled and logged to analytics even
            // when no tab is selected. In that case the action itself is skipped.
            handled = false;

            // Commands we might see from files with a RepositoryTabContext                
            if (command == RoutedCommands.AddCommand)
            {
                handled = true;
                AnalyticsDataManager.AddInteraction("add", new[] { "Action", "Click", "Source", "Commit Sheet" });
                if (SelectedTabVM != null)
                    SelectedTabVM.Stage();
            }

            if (command == RoutedCommands.UnstageCommand)
            {
                handled = true;
                AnalyticsDataManager.AddInteraction("unstage", new[] { "Action", "Click", "Source", "Commit Sheet" });
                if (SelectedTabVM != null)
                    SelectedTabVM.Unstage();
            }

            if (command == RoutedCommands.RemoveCommand)
            {
                handled = true;
                AnalyticsDataManager.AddInteraction("remove", new[] { "Action", "Click", "Source", "Commit Sheet" });
                if (SelectedTabVM != null)
                    SelectedTabVM.Remove();
            }

            if (command == RoutedCommands.AddRemoveCommand)
            {
                handled = true;
                AnalyticsDataManager.AddInteraction("add_remove_all_files", new[] { "Action", "Click", "Source", "Commit Sheet" });

                if (SelectedTabVM != null)
                    SelectedTabVM.AddRemove();
            }

        }
        #endregion
    }
}
