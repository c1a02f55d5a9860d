/*
 * Drives a dialog that either adds a subtree link or edits an existing one, depending on whether a
 * SubtreeLink is passed in. Each assignment to SourcePathUrl starts CheckSource in the background.
 * CheckSource cleans up pasted clone commands and UNC paths, asks RepositoryManager for the
 * source's repository type and, for Git sources, loads the remote branches into Branches and picks
 * a default Refspec. The confirm command is enabled only once the detected type matches the
 * current repository's type. On confirm, an edit rewrites the matching link and saves the config.
 * An add either runs a subtree-add process in a pushed process dialog, with ProcessCompleted
 * recording the link afterwards, or, when the prefix folder already exists, records the link
 * directly after a yes/no prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.Dialogs;
using SourceTree.View.FileLists;
using SourceTree.View.ChangeSets;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;
using Messages = SourceTree.Localisation.Messages;
using Labels = SourceTree.Localisation.Labels;

namespace SourceTree.ViewModel.Git
{
    /// <summary>
    /// Pairs this view model with the GitAddEditSubtreeDialog view through
    /// ViewModelToViewConverter.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<GitAddEditSubtreeDialogViewModel, GitAddEditSubtreeDialog>))]
    public class GitAddEditSubtreeDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        /// <summary>
        /// Null means the dialog is in add mode, and non-null means edit mode. This choice drives
        /// AdvancedOptionsVisible, PrefixIsReadOnly, DialogTitle and which branch ConfirmAddEdit
        /// takes.
        /// </summary>
        private readonly SubtreeLink _subtreeToSave;

        private List<String> _branches;
        private ICommand _browseLocalPathCommand;
        private ICommand _browseSourceCommand;
        private ICommand _cancelCommand;
        private ICommand _confirmNewBranchCommand;
        private ICommand _determineRepoTypeDetailsCommand;
        private bool _determineRepoTypeError;
        private bool _determineRepoTypeInProgress;
        private string _determineRepoTypeOutput;
        private bool _isBranchListEditable;
        private bool _isRemoteBranchesInProgress;
        private string _prefix;
        private string _refspec;
        private RepoType _repositoryType = RepoType.None;
        private string _sourcePathUrl;
        private string _sourceRepoDescription = Messages.CloneNoSourceSupplied;
        private bool _squashCommits;
        /// <summary>
        /// Raised while CheckSource rewrites SourcePathUrl. The rewrite goes through the setter,
        /// which starts another CheckSource, and that nested check returns at once instead of
        /// resetting the state and detecting the type a second time.
        /// </summary>
        private bool _suppressSourceTrigger;
        /// <summary>
        /// Set by ConfirmAddEdit and read again by ProcessCompleted once the add process ends, so
        /// it must keep its value between those two calls.
        /// </summary>
        private String relativePrefixPath = null;

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof (GitAddEditSubtreeDialogViewModel));

        /// <summary>
        /// Creates the dialog in add mode, with no link to edit.
        /// </summary>
        public GitAddEditSubtreeDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changesetViewManager, INotificationsManager notificationsManager)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
        {
        }

        public GitAddEditSubtreeDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, SubtreeLink subtreeLink, ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager, IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changesetViewManager, INotificationsManager notificationsManager)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager, notificationsManager)
        {
            _subtreeToSave = subtreeLink;

            // In edit mode the fields are seeded from the link. Setting SourcePathUrl here also
            // starts a source check, so the type and branches of the saved source get loaded.
            if (_subtreeToSave != null)
            {
                Prefix = _subtreeToSave.Prefix;
                SourcePathUrl = _subtreeToSave.SourcePathUrl;
                Refspec = _subtreeToSave.Refspec;
            }
        }

        public String SourcePathUrl
        {
            get { return _sourcePathUrl; }
            set
            {
                SetProperty(ref _sourcePathUrl, value, "SourcePathUrl");
                // Runs after every assignment, whatever SetProperty does. CheckSource runs on the
                // thread pool, and OnCheckSourceFailed runs only if the task faults, so a normal
                // completion has no continuation work.
                Task.Run(() => CheckSource()).ContinueWith(OnCheckSourceFailed, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public String Refspec
        {
            get { return _refspec; }
            set { SetProperty(ref _refspec, value, "Refspec"); }
        }

        public String Prefix
        {
            get { return _prefix; }
            set { SetProperty(ref _prefix, value, "Prefix"); }
        }

        public Boolean SquashCommits
        {
            get { return _squashCommits; }
            set { SetProperty(ref _squashCommits, value, "SquashCommits"); }
        }

        public bool DetermineRepoTypeError
        {
            get { return _determineRepoTypeError; }
            set { SetProperty(ref _determineRepoTypeError, value, "DetermineRepoTypeError"); }
        }

        public String SourceRepoDescription
        {
            get { return _sourceRepoDescription; }
            set { SetProperty(ref _sourceRepoDescription, value, "SourceRepoDescription"); }
        }

        public bool IsRemoteBranchesInProgress
        {
            get { return _isRemoteBranchesInProgress; }
            set { SetProperty(ref _isRemoteBranchesInProgress, value, "IsRemoteBranchesInProgress"); }
        }

        public bool IsBranchListEditable
        {
            get { return _isBranchListEditable; }
            set { SetProperty(ref _isBranchListEditable, value, "IsBranchListEditable"); }
        }

        public List<String> Branches
        {
            get { return _branches; }
            set { SetProperty(ref _branches, value, "Branches"); }
        }

        public RepoType RepositoryType
        {
            get { return _repositoryType; }
            set { SetProperty(ref _repositoryType, value, "RepositoryType"); }
        }

        public bool DetermineRepoTypeInProgress
        {
            get { return _determineRepoTypeInProgress; }
            set { SetProperty(ref _determineRepoTypeInProgress, value, "DetermineRepoTypeInProgress"); }
        }

        public ICommand CancelCommand
        {
            get 
            { 
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand(p => Cancel());

                return _cancelCommand;
            }
        }

        public ICommand ConfirmAddEditCommand
        {
            get
            {
                // The can-execute test is CanExecuteConfirmAddEdit. CheckSource and
                // OnCheckSourceFailed call CommandManager.InvalidateRequerySuggested so WPF
                // re-evaluates it after the asynchronous check ends.
                if (_confirmNewBranchCommand == null)
                    _confirmNewBranchCommand = new RelayCommand(p => ConfirmAddEdit(), p => CanExecuteConfirmAddEdit());

                return _confirmNewBranchCommand;
            }
        }

        public ICommand BrowseSourceCommand
        {
            get
            {
                if (_browseSourceCommand == null)
                    _browseSourceCommand = new RelayCommand(p => BrowseSource());

                return _browseSourceCommand;
            }
        }

        public ICommand BrowserLocalPathCommand
        {
            get
            {
                if (_browseLocalPathCommand == null)
                    _browseLocalPathCommand = new RelayCommand(p => BrowseLocalPath());

                return _browseLocalPathCommand;
            }
        }


        public ICommand DetermineRepoTypeDetailsCommand
        {
            get
            {
                if (_determineRepoTypeDetailsCommand == null)
                    _determineRepoTypeDetailsCommand = new RelayCommand(p => DetermineRepoTypeDetails());

                return _determineRepoTypeDetailsCommand;
            }
        }

        public bool AdvancedOptionsVisible 
        { 
            // Shown only when adding a new subtree.
            get { return _subtreeToSave == null; }
        }

        public bool PrefixIsReadOnly 
        { 
            // Locked in edit mode. In add mode it is also locked whenever the detected source type
            // differs from this repository's type, which includes the time a check is running and
            // RepositoryType is None.
            get { return _subtreeToSave != null || Repo.RepoType != RepositoryType; }
        }

        public String DialogTitle 
        { 
            get { return _subtreeToSave == null ? Labels.AddLinkSubtreeTitle : Labels.EditSubtreeTitle; }
        }

        private void DetermineRepoTypeDetails()
        {
            // Shows the raw output stored when type detection failed, either the detection output
            // or the exception message.
            NotificationsManager.ShowNotificationDialog(Labels.DetailsMenu, _determineRepoTypeOutput);
        }

        void BrowseSource()
        {
            String path = WindowsOSHelper.BrowseForFolder(Messages.OpenSourcePath, null);

            // A null result from the folder browser leaves the current source unchanged. Otherwise
            // the new value triggers a fresh source check through the setter.
            if (path != null)
                SourcePathUrl = path;
        }

        void BrowseLocalPath()
        {
            String path = WindowsOSHelper.BrowseForFolder(Messages.OpenSourcePath, null);

            // The chosen folder is usually an absolute path, and ConfirmAddEdit later turns it
            // into a path relative to the repository.
            if (path != null)
                Prefix = path;
        }

        void Cancel()
        {
            Finish(ReturnCodeCancel);
        }

        /// <summary>
        /// Normalises the prefix into relativePrefixPath first. It then saves an edit, starts an
        /// add process, or links an existing folder. Any early return leaves the dialog open.
        /// </summary>
        void ConfirmAddEdit()
        {
            relativePrefixPath = Prefix;
            // A rooted prefix is made relative to Repo.Path. A null result, or one starting with
            // "..", is rejected with a message and the dialog stays open.
            if (FileHelper.IsPathRooted(relativePrefixPath))
            {
                relativePrefixPath = WindowsOSHelper.GetRelativePath(Repo.Path, Prefix);
                if (relativePrefixPath == null || relativePrefixPath.StartsWith(".."))
                {
                    NotificationsManager.ShowNotificationDialog(Messages.IncorrectPrefixPathTitle, Messages.IncorrectPrefixPathMsg);
                    return;
                }
            }
            // Strips a leading ".\" so that, for example, ".\lib\x" is stored as "lib\x".
            if (relativePrefixPath.StartsWith(".\\"))
                relativePrefixPath = relativePrefixPath.Substring(2);
            if (_subtreeToSave != null)
            {
                // The link is found by the original link's prefix, which the user cannot change in
                // edit mode. Only the first match is updated. If nothing matches, the config is
                // still saved and the dialog still closes.
                List<SubtreeLink> subtrees = Repo.SubtreeLinks;
                foreach (SubtreeLink t in subtrees)
                {
                    if (t.Prefix.Equals(_subtreeToSave.Prefix))
                    {
                        t.Refspec = Refspec;
                        t.SourcePathUrl = SourcePathUrl;
                        break;
                    }
                }

                // Writes the list back through the property before SaveConfig persists it.
                Repo.SubtreeLinks = subtrees;

                Logger.LogDebug("CustomSettings. Saving config...");
                Repo.SaveConfig();

                Finish(ReturnCodeOk);
            }
            else
            {
                // Start an add Subtree (git subtree add).           
                if (!FileHelper.DirectoryExists(FileHelper.CombinePath(Repo.Path, Prefix)))
                {
                    
                    // This path runs when the prefix folder does not exist yet. It requires the
                    // repository's handler to implement ISubtreeSupport, or the cast throws.
                    IRepoProcess repoProcess = ((ISubtreeSupport)Repo.Handler).GetAddSubtreeProcess(Repo.Path, relativePrefixPath, SourcePathUrl, Refspec, SquashCommits);

                    Repo.SuppressUpdates = true;  // suppress updates while we do this

                    // The process dialog reports its result to ProcessCompleted, and the link is
                    // recorded there, only after the add succeeds.
                    ProcessDialogViewModel vm = ProcessDialogViewManager.GenerateViewModel(ProcessCompleted);
                    DialogContainer.PushDialog(vm);
                    vm.BeginProcess(repoProcess, string.Format("Adding Subtree: {0} to {1}", SourcePathUrl, relativePrefixPath));
                }
                else
                {
                    // The folder already exists, so no git command is run. After a yes, the link
                    // is only recorded in the config. A no leaves this dialog open.
                    if (NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmLinkSubtreeTitle, Messages.ConfirmLinkSubtreeMsg))
                    {
                        List<SubtreeLink> subtrees = Repo.SubtreeLinks;
                        subtrees.Add(new SubtreeLink 
                            { 
                                Refspec = Refspec, 
                                Prefix = relativePrefixPath, 
                                SourcePathUrl = SourcePathUrl
                            });

                        Repo.SubtreeLinks = subtrees;

                        Logger.LogDebug("CustomSettings. Saving config...");
                        Repo.SaveConfig();

                        Finish(ReturnCodeOk);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the process dialog when it ends. Only an OK result appends the link, built
        /// from the relativePrefixPath computed earlier. For every result, the process dialog is
        /// popped and this dialog finishes with the same return code, so a failed add also closes
        /// it.
        /// </summary>
        void ProcessCompleted(AbstractDialogViewModel dlg, Int32 returnCode)
        {
            if (returnCode == ReturnCodeOk)
            {
                //update the subtree_links in the Repo.config file
                List<SubtreeLink> subtrees = Repo.SubtreeLinks;
                subtrees.Add(new SubtreeLink 
                    { 
                        Prefix = relativePrefixPath, 
                        Refspec = Refspec,
                        SourcePathUrl = SourcePathUrl
                    });   

                Repo.SubtreeLinks = subtrees;

                Logger.LogDebug("CustomSettings. Saving config...");
                Repo.SaveConfig();
            }

            DialogContainer.PopDialog();
            Finish(returnCode);
        }

        bool CanExecuteConfirmAddEdit()
        {
            // For example, a Git source in a Git repository with prefix "lib", a URL, refspec
            // "master" and no error enables confirm. A Mercurial source in a Git repository, or an
            // empty refspec, disables it.
            return RepositoryType != RepoType.None && 
                Repo.RepoType == RepositoryType &&
                !String.IsNullOrEmpty(Prefix) &&
                !String.IsNullOrEmpty(SourcePathUrl) &&
                !String.IsNullOrEmpty(Refspec) &&
                !DetermineRepoTypeError;
        }

        /// <summary>
        /// Runs when CheckSource throws. It clears the suppression flag in case the throw happened
        /// mid-normalisation, keeps the base exception's message for the details command, stops
        /// both progress indicators and sets the error flag, which disables confirm.
        /// </summary>
        private void OnCheckSourceFailed(Task t)
        {
            _suppressSourceTrigger = false;
            Logger.LogError(t.Exception, "Checking the source failed");
            _determineRepoTypeOutput = t.Exception.GetBaseException().Message;
            DetermineRepoTypeInProgress = false;
            IsRemoteBranchesInProgress = false;
            DetermineRepoTypeError = true;
            SourceRepoDescription = Messages.NotAValidSourcePathURL;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Resets the detection state, normalises the source text, awaits type detection and then
        /// loads branches for Git sources. A newer source value makes an older check stop after
        /// detection.
        /// </summary>
        async Task CheckSource()
        {
            // Here a nested call, started by the rewrite below, exits without touching any state.
            if (_suppressSourceTrigger) return;

            SourceRepoDescription = Messages.CloneNoSourceSupplied;
            // None makes PrefixIsReadOnly true and disables confirm until detection finishes.
            RepositoryType = RepoType.None;
            IsBranchListEditable = false;

            OnPropertyChanged("PrefixIsReadOnly");

            // A blank or whitespace-only source keeps the reset state, with no type and the "no
            // source" description.
            if (String.IsNullOrEmpty(SourcePathUrl.Trim()))
            {
                return;
            }

            // Examples: "git clone <url>" becomes "<url>" after 10 characters are dropped. "hg
            // clone <url>" drops 9 characters. "\\server\share" becomes "//server/share". Math.Min
            // stops an exactly "git clone" input (9 characters) from throwing and turns it into
            // "".
            _suppressSourceTrigger = true;
            // check to see if we have pasted a git/hg clone command
            if (SourcePathUrl.StartsWith("git clone"))
                SourcePathUrl = SourcePathUrl.Substring(Math.Min(10, SourcePathUrl.Length));
            else if (SourcePathUrl.StartsWith("hg clone"))
                SourcePathUrl = SourcePathUrl.Substring(Math.Min(9, SourcePathUrl.Length));
            else if (SourcePathUrl.StartsWith("\\\\"))
            {
                SourcePathUrl = SourcePathUrl.Replace("\\", "/");
            }
            _suppressSourceTrigger = false;

            _determineRepoTypeOutput = null;
            DetermineRepoTypeInProgress = true;
            DetermineRepoTypeError = false;

            // The value is captured after normalisation, so the comparison after the await only
            // detects edits made by the user.
            string src = SourcePathUrl;
            StringBuilder output = new StringBuilder();

            // If the source changed while this check ran, the newer check sets the type and the
            // description instead.
            RepoType detectedType = await RepositoryManager.DetermineRepoTypeFromPathOrUrl(src, output);
            if (src != SourcePathUrl) return;
            RepositoryType = detectedType;

            DetermineRepoTypeInProgress = false;

            // Each detected type gets its own description. None also keeps the detection output
            // for the details command and sets the error flag.
            switch (RepositoryType)
            {
                case RepoType.Git:
                    SourceRepoDescription = Messages.GitRepoIdentified;
                    break;
                case RepoType.Mercurial:
                    SourceRepoDescription = Messages.MercurialRepoIdentified;
                    break;
                case RepoType.Subversion:
                    SourceRepoDescription = Messages.SvnRepoIdentified;
                    break;
                case RepoType.None:
                    SourceRepoDescription = Messages.NotAValidSourcePathURL;
                    // store off the ouput for probing
                    _determineRepoTypeOutput = output.ToString();
                    // log this
                    Logger.LogError("Could not determine repository from: '{0}', output was:", src);
                    Logger.LogError(_determineRepoTypeOutput);
                    DetermineRepoTypeError = true;
                    break;
            }

            // Only Git sources get a branch list. Other types keep whatever Branches already held.
            if (RepositoryType == RepoType.Git)
            {
                await RefreshBranches();
            }

            // Edit mode keeps the saved refspec even when the types differ.
            if (_subtreeToSave == null && Repo.RepoType != RepositoryType) // give a default refspec if branches can change due to repositorytype change
            {
                Refspec = String.Empty;
            }
            
            // PrefixIsReadOnly depends on RepositoryType, which may have changed during the check,
            // so it is raised again here.
            OnPropertyChanged("PrefixIsReadOnly");
          
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// When called off the dispatcher thread, it re-invokes itself on that thread and returns.
        /// The property changes below therefore happen on the dispatcher thread, while the remote
        /// branch listing runs as a separate task that is awaited.
        /// </summary>
        async Task RefreshBranches()
        {
            if (Thread.CurrentThread != SourceTreeDispatcher.Thread)
            {
                await SourceTreeDispatcher.InvokeAsync(async () => await RefreshBranches());
                return;
            }

            List<String> branchList = new List<string>();

            IsBranchListEditable = false;
            IsRemoteBranchesInProgress = true;

            Action bgCode = () =>
            {
                // get the repoHandler
                IRepoHandler repoHandler = DvcsManager.GetRepositoryHandler(RepoType.Git);
                // Always uses the Git handler, whatever this repository's own type is.
                // SourcePathUrl is read when the task runs, not when RefreshBranches is called.
                IEnumerable<String> remotes = ((IBranchSupport)repoHandler).GetRemoteBranchesForUrl(SourcePathUrl);

                foreach (String b in remotes)
                {
                    branchList.Add(b);
                }
            };

            Task t = Task.Factory.StartNew(bgCode);

            await t;

            IsRemoteBranchesInProgress = false;

            Branches = branchList;

            // A default is picked only when no refspec is set. For example, ["develop","master"]
            // gives "master", ["develop"] gives "develop", and an empty list leaves it null.
            if (String.IsNullOrEmpty(Refspec))
            {
                if (branchList.Contains("master"))
                    Refspec = "master";
                else if (branchList.Count > 0)
                    Refspec = branchList[0];
                else
                    Refspec = null;
            }

            // The branch list becomes editable only after the listing has finished and Branches
            // has been replaced.
            IsBranchListEditable = true;
        }
    }
}
