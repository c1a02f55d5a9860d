/*
 * View model for a working-copy container that shows every file in one list, without a staging
 * area. The constructor hands all services to AbstractWorkingCopyFileListContainerViewModel and
 * adds no state of its own. The TypeConverter attribute pairs this view model with
 * WorkingCopySingleFileListContainerView through ViewModelToViewConverter. The explicit interface
 * members forward ISingleFileListContainerViewModel and IFileListContainerViewModel calls to the
 * inherited members of the same names. So callers using either interface get the base behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SourceTree.Model;
using SourceTree.Shared;
using SourceTree.ViewModel.ChangeSets;
using WeeGems.Threading;
using WeeGems.Require;
using SourceTree.Utils;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Diagnostics;
using System.Linq.Expressions;
using SourceTree.Localisation;
using SourceTree.ViewModel.Repositories;
using SourceTree.CustomActions;
using SourceTree.Accounts;
using SourceTree.Dvcss;
using System.Collections;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Dialogs;
using SourceTree.View.Process;
using SourceTree.Configuration;

namespace SourceTree.ViewModel.Container
{
    [TypeConverter(typeof(Utils.ViewModelToViewConverter<WorkingCopySingleFileListContainerViewModel, View.Container.WorkingCopySingleFileListContainerView>))]
    public class WorkingCopySingleFileListContainerViewModel : AbstractWorkingCopyFileListContainerViewModel, ISingleFileListContainerViewModel
    {
        public WorkingCopySingleFileListContainerViewModel(Repository repo, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
            ICustomActionsManager customActionsManager, ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager,
            IDispatcher dispatcher, IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager,
            IRepositoryMonitorManager repositoryMonitorManager, IFileListViewManager fileListViewManager, IProcessDialogViewManager processDialogViewManager, IConfigurationManager configurationManager)
            : base(repo, repositoryTabContainerViewModel,
            customActionsManager, schedulerManager, repositoryManager, traceManager, dispatcher, accountManager,
            failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, processDialogViewManager, configurationManager)
        {
        }

        /// <summary>
        /// This is true when at least one selected file is Staged or MixStaged, and false for an
        /// empty selection. FileListViewModel must be set first; the factory assigns it right after
        /// construction.
        /// </summary>
        public override bool SelectionIsStagingArea
        {
            get { return FileListViewModel.SelectedFiles.Any(file => file.Type == FileStatusRecord.FileStatusEntityType.Staged || file.Type == FileStatusRecord.FileStatusEntityType.MixStaged); }
        }

        /// <summary>
        /// Reported as false even though selected files can still carry staged types, which
        /// SelectionIsStagingArea checks.
        /// </summary>
        public override bool DvcsSupportsStaging
        {
            get { return false; }
        }

        public override bool IsDisplayingWorkingCopy
        {
            get { return true; }
        }

        /// <summary>
        /// Reads and writes the inherited StagingViewMode, so the interface and the class share one
        /// value.
        /// </summary>
        FileStatusStagingViewMode ISingleFileListContainerViewModel.StagingViewMode
        {
            get { return StagingViewMode; }
            set { StagingViewMode = value; }
        }

        void ISingleFileListContainerViewModel.UnstageFiles(IEnumerable<FileStatusRecord> enumerable)
        {
            UnstageFiles(enumerable);
        }

        void ISingleFileListContainerViewModel.StageFiles(IEnumerable<FileStatusRecord> enumerable)
        {
            StageFiles(enumerable);
        }

        /// <summary>
        /// Returns whatever the inherited AllFileRecords produces, unchanged.
        /// </summary>
        IEnumerable<FileStatusRecord> IFileListContainerViewModel.AllFileRecords()
        {
            return AllFileRecords();
        }
    }
}
