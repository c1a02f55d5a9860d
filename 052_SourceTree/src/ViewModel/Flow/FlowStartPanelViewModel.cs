/*
 * Backs the dialog panel that starts a git-flow feature, release or hotfix. The user enters a name
 * and picks a base branch, and the panel keeps a FlowPreviewPanelViewModel in step with both. The
 * current branch is read synchronously in the constructor, while InitAsync loads the branch list
 * in the background and then picks a default base. Name and SelectedBranch changes are throttled
 * before the preview is rebuilt. Confirm runs the matching flow start process in a process dialog
 * pushed onto the container's dialog stack, closing the panel only on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using DynamicData;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Localisation;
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
using GraphHelper = SourceTree.Scheduler.GraphHelper;
using SourceTree.ViewModel.Utils;
using SourceTree.Utils;

#pragma warning disable 1591

namespace SourceTree.ViewModel.Flow
{
    /// <summary>
    /// Lets the view layer turn this view model into a FlowStartPanel through the shared
    /// view-model-to-view converter.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<FlowStartPanelViewModel, FlowStartPanel>))]
    public class FlowStartPanelViewModel : FlowChildPanelViewModel
    {
        #region Fields

        /// <summary>
        /// Read once in the constructor and used by InitAsync as the default base branch.
        /// </summary>
        private readonly string _currentBranch;
        private readonly FlowMode _mode;
        private readonly Repository _repo;

        #endregion

        #region Constructors

        /// <summary>
        /// Only the three start modes are handled: GetHeadingText throws for any other mode, and
        /// Confirm then builds no process.
        /// </summary>
        public FlowStartPanelViewModel(Repository repo,
            FlowMode mode,
            FlowContainerDialogViewModel container,
            IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager,
            IRepositoryManager repositoryManager,
            ITraceManager traceManager,
            IDispatcher dispatcher,
            IAccountManager accountManager,
            IFailureHandler failureHandler,
            IDvcsManager dvcsManager,
            IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager,
            IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager,
            IChangeSetViewManager chnageSetViewManager,
            INotificationsManager notificationsManager)
            : base(container,
                customActionsManager,
                schedulerManager,
                repositoryManager,
                traceManager,
                dispatcher,
                accountManager,
                failureHandler,
                dvcsManager,
                repositoryMonitorManager,
                fileListViewManager,
                fileListContainerViewManager,
                diffViewManager,
                configurationManager,
                processDialogViewManager,
                chnageSetViewManager,
                notificationsManager)
        {
            // A null tab container fails here before any repository call is made.
            Require.ArgumentNotNull(() => repositoryTabContainerViewModel);

            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;

            // got to do this without command in case we launch it after result from repo.GetCurrentBranch
            _currentBranch = ((IBranchSupport) repo.Handler).CurrentBranch(repo.Path);
            _mode = mode;
            _repo = repo;

            // Puts focus on the name box when the panel opens.
            IsNameFocused = true;

            PreviewVM = new FlowPreviewPanelViewModel(repo);
            // InitAsync refills BranchList; registering the lock lets WPF bindings cope with
            // changes made away from the UI thread.
            BindingOperations.EnableCollectionSynchronization(BranchList, _observableCollectionLock);

            CancelCommand = ReactiveCommand.Create(() => Container.Finish(AbstractDialogViewModel.ReturnCodeCancel), outputScheduler: RxApp.MainThreadScheduler);
            // Confirm is enabled only with a non-blank name, a chosen base branch and no branch
            // fetch running, so it stays disabled until InitAsync finishes.
            ConfirmCommand = ReactiveCommand.Create(Confirm,
                this.WhenAnyValue(vm => vm.Name, vm => vm.SelectedBranch, vm => vm.IsBranchFetchInProgress,
                    (name, selectedBranch, isBranchFetchInProgress) => !string.IsNullOrWhiteSpace(name) && !string.IsNullOrEmpty(selectedBranch) && !isBranchFetchInProgress),
                RxApp.MainThreadScheduler);

            // Typing is throttled to one preview refresh per 200 ms pause, and an empty name skips
            // the refresh.
            this.WhenAnyValue(vm => vm.Name).Throttle(TimeSpan.FromMilliseconds(200), RxApp.MainThreadScheduler)
                .Subscribe(n => { if (!string.IsNullOrEmpty(n)) { RefreshPreview(); } });

            // A base branch change always refreshes the preview after the same throttle, even with
            // no name typed yet.
            this.WhenAnyValue(vm => vm.SelectedBranch).Throttle(TimeSpan.FromMilliseconds(200), RxApp.MainThreadScheduler)
                .Subscribe(async _ => await RefreshPreview());
        }

        #endregion

        #region Properties

        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; private set; }

        /// <summary>
        /// Holds entries for the start modes only, so NameLabel yields null for any other mode.
        /// </summary>
        private readonly Dictionary<FlowMode, string> _nameLabelDict = new()
        {
            {FlowMode.StartFeature, Labels.FlowFeatureName},
            {FlowMode.StartRelease, Labels.FlowReleaseName},
            {FlowMode.StartHotfix, Labels.FlowHotfixName},
        };
        private readonly object _observableCollectionLock = new();
        private bool _isBranchFetchInProgress = false;

        public ObservableCollection<string> BranchList { get; } = new();

        /// <summary>
        /// Set for the whole of InitAsync, which also keeps ConfirmCommand disabled meanwhile.
        /// </summary>
        public bool IsBranchFetchInProgress
        {
            get => _isBranchFetchInProgress;
            set => this.RaiseAndSetIfChanged(ref _isBranchFetchInProgress, value);
        }

        private bool _isNameFocused;
        public bool IsNameFocused
        {
            get => _isNameFocused;
            set => this.RaiseAndSetIfChanged(ref _isNameFocused, value);
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public string NameLabel
        {
            get
            {
                // A failed lookup leaves label at its default, null.
                _nameLabelDict.TryGetValue(_mode, out var label);

                return label;
            }
        }

        private FlowPreviewPanelViewModel _previewVM;
        public FlowPreviewPanelViewModel PreviewVM
        {
            get => _previewVM;
            set => this.RaiseAndSetIfChanged(ref _previewVM, value);
        }

        private string _selectedBranch;
        public string SelectedBranch
        {
            get => _selectedBranch;
            set => this.RaiseAndSetIfChanged(ref _selectedBranch, value);
        }


        #endregion

        #region Commands

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ConfirmCommand { get; }

        #endregion

        #region Overrides

        /// <summary>
        /// Heading shown in the dialog and also passed as the title of the process dialog in
        /// Confirm.
        /// </summary>
        public override string GetHeadingText()
        {
            switch (_mode)
            {
                case FlowMode.StartFeature:
                    return Labels.FlowStartFeature;

                case FlowMode.StartRelease:
                    return Labels.FlowStartRelease;

                case FlowMode.StartHotfix:
                    return Labels.FlowStartHotfix;
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Branches are fetched on the thread pool, then the list is filled on a dispatcher thread.
        /// After that the default base branch is chosen: the current branch, or "master" for a
        /// hotfix start when such a branch exists.
        /// </summary>
        public override async Task InitAsync()
        {
            IsBranchFetchInProgress = true;

            var localBranches = await Task.Run(() => ((IBranchSupport) _repo.Handler).GetBranches(_repo.Path));

            Action updateBranchList = () =>
            {
                // List is cleared first, so a repeat call replaces the branches rather than
                // appending; a null or empty result leaves it empty.
                BranchList.Clear();

                if (localBranches?.Any() == true)
                {
                    BranchList.AddRange(localBranches);
                }
            };

            // Without a bound dispatcher thread, the update runs on the calling thread's
            // dispatcher instead.
            if (Dispatcher.Thread == null)
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(updateBranchList);
            }
            else
            {
                Dispatcher.Invoke(updateBranchList);
            }

            SelectedBranch = _currentBranch;

            if (_mode == FlowMode.StartHotfix && BranchList.Contains("master"))
            {
                SelectedBranch = "master";
            }

            // Clearing the flag re-evaluates the Confirm condition.
            IsBranchFetchInProgress = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Name is sanitised the same way as for the preview, so the branch that gets created
        /// matches the one shown.
        /// </summary>
        private void Confirm()
        {
            IRepoProcess process = null;
            var fixedName = ((ITagSupport) _repo.Handler).SanitiseBranchTagName(Name);

            switch (_mode)
            {
                case FlowMode.StartFeature:
                    process = ((IFlowSupport) _repo.Handler).GetFlowFeatureStartProcess(_repo.Path, fixedName, SelectedBranch);
                    break;

                case FlowMode.StartRelease:
                    process = ((IFlowSupport) _repo.Handler).GetFlowReleaseStartProcess(_repo.Path, fixedName, SelectedBranch);
                    break;

                case FlowMode.StartHotfix:
                    process = ((IFlowSupport) _repo.Handler).GetFlowHotfixStartProcess(_repo.Path, fixedName, SelectedBranch);
                    break;

                default:
                    break;
            }

            // Repository updates are held off while the process dialog runs. The callback turns
            // them back on before popping the dialog, whatever the return code.
            _repo.SuppressUpdates = true;
            var vm = ProcessDialogViewManager.GenerateViewModel(_repo, (repoDlg, returnCode) =>
            {
                _repo.SuppressUpdates = false;
                Container.DialogContainer.PopDialog();

                // Only an OK result closes the whole flow container; any other code returns to
                // this panel with its input kept.
                if (returnCode == AbstractDialogViewModel.ReturnCodeOk)
                {
                    Container.Finish(returnCode);
                }
            });

            // Dialog is pushed before the process starts so it is on the stack to show the process
            // run.
            Container.DialogContainer.PushDialog(vm);
            vm.BeginProcess(process, GetHeadingText());
        }

        #endregion

        #region Preview Stuff

        /// <summary>
        /// Rebuilds the preview from the sanitised name and the selected base branch, waiting for
        /// the background build to finish.
        /// </summary>
        private async Task RefreshPreview()
        {
            var currentName = ((ITagSupport) _repo.Handler).SanitiseBranchTagName(Name);
            await PreviewVM.Refresh(_mode, currentName, SelectedBranch);
        }

        #endregion
    }
}
