/*
 * Loads the repository's remotes and commit text links into editable collections, lets the user
 * add or change remotes through a stacked remote-details dialog, and writes everything back only
 * when confirmed. Edits made in the nested dialog change only the Remotes collection. Confirm then
 * hands the whole remote list to the handler, stores the links on the repository and saves its
 * configuration before finishing with OK. Cancel finishes without writing anything, leaving the
 * repository as it was loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The repository's settings: its remotes (name and URL), which can be edited, and the commit
    /// text links kept with it.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<RepoSettingsDialogViewModel, View.Dialogs.RepoSettingsDialog>))]
    public class RepoSettingsDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        private KeyValuePair<string, string>? _selectedRemote;
        private CommitTextLink _selectedCommitTextLink;

        public RepoSettingsDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager, IRepositoryManager repositoryManager, ITraceManager traceManager, IDispatcher sourceTreeDispatcher,
            IAccountManager accountManager, IFailureHandler failureHandler, IDvcsManager dvcsManager, IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager, IFileListContainerViewManager fileListContainerViewManager, IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager, IProcessDialogViewManager processDialogViewManager, IChangeSetViewManager changeSetViewManager,
            INotificationsManager notificationsManager)
            : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager,
                failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager,
                configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
            // Remotes are read once here as name and URL pairs; changes made outside this dialog
            // while it is open are not picked up.
            Remotes = new ObservableCollection<KeyValuePair<string, string>>(Repo.Handler.GetRemoteRepositories(Repo.Path));
            // A null link list becomes an empty collection, so the collection itself is never
            // null.
            CommitTextLinks = new ObservableCollection<CommitTextLink>(Repo.CommitTextLinks ?? new List<CommitTextLink>());
            // Passing null as the remote makes the details dialog treat it as new.
            AddRemoteCommand = new RelayCommand(p => EditRemote(null));
            // Editing is enabled only while a remote is selected.
            EditRemoteCommand = new RelayCommand(p => EditRemote(SelectedRemote), p => SelectedRemote.HasValue);
            // CommitTextLink (051) carries no fields yet, so a selected link has nothing to edit.
            EditCommitTextReplacementCommand = new RelayCommand(p => { }, p => false);
            ConfirmCommand = new RelayCommand(p => Confirm());
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public ObservableCollection<KeyValuePair<string, string>> Remotes { get; }

        public ObservableCollection<CommitTextLink> CommitTextLinks { get; }

        public KeyValuePair<string, string>? SelectedRemote
        {
            get => _selectedRemote;
            set => this.RaiseAndSetIfChanged(ref _selectedRemote, value);
        }

        public CommitTextLink SelectedCommitTextLink
        {
            get => _selectedCommitTextLink;
            set => this.RaiseAndSetIfChanged(ref _selectedCommitTextLink, value);
        }

        public ICommand AddRemoteCommand { get; }

        public ICommand EditRemoteCommand { get; }

        public ICommand EditCommitTextReplacementCommand { get; }

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Asks for a new remote's name and URL, or an existing one's new URL, and keeps it in the list
        /// until Confirm writes them.
        /// </summary>
        private void EditRemote(KeyValuePair<string, string>? remote)
        {
            DialogContainer.PushDialog(new RemoteDetailsDialogViewModel(remote?.Key, remote?.Value, (dlg, returnCode) =>
            {
                // The details dialog is popped whichever button closed it, so the settings dialog
                // is back on top before any change is made.
                DialogContainer.PopDialog();
                if (returnCode != ReturnCodeOk)
                    return;
                var details = (RemoteDetailsDialogViewModel)dlg;
                // Both values are trimmed, so " origin " becomes "origin"; OK in the details
                // dialog requires non-blank text, so neither is null on this path.
                var edited = new KeyValuePair<string, string>(details.RemoteName.Trim(), details.RemoteUrl.Trim());
                // IndexOf compares pairs by name and URL; if the original pair is no longer in the
                // list, the edit is added as a new entry.
                int index = remote.HasValue ? Remotes.IndexOf(remote.Value) : -1;
                if (index < 0)
                    Remotes.Add(edited);
                else
                    Remotes[index] = edited;
                // Selecting the edited pair keeps the remote that was just added or changed
                // selected in the list.
                SelectedRemote = edited;
            }));
        }

        private void Confirm()
        {
            // The dictionary is keyed by name, so two remotes with the same name make ToDictionary
            // throw before anything is written.
            Repo.Handler.SetRemotePaths(Repo.Path, Remotes.ToDictionary(r => r.Key, r => r.Value));
            Repo.CommitTextLinks = CommitTextLinks.ToList();
            // SaveConfig runs after the links are assigned, so they are part of what is saved.
            Repo.SaveConfig();
            Finish(ReturnCodeOk);
        }
    }
}
