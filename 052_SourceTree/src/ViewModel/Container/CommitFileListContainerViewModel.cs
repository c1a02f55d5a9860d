/*
 * Shows a committed change set's files in a single list rather than the working copy. It reports
 * no staging, raises no checkbox events, and forwards double-clicks and file commands to the
 * selected repository tab. Each forwarded action first checks that a tab is selected and that the
 * tab allows the action.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SourceTree.Accounts;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Container;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Container
{
    /// <summary>
    /// The one file list of a commit's changes: nothing to stage, and file commands go to the
    /// selected repository tab.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<CommitFileListContainerViewModel, CommitFileListContainerView>))]
    public class CommitFileListContainerViewModel : AbstractFileListContainerViewModel
    {
        public CommitFileListContainerViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager,
            ITraceManager traceManager, IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler,
            IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager,
            IProcessDialogViewManager processDialogViewManager)
            : base(repository, repositoryTabContainerViewModel, customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher,
                accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, processDialogViewManager)
        {
        }

        /// <summary>
        /// Both overrides are false: the list shows a commit's files, so there is nothing to stage
        /// and it is not the working copy.
        /// </summary>
        public override bool DvcsSupportsStaging => false;

        public override bool IsDisplayingWorkingCopy => false;

        public override IEnumerable<FileStatusRecord> AllFileRecords()
        {
            // Returns a copied snapshot of the records, or an empty list when no file list view
            // model exists yet.
            return FileListViewModel?.AllFiles.ToList() ?? new List<FileStatusRecord>();
        }

        /// <summary>
        /// Left empty, so check-box changes in a commit's list raise no event from this container.
        /// </summary>
        public override void RaiseCheckedFileStateChangedEvent()
        {
        }

        public override void RaiseFileSelectionDoubleClicked(object sender, EventArgs eventArgs)
        {
            // A double-click opens the selection at the commit, but only when a tab is selected
            // and that tab allows it.
            if (SelectedTabVM != null && SelectedTabVM.CanExecuteOpenSelectionAtCommit())
                SelectedTabVM.OpenSelectionAtCommit();
        }

        protected override void RegisterCommands()
        {
            // Each registration pairs a can-execute that is false when no tab is selected with an
            // action. The action does not check for null itself and relies on that guard.
            RegisterCommand(RoutedCommands.ExternalDiffCommand, p => SelectedTabVM != null && SelectedTabVM.CanExecuteExternalDiff(), p => SelectedTabVM.ExternalDiff());
            RegisterCommand(RoutedCommands.CopyPathCommand, p => SelectedTabVM != null && SelectedTabVM.CanExecuteCopyPath(), p => SelectedTabVM.CopyPath());
            RegisterCommand(RoutedCommands.LogSelectedCommand, p => SelectedTabVM != null && SelectedTabVM.CanExecuteLogSelected(), p => SelectedTabVM.LogSelected());
            RegisterCommand(RoutedCommands.BlameSelectedCommand, p => SelectedTabVM != null && SelectedTabVM.CanExecuteBlameSelected(), p => SelectedTabVM.BlameSelected());
        }
    }
}
