/*
 * Checks a repository's submodules, or its subrepositories when the repository is not Git, for
 * uncommitted or unpushed changes or both, depending on the mode fixed at construction. Each
 * affected one is listed as an entry the user can act on. RefreshSubmodules runs both at init and
 * through RefreshCommand. It requests one or two handler queries, awaits them, builds the list
 * with commit entries ahead of push entries, and closes the dialog with OK when nothing is found.
 * Acting on an entry opens that submodule in a repository tab and, in Push mode, starts a push
 * there. Skip and Cancel set a shared cancelled flag, so a refresh still awaiting its queries
 * returns without replacing the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Repositories;
using SourceTree.View.Utils;
using SourceTree.Model;
using SourceTree.Accounts;
using SourceTree.Utils;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;
using SourceTree.View.Dialogs;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Scheduler;
using SourceTree.Dvcss;
using SourceTree.View.FileLists;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.Localisation;
using SourceTree.View.ChangeSets;
using SourceTree.Configuration;
using SourceTree.View.Process;
using SourceTree.Notifications;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Pairs a submodule record with its display text, built as "{localPath} ({label})". For
    /// example, a localPath of "lib/core" in the commit list gives "lib/core (" followed by
    /// Labels.Commit and ")".
    /// </summary>
    public class SubmoduleActionEntry : Notifier
    {
        private string _description;
        private SubmoduleRecord _submodule;

        public string Description
        {
            get { return _description; }
            set
            { SetProperty( ref _description, value ); }
        }

        public SubmoduleRecord Submodule
        {
            get { return _submodule; }
            set
            { SetProperty( ref _submodule, value ); }
        }
    }

    [TypeConverter(typeof(ViewModelToViewConverter<SubmoduleCheckDialogViewModel, SubmoduleCheckDialog>))]
    public class SubmoduleCheckDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        /// <summary>
        /// Decides which handler queries RefreshSubmodules requests and which header it shows once
        /// they finish.
        /// </summary>
        public enum Mode
        {
            Commit,
            Push,
            CommitAndPush,
        }

        private readonly Mode _mode;
        private ICommand _actionCommand;
        private ObservableCollection<SubmoduleActionEntry> _actionList;
        private string _bannerText;
        private ICommand _cancelCommand;
        /// <summary>
        /// Set by Skip and Cancel and cleared at the start of each refresh. It is read only after
        /// the queries complete, so a late result from a dismissed dialog is dropped.
        /// </summary>
        private bool _cancelled;
        private bool _checkInProgress;
        private string _headerText;
        private ICommand _refreshCommand;
        private SubmoduleActionEntry _selectedSubmodule;
        private ICommand _skipCommand;
        private List<string> _submodsCommitted;

        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; private set; }

        public SubmoduleCheckDialogViewModel(
            Repository repo,
            Mode mode,
            List<string> outCommittedList,
            Action<AbstractDialogViewModel, int> completionAction,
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
            IChangeSetViewManager changeSetViewManager,
            IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager,
            INotificationsManager notificationsManager)
            : base( repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
            // Checked up front because PerformSubmoduleAction opens tabs and pushes through this
            // container.
            Require.ArgumentNotNull( () => repositoryTabContainerViewModel );

            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            _mode = mode;
            _submodsCommitted = new List<string>();

            // The banner is chosen once from the repository type, while the header is rewritten on
            // every refresh.
            if ( Repo.RepoType == RepoType.Git )
            {
                BannerText = Labels.SubmoduleCheck;
            }
            else
            {
                BannerText = Labels.SubrepositoryCheck;
            }

            // Wraps the same method InitAsync uses, so a manual refresh follows exactly the same
            // path as the first load.
            RefreshCommand = ReactiveUI.ReactiveCommand.CreateFromTask(RefreshSubmodules);
        }

        /// <summary>
        /// Returns the refresh task itself, so whoever awaits initialisation waits until the list
        /// is built or the dialog has auto-closed.
        /// </summary>
        public override Task InitAsync()
        {
            return RefreshSubmodules();
        }

        public ObservableCollection<SubmoduleActionEntry> ActionList
        {
            get
            { return _actionList; }
            set
            { SetProperty( ref _actionList, value ); }
        }

        public bool CheckInProgress
        {
            get
            { return _checkInProgress; }
            set
            { SetProperty( ref _checkInProgress, value ); }
        }

        public string BannerText
        {
            get
            { return _bannerText; }
            set
            { SetProperty( ref _bannerText, value ); }
        }

        public string HeaderText
        {
            get
            { return _headerText; }
            set
            { SetProperty( ref _headerText, value ); }
        }

        public SubmoduleActionEntry SelectedSubmodule
        {
            get
            { return _selectedSubmodule; }
            set
            { SetProperty( ref _selectedSubmodule, value ); }
        }

        public ICommand ActionCommand
        {
            get
            {
                return _actionCommand ?? ( _actionCommand = new RelayCommand( p => PerformSubmoduleAction( p as SubmoduleActionEntry ) ) );
            }
        }

        public ICommand SkipCommand
        {
            get
            {
                return _skipCommand ?? ( _skipCommand = new RelayCommand( p => Skip() ) );
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? ( _cancelCommand = new RelayCommand( p => Cancel() ) );
            }
        }

        public ICommand RefreshCommand { get; }

        public List<string> SubmodsCommitted
        {
            get
            { return _submodsCommitted; }
            set
            { SetProperty( ref _submodsCommitted, value ); }
        }

        /// <summary>
        /// Rebuilds ActionList from fresh handler queries. The header shows a "checking" text while
        /// the queries run and a result text once they finish.
        /// </summary>
        public async Task RefreshSubmodules()
        {
            CheckInProgress = true;
            // Cleared so that only a Skip or Cancel arriving during this run stops it.
            _cancelled = false;

            if ( Repo.RepoType == RepoType.Git )
            {
                HeaderText = Labels.CheckingSubmodules;
            }
            else
            {
                HeaderText = Labels.CheckingSubrepositories;
            }

            Task<IEnumerable<SubmoduleRecord>> uncommittedtask = null;
            Task<IEnumerable<SubmoduleRecord>> unpushedtask = null;
            List<Task<IEnumerable<SubmoduleRecord>>> tasks = new List<Task<IEnumerable<SubmoduleRecord>>>();
            // The direct cast assumes Repo.Handler implements ISubmoduleSupport; if it does not,
            // the cast throws InvalidCastException. A query left null means this mode did not ask
            // for it.
            switch ( _mode )
            {
                case Mode.Commit:
                    uncommittedtask = ((ISubmoduleSupport)Repo.Handler).ListSubmodulesWithUncommittedChanges( Repo.Path );
                    tasks.Add( uncommittedtask );
                    break;
                case Mode.Push:
                    unpushedtask = ((ISubmoduleSupport)Repo.Handler).ListSubmodulesWithUnpushedChanges( Repo.Path );
                    tasks.Add( unpushedtask );
                    break;
                // Both tasks are obtained before anything is awaited, so requesting the unpushed
                // list does not wait for the uncommitted one.
                case Mode.CommitAndPush:
                    uncommittedtask = ((ISubmoduleSupport)Repo.Handler).ListSubmodulesWithUncommittedChanges( Repo.Path );
                    tasks.Add( uncommittedtask );
                    unpushedtask = ((ISubmoduleSupport)Repo.Handler).ListSubmodulesWithUnpushedChanges( Repo.Path );
                    tasks.Add( unpushedtask );
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // If either query faults, the await rethrows and the current list and header are left
            // as they were.
            await Task.WhenAll( tasks );

            if ( _cancelled )
            {
                return;
            }

            // Reading Result cannot block here because WhenAll has completed. A null list marks a
            // query the mode skipped, not an empty result.
            List<SubmoduleRecord> commitsubmods = uncommittedtask != null ? uncommittedtask.Result.ToList() : null;
            List<SubmoduleRecord> pushsubmods = unpushedtask != null ? unpushedtask.Result.ToList() : null;

            // The capacity is the sum of both lists. For example, 2 uncommitted and 3 unpushed
            // gives 5. A submodule present in both lists gets two entries, one per action.
            int sz = 0;
            if ( commitsubmods != null ) sz += commitsubmods.Count();
            if ( pushsubmods != null ) sz += pushsubmods.Count;
            List<SubmoduleActionEntry> submods = new List<SubmoduleActionEntry>( sz );

            if ( commitsubmods != null )
            {
                foreach ( SubmoduleRecord sub in commitsubmods )
                {
                    SubmoduleActionEntry actionEntry = new SubmoduleActionEntry();
                    actionEntry.Submodule = sub;
                    actionEntry.Description = string.Format( "{0} ({1})", sub.localPath, Labels.Commit );

                    submods.Add( actionEntry );
                }
            }

            if ( pushsubmods != null )
            {
                foreach ( SubmoduleRecord sub in pushsubmods )
                {
                    SubmoduleActionEntry actionEntry = new SubmoduleActionEntry();
                    actionEntry.Submodule = sub;
                    actionEntry.Description = string.Format( "{0} ({1})", sub.localPath, Labels.Push );

                    submods.Add( actionEntry );
                }
            }

            // The whole collection is replaced rather than edited in place, so the view receives a
            // single property change for the new list.
            ActionList = new ObservableCollection<SubmoduleActionEntry>( submods );
            CheckInProgress = false;

            // CommitAndPush shares the uncommitted header even though its list can also hold push
            // entries.
            switch ( _mode )
            {
                case Mode.Commit:
                case Mode.CommitAndPush:
                    HeaderText = Repo.RepoType == RepoType.Git ? Labels.SubmodulesWithUncommitted : Labels.SubreposWithUncommitted;
                    break;
                case Mode.Push:
                    HeaderText = Repo.RepoType == RepoType.Git ? Labels.SubmodulesWithUnpushed : Labels.SubreposWithUnpushed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // With nothing to act on, the dialog closes itself with OK. For example, in Push mode
            // with zero unpushed submodules it finishes immediately, with the same result code as
            // Skip.
            if ( submods.Count == 0 ) Finish( ReturnCodeOk );
        }

        /// <summary>
        /// Takes the command parameter when it is a SubmoduleActionEntry and otherwise falls back
        /// to the current selection. If both are missing it does nothing.
        /// </summary>
        public void PerformSubmoduleAction(SubmoduleActionEntry e)
        {
            SubmoduleActionEntry entry = e;
            if ( entry == null )
            {
                if ( SelectedSubmodule != null ) entry = SelectedSubmodule;
                else return;
            }

            // The record's localPath is relative to the parent repository, so it is resolved
            // against Repo before the tab is opened.
            string submodpath = Repo.GetAbsoluteFilename( entry.Submodule.localPath );
            RepositoryTabContainerViewModel.OpenRepoInTab( submodpath );
            // Push is called on whichever tab is selected after OpenRepoInTab returns. Commit and
            // CommitAndPush modes only open the tab.
            if (_mode == Mode.Push) RepositoryTabContainerViewModel.SelectedRepoTabViewModel.Push();
        }

        /// <summary>
        /// Skip closes with OK, like the empty-list case, while Cancel closes with the cancel code.
        /// Both set _cancelled first so an in-flight refresh stops.
        /// </summary>
        private void Skip()
        {
            _cancelled = true;
            Finish( ReturnCodeOk );
        }

        private void Cancel()
        {
            _cancelled = true;
            Finish( ReturnCodeCancel );
        }
    }
}
