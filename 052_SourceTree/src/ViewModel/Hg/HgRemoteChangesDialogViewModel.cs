/*
 * Holds the shared logic of a dialog that lists the changesets that would move between the
 * repository and a remote, then runs that transfer. The constructor reads the remote names once
 * and preselects "default" when it exists. Each later change of SelectedRemote reloads the list
 * through InitAsync, which runs the subclass's changes process on a worker thread and parses its
 * output. The view reports row selection through SelectionChanged. Confirm hands the subclass's
 * confirm process to a process dialog pushed on the dialog container, and this dialog finishes
 * only when that process returns OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Accounts;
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
using SourceTree.View.Utils;

namespace SourceTree.ViewModel.Hg
{
    /// <summary>
    /// The Mercurial pull and push dialogs: a remote, the changesets that would move (incoming or
    /// outgoing), and a selected changeset up to which to move them (all when none is selected).
    /// </summary>
    public abstract class HgRemoteChangesDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        private string _selectedRemote;
        private LogRow _selectedChangeset;
        private bool _isLoading;

        protected HgRemoteChangesDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher,
            IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager,
            INotificationsManager notificationsManager)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager,
                failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
            Remotes = new ObservableCollection<string>(Repo.Handler.GetRemoteRepositories(Repo.Path).Keys);
            // Sets the field rather than the property so the constructor starts no load; with no
            // remotes this is null and ConfirmCommand stays disabled.
            _selectedRemote = Remotes.Contains("default") ? "default" : Remotes.FirstOrDefault();
            // Confirm is allowed only while a remote is chosen and no list is loading.
            ConfirmCommand = new RelayCommand(p => Confirm(), p => !string.IsNullOrEmpty(SelectedRemote) && !IsLoading);
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public ObservableCollection<string> Remotes { get; }

        public ObservableCollection<LogRow> Changesets { get; } = new ObservableCollection<LogRow>();

        public string SelectedRemote
        {
            get => _selectedRemote;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedRemote, value);
                // Starts a reload without awaiting it, so the setter returns at once.
                _ = InitAsync();
            }
        }

        public LogRow SelectedChangeset
        {
            get => _selectedChangeset;
            private set => this.RaiseAndSetIfChanged(ref _selectedChangeset, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }

        protected abstract IRepoProcess GetChangesProcess(string remote);

        protected abstract IRepoProcess GetConfirmProcess(string remote, string revision);

        protected abstract string Summary { get; }

        /// <summary>
        /// Called by the view when the changeset selection changes.
        /// </summary>
        public void SelectionChanged()
        {
            // Takes the first selected row in list order, so any later selected rows are ignored;
            // with none selected, null is stored and Confirm passes a null revision.
            SelectedChangeset = Changesets.FirstOrDefault(c => c.IsSelected);
        }

        public override async Task InitAsync()
        {
            // Captures the remote so the worker uses the value current when the load began.
            var remote = SelectedRemote;
            if (string.IsNullOrEmpty(remote))
                return;
            IsLoading = true;
            try
            {
                var rows = await Task.Run(() =>
                {
                    var process = GetChangesProcess(remote);
                    process.Run();
                    // Splits on LF, drops blank lines, trims a trailing CR left by CRLF output,
                    // and keeps only lines the handler could parse. For example, "a\r\n\r\nb"
                    // splits into "a\r", "\r" and "b"; the "\r" entry is dropped as whitespace,
                    // leaving "a" and "b".
                    return (process.Output ?? string.Empty).Split('\n').Where(l => !string.IsNullOrWhiteSpace(l))
                        .Select(l => Repo.Handler.ParseLogLine(l.TrimEnd('\r'))).Where(r => r != null).ToList();
                });
                // Runs after the await on the caller's context, so the observable collection is
                // changed there rather than on the worker.
                Changesets.Clear();
                foreach (var row in rows)
                    Changesets.Add(row);
                // Clears the selection, since the previous row is no longer in the list.
                SelectedChangeset = null;
            }
            finally
            {
                // Runs even when the process or parsing throws, so the dialog is not left loading.
                // The requery makes ConfirmCommand's CanExecute be read again.
                IsLoading = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void Confirm()
        {
            var process = GetConfirmProcess(SelectedRemote, SelectedChangeset?.Revision);
            // Updates are suppressed while the process runs and resumed in the callback whatever
            // the return code.
            Repo.SuppressUpdates = true;
            var dialog = ProcessDialogViewManager.GenerateViewModel(Repo, (dlg, returnCode) =>
            {
                Repo.SuppressUpdates = false;
                // The process dialog is popped in every case. This dialog finishes only on OK, so
                // after a failure or cancel it stays open for another try.
                DialogContainer.PopDialog();
                if (returnCode == ReturnCodeOk)
                {
                    // Asks the repository manager to check the remote for updates before this
                    // dialog finishes.
                    RepositoryManager.CheckRemoteForUpdates(Repo, true, false);
                    Finish(returnCode);
                }
            });
            // The dialog is pushed onto the container before its process begins.
            DialogContainer.PushDialog(dialog);
            dialog.BeginProcess(process, Summary);
        }
    }
}
