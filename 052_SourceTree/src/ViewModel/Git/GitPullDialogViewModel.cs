/*
 * View model for a Git pull dialog. The constructor builds a name-to-path map of remotes, adding a
 * "Subversion" entry when the repository has SVN interop. InitAsync then picks a remote, and
 * picking a remote loads its branches on a background task, selects the tracking branch and may
 * turn rebase on by default. Confirm turns the chosen options into pull processes and runs them in
 * a pushed process dialog. VetoCloseDecision keeps that dialog open on conflicts or SVN
 * out-of-date errors, and PullProcessCompleted restores repository updates and finishes with the
 * resulting code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Properties;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.Dialogs;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Git
{
	[TypeConverter(typeof (ViewModelToViewConverter<GitPullDialogViewModel, GitPullDialog>))]
	public class GitPullDialogViewModel : AbstractContainerBuildingDialogViewModel
	{
		/// <summary>
		/// Maps each remote name to its path or URL; SelectedRemote reads it to fill RemotePath.
		/// </summary>
		private readonly Dictionary<string, string> _masterRemoteDict;
		private ICommand _cancelCommand;
		private bool _commit;
		private bool _commitEvenIfFf;
		private ICommand _confirmCommand;
		private bool _enableOptions;
		private bool _includeLog;
		private bool _isBranchFetchInProgress;
		private string _localBranch;
		private bool _rebase;
		/// <summary>
		/// True while Rebase holds a value the code chose, not the user; the Rebase setter clears
		/// it, so code that sets a default must set the flag again after assigning Rebase.
		/// </summary>
		private bool _rebaseWasDefaulted;
		private ICommand _refreshRemoteBranchesCommand;
		private ObservableCollection<string> _remoteBranchList;
		/// <summary>
		/// Caller-requested branch, applied once by RefreshRemoteBranches and then cleared so later
		/// refreshes fall back to the tracking branch.
		/// </summary>
		private string _remoteBranchToSelectOnLoad;
		private string _remoteToSelectOnLoad;
		private ObservableCollection<string> _remoteList;
		private string _remotePath;
		private string _selectedRemote;
		private string _selectedRemoteBranch;
		/// <summary>
		/// Remote branch the current local branch pulls from on the selected remote, or null.
		/// </summary>
		private string _trackingBranch;

		public GitPullDialogViewModel(Repository repo, string sourceRemote, string sourceBranch,
			Action<AbstractDialogViewModel, int> completionAction,
			ICustomActionsManager customActionsManager,
			ISchedulerManager schedulerManager,
			IRepositoryManager repositoryManager,
			ITraceManager traceManager,
			Scheduler.IDispatcher sourceTreeDispatcher,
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
			SourceTree.Notifications.INotificationsManager notificationsManager)
			: base( repo, completionAction,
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
				notificationsManager )
		{
			//initial control states
			_commit = ConfigurationManager.GetSettingValue<bool>("GitCommitMergedChangesImmediately", true);

			//set values
			_masterRemoteDict = Repo.Handler.GetRemoteRepositories( Repo.Path );
			// Kept for later because the remote and branch lists are not loaded yet; InitAsync and
			// RefreshRemoteBranches apply them.
			_remoteToSelectOnLoad = sourceRemote;
			_remoteBranchToSelectOnLoad = sourceBranch;

			//set lists
			RemoteList = new ObservableCollection<string>( _masterRemoteDict.Select( a => a.Key ) );

			//plus remote subversion if its svn enabled
			if ( Repo.Handler.HasSvnInterop( Repo.Path ) )
			{
				RemoteList.Add( "Subversion" );
				// The indexer overwrites any existing key, so the map's "Subversion" entry always
				// holds the SVN URL.
				_masterRemoteDict[ "Subversion" ] = Repo.Handler.GetSvnUrl( Repo.Path );
			}
		}

		public ObservableCollection<string> RemoteList
		{
			get { return _remoteList; }
			set { SetProperty( ref _remoteList, value ); }
		}

		public string SelectedRemote
		{
			get { return _selectedRemote; }
			set
			{
				// RefreshRemoteBranches runs synchronously only up to its first await, so
				// AdjustCheckboxes resets Rebase to false before the branch list arrives; the
				// tracking-branch rebase default is applied after that.
				SetProperty( ref _selectedRemote, value );
				if ( value != null )
				{
					string path;
					// A name missing from the map leaves RemotePath unchanged.
					if ( _masterRemoteDict.TryGetValue( value, out path ) )
						RemotePath = path;
				}

				if ( string.Equals( value, "Subversion" ) )
				{
					// Subversion has no branch list; the single label entry makes
					// SelectedRemoteBranch non-empty so Confirm can run.
					RemoteBranchList = new ObservableCollection<string>( new[]{Labels.AllBranches});
					SelectedRemoteBranch = Labels.AllBranches;
				}
				else
					RefreshRemoteBranches( false );

				AdjustCheckboxes();
			}
		}

		public ObservableCollection<string> RemoteBranchList
		{
			get { return _remoteBranchList; }
			set { SetProperty( ref _remoteBranchList, value ); }
		}

		public string RemotePath
		{
			get { return _remotePath; }
			set { SetProperty( ref _remotePath, value ); }
		}

		public string SelectedRemoteBranch
		{
			get { return _selectedRemoteBranch; }
			set
			{
				SetProperty( ref _selectedRemoteBranch, value );

				// Rebase is recomputed only while it still holds a default, so a user's own toggle
				// survives later branch changes. Picking the tracking branch with
				// GitRebaseTrackingBranches on sets Rebase to true; any other branch sets it to
				// false.
				if ( _rebaseWasDefaulted )
				{
					if ( _trackingBranch != null && _trackingBranch.Equals( SelectedRemoteBranch ) )
					{
						if ( Properties.Settings.Default.GitRebaseTrackingBranches )
						{
							Rebase = true;
							_rebaseWasDefaulted = true;
						}
						else
						{
							Rebase = false;
						}
					}
					else
					{
						Rebase = false;
					}
					// Set again because every Rebase assignment above just cleared it.
					_rebaseWasDefaulted = true;
				}
			}
		}

		public string LocalBranch
		{
			get { return _localBranch; }
			set { SetProperty( ref _localBranch, value ); }
		}

		public bool Commit
		{
			get { return _commit; }
			set { SetProperty( ref _commit, value ); }
		}

		public bool IncludeLog
		{
			get { return _includeLog; }
			set { SetProperty( ref _includeLog, value ); }
		}

		public bool CommitEvenIfFf
		{
			get { return _commitEvenIfFf; }
			set { SetProperty( ref _commitEvenIfFf, value ); }
		}

		public bool Rebase
		{
			get { return _rebase; }
			set
			{
				SetProperty( ref _rebase, value );
				// Any assignment, including the code's own, marks the value as no longer
				// defaulted.
				_rebaseWasDefaulted = false;
			}
		}

		public bool IsBranchFetchInProgress
		{
			get { return _isBranchFetchInProgress; }
			set { SetProperty( ref _isBranchFetchInProgress, value ); }
		}

		public bool EnableOptions
		{
			get { return _enableOptions; }
			set { SetProperty( ref _enableOptions, value ); }
		}

		public ICommand RefreshRemoteBranchesCommand
		{
			// The refresh button passes true so the remote itself is queried; selection changes
			// pass false.
			get { return _refreshRemoteBranchesCommand ?? ( _refreshRemoteBranchesCommand = new RelayCommand( p => RefreshRemoteBranches( true ) ) ); }
		}

		public ICommand ConfirmCommand
		{
			// Confirm is enabled only once both a remote and a branch are chosen;
			// RefreshRemoteBranches asks WPF to re-check this when it ends.
			get { return _confirmCommand ?? ( _confirmCommand = new RelayCommand( p => Confirm(), p => CanExecuteConfirm() ) ); }
		}

		public ICommand CancelCommand
		{
			get { return _cancelCommand ?? ( _cancelCommand = new RelayCommand( p => Cancel() ) ); }
		}

		/// <summary>
		/// Tracking data and the current branch are read off the UI thread. Remote priority: the
		/// caller's remote, then the current branch's tracking remote, then "origin", then the
		/// first entry. With an empty list nothing is selected and no branches load.
		/// </summary>
		public override async Task InitAsync()
		{
			//get list of tracking branches
			var trackingList = await Task.Run( () => Repo.Handler.GetTrackingBranchesForPull( Repo.Path ) );
			var currentBranch = await Task.Run( () => Repo.Handler.CurrentBranch( Repo.Path ) );

			if ( !string.IsNullOrWhiteSpace( _remoteToSelectOnLoad ) && RemoteList.Contains( _remoteToSelectOnLoad ) )
			{
				//select this remote
				SelectedRemote = _remoteToSelectOnLoad;
			}
			else
			{
				TrackingBranchInfo trackingInfo;
				if ( !string.IsNullOrWhiteSpace( currentBranch ) && trackingList.TryGetValue( currentBranch, out trackingInfo ) && !string.IsNullOrWhiteSpace( trackingInfo.Remote ) && RemoteList.Contains( trackingInfo.Remote ) )
				{
					//current branch has a tracking branch and default remote set
					SelectedRemote = trackingInfo.Remote;
				}
				else if ( RemoteList.Contains( "origin" ) )
				{
					//build path to origin
					SelectedRemote = "origin";
				}
				else if ( RemoteList.Any() )
				{
					//just select the first
					SelectedRemote = RemoteList[ 0 ];
				}
			}
		}

		private async void RefreshRemoteBranches( bool queryRemote )
		{
			// Bound collections are replaced below, so the whole method moves to the dispatcher
			// thread with the same flag.
			if ( SourceTreeDispatcher.Thread != Thread.CurrentThread )
			{
				//run on main thread for list access
				await SourceTreeDispatcher.InvokeAsync( () => RefreshRemoteBranches( queryRemote ) );
				return;
			}

			if ( string.IsNullOrEmpty( SelectedRemote ) )
				return;

			IsBranchFetchInProgress = true;


			//request remoteinfo
			var remote = SelectedRemote;
			var remoteInfo = await Task.Factory.StartNew<RemoteInfo>( () => Repo.Handler.GetRemoteInfo( Repo.Path, remote, queryRemote ) );

			// A null result keeps the previous branch list.
			if ( remoteInfo.RemoteBranches != null )
				RemoteBranchList = new ObservableCollection<string>( remoteInfo.RemoteBranches );

			//get tracking branch name for current branch
			if ( remoteInfo.LocalToRemoteBranchPull != null )
				if ( Repo.CurrentBranch == null || ( !( remoteInfo.LocalToRemoteBranchPull.TryGetValue( Repo.CurrentBranch, out _trackingBranch ) ) ) )
					_trackingBranch = null;

			//select tracking
			SelectedRemoteBranch = _trackingBranch;
			// Sets the rebase default after the assignment above, setting the flag last because
			// the Rebase setter clears it.
			if (_trackingBranch != null)
			{
				if (Settings.Default.GitRebaseTrackingBranches)
				{
					Rebase = true;
					_rebaseWasDefaulted = true;
				}
			}

			//override tracking branch if we've supplied one on load
			if ( _remoteBranchToSelectOnLoad != null && remoteInfo.RemoteBranches != null && remoteInfo.RemoteBranches.Contains( _remoteBranchToSelectOnLoad ) )
			{
				SelectedRemoteBranch = _remoteBranchToSelectOnLoad;
				_remoteBranchToSelectOnLoad = null;
			}

			IsBranchFetchInProgress = false;
			CommandManager.InvalidateRequerySuggested();
		}

		private void AdjustCheckboxes()
		{
			// A Subversion pull is an SVN rebase, so the options are forced and locked. Other
			// remotes get the stored commit setting and cleared options.
			if ( !string.IsNullOrEmpty( SelectedRemote ) && SelectedRemote.Equals( "Subversion" ) )
			{
				//force options
				Commit = false;
				Rebase = true;
				CommitEvenIfFf = false;
				IncludeLog = false;
				EnableOptions = false;
			}
			else
			{
				//reset to normal setup
				Commit = Settings.Default.GitCommitMergedChangesImmediately;
				Rebase = false;
				CommitEvenIfFf = false;
				IncludeLog = false;
				EnableOptions = true;
			}
		}

		private void Cancel()
		{
			Finish( ReturnCodeCancel );
		}

		private bool CanExecuteConfirm()
		{
			return !string.IsNullOrEmpty( SelectedRemote ) && !string.IsNullOrEmpty( SelectedRemoteBranch );
		}

		private void Confirm()
		{
			var processes = new List<IRepoProcess>();

			//permanently remember commit setting 
			Settings.Default.GitCommitMergedChangesImmediately = Commit;

			if ( SelectedRemote.Equals( "Subversion" ) )
			{
				//pull from svn
				processes.Add( Repo.Handler.GetSvnRebaseProcess( Repo.Path ) );
			}
			else
			{
				// Each checked box adds one flag; for example, Commit and Rebase checked gives
				// Commit | Rebase.
				var options = default( PullOptions );
				if ( Commit )
					options |= PullOptions.Commit;
				if ( IncludeLog )
					options |= PullOptions.IncludeLog;
				if ( CommitEvenIfFf )
					options |= PullOptions.NoFastForward;
				if ( Rebase )
					options |= PullOptions.Rebase;

				processes.AddRange( Repo.Handler.GetPullProcesses( Repo.Path, SelectedRemote, SelectedRemoteBranch, options, Settings.Default.GitFetchPrune, Settings.Default.GitFetchAllTags, Settings.Default.GitOverwriteLocalTags ) );
			}

			// With no processes nothing runs and the pull dialog stays open.
			if ( processes.Count > 0 )
			{
				// Stays on until PullProcessCompleted clears it.
				Repo.SuppressUpdates = true;

				//show process dialog - close window on success or error
				var mdl = ProcessDialogViewManager.GenerateViewModel( Repo, PullProcessCompleted, VetoCloseDecision );
				// The dialog is pushed before the processes start so it can show their progress.
				DialogContainer.PushDialog( mdl );
				mdl.BeginProcess( processes, "Pulling" );
			}
		}

		/// <summary>
		/// Returning true with decision true keeps the process dialog open and reports the given
		/// return code. Conflicts are checked first, so they win over the SVN case.
		/// </summary>
		private bool VetoCloseDecision( ProcessDialogViewModel mdl, out bool decision, out int returnCode )
		{
			//check if anythings out of sync
			var status = Repo.Handler.Summary( Repo.Path );
			if ( status.numFilesUnresolved > 0 )
			{
				//dont close window if we have conflicted files
				decision = true;
				returnCode = ReturnCodeConflicts;
				return true;
			}

			//get output text
			var output = mdl.LastProcess.Output;
			var error = mdl.LastProcess.ErrorOutput;
			// Applies only to a failed run in an SVN-enabled repository whose output or error text
			// matches one of these messages.
			if ( Repo.Handler.HasSvnInterop( Repo.Path ) && !mdl.LastProcess.Success && ( output.IndexOf( ": needs update", StringComparison.InvariantCulture ) != -1 || error.IndexOf( "Cannot rebase with uncommited changes", StringComparison.InvariantCulture ) != -1 ) )
			{
				//dont close window if svn reported out-of-date operation
				decision = true;
				returnCode = ReturnCodeSvnRebaseUncommitted;
				return true;
			}

			decision = false;
			returnCode = ReturnCodeOk;
			return false;
		}

		private void PullProcessCompleted( AbstractDialogViewModel dlg, int returnCode )
		{
			Repo.SuppressUpdates = false;
			// Removes the process dialog pushed in Confirm.
			DialogContainer.PopDialog();

			// Finish is called only for these three codes; for any other code the pull dialog
			// stays in place.
			if ( returnCode == ReturnCodeOk || returnCode == ReturnCodeConflicts || returnCode == ReturnCodeSvnRebaseUncommitted)
			{
				//ensure update is done
				RepositoryManager.CheckRemoteForUpdates( Repo, true, false);
				
				//dont pop off stack here. we're still in this repo, calling dialog needs to clear the bucket etc
				Finish( returnCode );
			}
		}

		internal static readonly ILogger Logger = ApplicationLogging.GetLogger( typeof( GitPullDialogViewModel ) );
	}
}
