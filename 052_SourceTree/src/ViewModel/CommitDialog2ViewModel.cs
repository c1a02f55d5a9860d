/*
 * Backs a commit dialog by wrapping one CommitAndFileStatusViewModel that handles the commit and
 * file-status work. The constructor hands the shared services to the base class, then builds the
 * inner model from those same services as read back from the base. It routes the inner model's
 * completion to this dialog's Finish and switches it into commit mode. Title and
 * ChangeSetViewModel expose state for binding through SetProperty.
 */
using System;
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
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
	/// <summary>
	/// The converter's two type arguments pair this view model with the CommitDialog2 view class.
	/// </summary>
	[System.ComponentModel.TypeConverter( typeof( ViewModelToViewConverter<CommitDialog2ViewModel, View.Dialogs.CommitDialog2> ) )]
	public class CommitDialog2ViewModel : AbstractContainerBuildingDialogViewModel
	{
		CommitAndFileStatusViewModel	_commitAndFileStatusVM;
		string							_title;

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				// SetProperty takes the property name as a string, so a rename of Title must
				// update this literal too.
				this.SetProperty( ref _title, value, "Title" );
			}
		}

		public CommitAndFileStatusViewModel ChangeSetViewModel
		{
			get
			{
				return _commitAndFileStatusVM;
			}
			set
			{
				// The literal is the public property name, not the field name, and must follow any
				// rename.
				SetProperty( ref _commitAndFileStatusVM, value, "ChangeSetViewModel" );
			}
		}

		public CommitDialog2ViewModel( Repository repo, Action<AbstractDialogViewModel, int> completionAction,
			IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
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
			IConfigurationManager configurationManager,
			IProcessDialogViewManager processDialogViewManager,
			IChangeSetViewManager changesetViewManager,
			INotificationsManager notificationsManager
		)
			: base( repo, completionAction, customActionsManager, schedulerManager, repositoryManager, analyticsDataManager,
			traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager,
			fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager,
			changesetViewManager, notificationsManager
			)
		{
			// repositoryTabContainerViewModel goes only to the inner model. The other services are
			// read back from base-class properties after the base constructor has run, except
			// processDialogViewManager, which is passed straight from the parameter.
			_commitAndFileStatusVM = new CommitAndFileStatusViewModel( Repo, repositoryTabContainerViewModel,
				CustomActionsManager, SchedulerManager, RepositoryManager, AnalyticsDataManager, TraceManager,
				SourceTreeDispatcher, AccountManager, FailureHandler, DvcsManager, RepositoryMonitorManager,
				FileListViewManager, FileListContainerViewManager, DiffViewManager, ChangeSetViewManager,
				processDialogViewManager, ConfigurationManager, NotificationsManager, false, default( FileStatus )
			);
			// The lambda ignores the inner model argument and passes only the integer result on to
			// this dialog's Finish.
			_commitAndFileStatusVM.CompletionAction = ( model, i ) =>
			{
				Finish( i );
			};
			// Commit mode is entered last, after CompletionAction is set, so the inner model is
			// fully wired before it starts.
			_commitAndFileStatusVM.EnterCommitMode();
		}
	}
}
