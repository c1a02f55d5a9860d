/*
 * Runs a dialog that discards changes to the files the user picks in the working copy, or resets
 * the whole working copy. The constructor builds an embedded working-copy file list, and InitAsync
 * loads that list and then ticks the files passed in. Each confirm command builds repository
 * processes and pushes a process dialog over this one, with Repo.SuppressUpdates held true while
 * it runs. ProcessCompleted clears that flag, removes the process dialog, and closes this dialog
 * only on success. Selection, staging and diff queries from the base class are passed on to the
 * embedded file list.
 */
namespace SourceTree.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using SourceTree;
    using SourceTree.Accounts;
    using SourceTree.Configuration;
    using SourceTree.CustomActions;
    using SourceTree.Diagnostics;
    using SourceTree.Dvcss;
    using SourceTree.Model;
    using SourceTree.Notifications;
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

    /// <summary>
    /// Lets the view layer turn this view model into a DiscardDialog view.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<DiscardDialogViewModel, View.Dialogs.DiscardDialog>))]
    public class DiscardDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        ICommand _cancelCommand;
        ICommand _confirmDiscardFileChangesCommand;
        ICommand _confirmResetAllCommand;

        /// <summary>
        /// File list shown in the dialog; its ticked entries decide what a discard acts on.
        /// </summary>
        WorkingCopyChangeSetViewModel _fileStatusVM;

        int _tabIndex;
        /// <summary>
        /// The starting values for width and alignment match the layout TabIndex sets for tab 0.
        /// </summary>
        double _maxWidth = double.PositiveInfinity;
        VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;

        /// <summary>
        /// Held until InitAsync, because the file list has no entries yet when the constructor
        /// runs.
        /// </summary>
        IEnumerable<string> _checkedFiles;

        public DiscardDialogViewModel(
                Model.Repository repo, IEnumerable<string> checkedFiles, Action<AbstractDialogViewModel, int> completionAction,
                IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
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
            : base(
                repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager,
                fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changesetViewManager,
                notificationsManager)
        {
            // Checkbox staging is suppressed so that ticking a file only marks it for discard, the
            // context menu is hidden, and new files start out ticked.
            FileStatusVM = new WorkingCopyChangeSetViewModel(
                Repo, repositoryTabContainerViewModel,
                CustomActionsManager, SchedulerManager, RepositoryManager, TraceManager, SourceTreeDispatcher,
                AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager, FileListViewManager,
                FileListContainerViewManager, DiffViewManager, ConfigurationManager, NotificationsManager) { SuppressCheckboxStaging = true, ShowContextMenu = false, CheckNewFilesByDefault = true };
            _checkedFiles = checkedFiles;
        }

        /// <summary>
        /// Tab 0 stretches with no width limit; any other tab is aligned to the top and capped at
        /// 450 wide.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return _tabIndex; 
            }

            set
            {
                // The tab index is stored and announced first; the layout setters below send their
                // own change notifications.
                SetProperty<int>(ref _tabIndex, value, "TabIndex");

                if (value == 0)
                {
                    VerticalAlignment = VerticalAlignment.Stretch;
                    MaxWidth = Double.PositiveInfinity;
                }
                else
                {
                    VerticalAlignment = VerticalAlignment.Top;
                    MaxWidth = 450;
                }
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return _verticalAlignment;
            }

            set
            {
                SetProperty<VerticalAlignment>(ref _verticalAlignment, value, "VerticalAlignment");
            }
        }

        public double MaxWidth
        {
            get
            {
                return _maxWidth;
            }

            set
            {
                SetProperty<double>(ref _maxWidth, value, "MaxWidth");
            }
        }

        public WorkingCopyChangeSetViewModel FileStatusVM
        {
            get
            {
                return _fileStatusVM;
            }

            set
            {
                SetProperty<WorkingCopyChangeSetViewModel>(ref _fileStatusVM, value, "FileStatusVM");
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // Built on first read, then the same instance is returned each time; the same
                // pattern is used for the other two commands.
                if (_cancelCommand == null)
                    _cancelCommand = new RelayCommand((p) => Cancel());
                return _cancelCommand;
            }
        }

        public ICommand ConfirmDiscardFileChangesCommand
        {
            get
            {
                if (_confirmDiscardFileChangesCommand == null)
                    _confirmDiscardFileChangesCommand = new RelayCommand((p) => ConfirmDiscardFileChanges());
                return _confirmDiscardFileChangesCommand;
            }
        }

        public ICommand ConfirmResetAllCommand
        {
            get
            {
                if (_confirmResetAllCommand == null)
                    _confirmResetAllCommand = new RelayCommand((p) => ConfirmResetAll());
                return _confirmResetAllCommand;
            }
        }

        /// <summary>
        /// CheckFiles runs only after the awaited refresh, so it applies to the freshly loaded list
        /// and not to an empty or stale one.
        /// </summary>
        public override async Task InitAsync()
        {
            await FileStatusVM.RefreshFileList(false);
            FileStatusVM.CheckFiles(_checkedFiles);
        }

        void Cancel()
        {
            Finish(ReturnCodeCancel);
        }

        void ConfirmDiscardFileChanges()
        {
            // Collects the ticked paths from the embedded list.
            var dump = FileStatusVM.GetChoosenFilePaths(true);

            // With nothing ticked, a notice is shown and the dialog stays open, and no process
            // starts.
            if (!dump.Any())
            {
                NotificationsManager.ShowNotificationDialog(
                    Localisation.Messages.DiscardNoFilesSelectedTitle, Localisation.Messages.DiscardNoFilesSelectedMsg);
            }
            else
            {
                // Only tracked changes are discarded. If no processes come back, nothing further
                // happens and the dialog stays as it is.
                var discardFilesProcesses = RepoHelper.DiscardFilesProcesses(dump, Repo, DiscardOptions.Tracked, NotificationsManager);
                if (discardFilesProcesses != null)
                {
                    // Repository updates stay suppressed until ProcessCompleted turns them back
                    // on, whatever the outcome.
                    Repo.SuppressUpdates = true;
                    ProcessDialogViewModel vm = ProcessDialogViewManager.GenerateViewModel(Repo, ProcessCompleted);
                    DialogContainer.PushDialog(vm);
                    vm.BeginProcess(discardFilesProcesses, "Discarding");
                }
            }
        }

        void ConfirmResetAll()
        {
            // Declining the confirmation returns before any state changes.
            var resetAllOk = NotificationsManager.ShowNotificationDialogWithOKConfirmation(
                Localisation.Messages.ConfirmResetAllTitle, Localisation.Messages.ConfirmResetAllMsg);
            if (!resetAllOk)
            {
                return;
            }

            var parent = default(string);
            var processesList = default(IEnumerable<IRepoProcess>);

            // A parent is resolved only when the repository reports one as ambiguous; otherwise
            // parent stays null.
            if (Repo.IsParentAmbiguous())
            {
                parent = Repo.ResolveParentAmbiguity();
            }

            // A null parent selects the overload without a parent argument.
            if (parent != default(string))
                processesList = Repo.Handler.GetUpdateProcesses(Repo.Path, parent, true);
            else
                processesList = Repo.Handler.GetUpdateProcesses(Repo.Path, true);

            Repo.SuppressUpdates = true;
            ProcessDialogViewModel vm = ProcessDialogViewManager.GenerateViewModel(Repo, ProcessCompleted);
            DialogContainer.PushDialog(vm);
            vm.BeginProcess(processesList, "Resetting");
        }

        /// <summary>
        /// Callback for the process dialog: it turns updates back on and pops the process dialog in
        /// every case, but closes this dialog only on ReturnCodeOk, so after a failure the user
        /// sees the discard dialog again.
        /// </summary>
        void ProcessCompleted(AbstractDialogViewModel dlg, int returnCode)
        {
            Repo.SuppressUpdates = false;
            DialogContainer.PopDialog();
            if (returnCode == ReturnCodeOk)
            {
                Finish(returnCode);
            }
        }

        /// <summary>
        /// Selection queries report the embedded list's selection, so that actions run from this
        /// dialog see its files.
        /// </summary>
        public override IEnumerable<string> SelectedFiles(bool recursive)
        {
            return FileStatusVM.SelectedFiles(recursive);
        }

        public override IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive)
        {
            return FileStatusVM.SelectedFileRecords(recursive);
        }

        /// <summary>
        /// Returns false when the embedded list has no current container view model.
        /// </summary>
        public override bool SelectionIsStagingArea()
        {
            if (FileStatusVM.CurrentFileListContainerViewModel != null)
                return FileStatusVM.CurrentWorkingCopyFileListContainerViewModel.SelectionIsStagingArea;

            return false;
        }

        public override bool IsStagingViewEnabled()
        {
            return FileStatusVM.StagingViewEnabled;
        }

        /// <summary>
        /// Opens the external diff for the embedded list's current selection.
        /// </summary>
        public override void ExternalDiff()
        {
            FileStatusVM.ExternalDiff();
        }
    }
}
