/*
 * Backs the panel that gathers flow initialisation settings for a Git or Mercurial repository and
 * then runs the repository handler's flow init process. The constructor fills the fields with
 * defaults, the bound properties raise change notifications, and ConfirmCommand stays disabled
 * until every required name is non-blank. Confirm may first write the flow configuration itself,
 * then pushes a process dialog that runs the init. InitCompleted later closes that dialog,
 * re-enables repository updates, and either finishes the container or removes any configuration
 * that Confirm wrote.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.ChangeSets;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Flow
{
    /// <summary>
    /// A VM implementation of the FlowInit dialog
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<FlowInitPanelViewModel, View.Flow.FlowInitPanel>))]
    public class FlowInitPanelViewModel : FlowChildPanelViewModel
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowInitPanelViewModel" /> class.
        /// </summary>
        /// <param name="repo">The current repo.</param>
        /// <param name="container">The container.</param>
        public FlowInitPanelViewModel(Repository repo, FlowContainerDialogViewModel container, ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager,
            IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher dispatcher, Accounts.IAccountManager accountManager, IFailureHandler failureHandler, Dvcss.IDvcsManager dvcsManager,
            IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, View.Container.IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            Configuration.IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager, Notifications.INotificationsManager notificationsManager)
            : base(container, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                  configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
            // _repo must be assigned before UseDefaults, which reads its RepoType to choose the
            // production branch name.
            _repo = repo;
            UseDefaults();
        }

        #endregion

        #region Properties

        public string ProductionBranch
        {
            get { return _productionBranch; }
            set { this.RaiseAndSetIfChanged(ref _productionBranch, value); }
        }

        public string DevelopmentBranch
        {
            get { return _developmentBranch; }
            set { this.RaiseAndSetIfChanged(ref _developmentBranch, value); }
        }

        public string FeaturePrefix
        {
            get { return _featurePrefix; }
            set { this.RaiseAndSetIfChanged(ref _featurePrefix, value); }
        }

        public string ReleasePrefix
        {
            get { return _releasePrefix; }
            set { this.RaiseAndSetIfChanged(ref _releasePrefix, value); }
        }

        public string HotfixPrefix
        {
            get { return _hotfixPrefix; }
            set { this.RaiseAndSetIfChanged(ref _hotfixPrefix, value); }
        }

        public string TagPrefix
        {
            get { return _tagPrefix; }
            set { this.RaiseAndSetIfChanged(ref _tagPrefix, value); }
        }

        public bool IsGitRepo
        {
            // Computed from the repository on every read; no change notification is raised for it.
            get { return (_repo.RepoType == RepoType.Git); }
        }

        #endregion

        #region Commands

        public ICommand UseDefaultsCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings always get the
                // same instance.
                if (_useDefaultsCommand == null)
                    _useDefaultsCommand = new RelayCommand(p => UseDefaults());
                return _useDefaultsCommand;
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                if (_confirmCommand == null)
                    _confirmCommand = new RelayCommand(p => Confirm(), p => CanExecuteConfirm());
                return _confirmCommand;
            }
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

        #endregion

        #region Command Callbacks

        private void UseDefaults()
        {
            // Git gets "master" and any other repository type gets "default"; the prefixes are
            // shared, and the tag prefix is empty.
            ProductionBranch = _repo.RepoType == RepoType.Git ? "master" : "default";
            DevelopmentBranch = "develop";
            FeaturePrefix = "feature/";
            ReleasePrefix = "release/";
            HotfixPrefix = "hotfix/";
            TagPrefix = string.Empty;
        }

        /// <summary>
        ///     Cancel this dialog.
        /// </summary>
        private void Cancel()
        {
            Container.Finish(ReturnCodeCancel);
        }

        private bool CanExecuteConfirm()
        {
            // TagPrefix is left out, so an empty tag prefix is accepted, while a whitespace-only
            // branch name or prefix disables Confirm.
            return !string.IsNullOrWhiteSpace(ProductionBranch) &&
                   !string.IsNullOrWhiteSpace(DevelopmentBranch) &&
                   !string.IsNullOrWhiteSpace(FeaturePrefix) &&
                   !string.IsNullOrWhiteSpace(ReleasePrefix) &&
                   !string.IsNullOrWhiteSpace(HotfixPrefix);
        }

        /// <summary>
        ///     Kicks off the command line 'git flow init' command.
        /// </summary>
        private void Confirm()
        {
            if (_repo.RepoType == RepoType.Mercurial)
            {
                // Mercurial users must confirm the production and development branch names;
                // declining returns before any configuration is written.
                if (!NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.FlowInitConfirmTitle,
                        string.Format(Messages.FlowInitHgConfirmMsg, ProductionBranch, DevelopmentBranch)))
                {
                    return;
                }
            }

            // The repository's branch names are loaded once so that the production branch can be
            // checked by membership.
            HashSet<string> branches = new HashSet<string>(((IBranchSupport)_repo.Handler).GetBranches(_repo.Path));
            bool manuallyConfigured = false;

            // The configuration is written explicitly unless this is a non-Mercurial repository
            // with every value at the Git default and "master" present. For example, a Git repo
            // with FeaturePrefix "feat/" enters the block, and so does any Mercurial repo.
            if (!(_repo.RepoType != RepoType.Mercurial &&
                  string.Equals(ProductionBranch, "master") &&
                  string.Equals(DevelopmentBranch, "develop") &&
                  string.Equals(FeaturePrefix, "feature/") &&
                  string.Equals(ReleasePrefix, "release/") &&
                  string.Equals(HotfixPrefix, "hotfix/") &&
                  string.Equals(TagPrefix, "")) ||
                 !branches.Contains(ProductionBranch))
            {
                // Only Git aborts when the production branch is missing; Mercurial goes on to
                // configure anyway.
                if (_repo.RepoType == RepoType.Git && !branches.Contains(ProductionBranch))
                {
                    NotificationsManager.ShowErrorDialog(Messages.FlowNoProductionBranchTitle, string.Format(Messages.FlowNoProductionBranchMsg, ProductionBranch));
                    return;
                }

                ((IFlowSupport)_repo.Handler).FlowConfigure(_repo.Path, ProductionBranch, DevelopmentBranch, FeaturePrefix, ReleasePrefix, HotfixPrefix, TagPrefix);
                // Records that configuration was written here, so that a failed init can undo it.
                manuallyConfigured = true;
            }

            IRepoProcess flowInitProcess = ((IFlowSupport)_repo.Handler).GetFlowInitProcess(_repo.Path);
            // Repository updates stay suppressed while the init process runs; InitCompleted turns
            // them back on whatever the outcome.
            _repo.SuppressUpdates = true;
            // The callback passes manuallyConfigured, captured at this point, into InitCompleted.
            var dialog = ProcessDialogViewManager.GenerateViewModel(_repo, (repoDlg, returnCode) => InitCompleted(returnCode, manuallyConfigured));
            Container.DialogContainer.PushDialog(dialog);
            // The process starts only after its dialog has been pushed, and the panel's heading
            // text is reused as the process heading.
            dialog.BeginProcess(flowInitProcess, GetHeadingText());
        }

        /// <summary>
        ///     Once the flow init command has completed, close the process dialog and finish on success,
        ///     otherwise remove any manually written flow configuration.
        /// </summary>
        private void InitCompleted(int returnCode, bool removeManualConfig)
        {
            // This is reset before the return code is checked, so updates resume after both
            // success and failure.
            _repo.SuppressUpdates = false;

            Container.DialogContainer.PopDialog();
            // On success the whole container finishes with the OK code.
            if (returnCode == ReturnCodeOk)
            {
                Container.Finish(returnCode);
            }
            else
            {
                // On failure the container is not finished, and any configuration that Confirm
                // wrote is removed so that a retry starts from a clean state.
                if (removeManualConfig)
                {
                    ((IFlowSupport)_repo.Handler).RemoveFlowConfiguration(_repo.Path);
                }
            }
        }

        #endregion

        public override String GetHeadingText()
        {
            // The same heading is shown on the panel and on the process dialog started by Confirm.
            return _repo.RepoType == RepoType.Git ? Labels.GitFlowInitHeading : Labels.HgFlowInitHeading;
        }

        public override Task InitAsync()
        {
            // Nothing needs to load asynchronously, because the defaults are already set in the
            // constructor.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The repository is fixed at construction and supplies the type, the handler and the path
        /// for every flow operation.
        /// </summary>
        private readonly Repository _repo;
        private ICommand _cancelCommand;
        private ICommand _confirmCommand;
        /// <summary>
        /// Backing fields for the bound properties, changed only through RaiseAndSetIfChanged so
        /// that the view is notified.
        /// </summary>
        private string _developmentBranch;
        private string _featurePrefix;
        private string _hotfixPrefix;
        private string _productionBranch;
        private string _releasePrefix;
        private string _tagPrefix;
        private ICommand _useDefaultsCommand;
    }
}
