/*
 * Lets the user choose the remote for a Git LFS operation whose title the caller supplies.
 * `InitAsync` reads the repository's remote names on a worker thread, lists them and preselects
 * one. OK is allowed only once a remote is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Git
{
    /// <summary>
    /// Picks the remote a Git LFS fetch or pull talks to; origin is chosen first when it exists.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<GitLfsRemoteDialogViewModel, GitLfsRemoteDialog>))]
    public class GitLfsRemoteDialogViewModel : AbstractDialogViewModel
    {
        private string _selectedRemote;

        public GitLfsRemoteDialogViewModel(Repository repo, string dialogTitle, Action<AbstractDialogViewModel, int> completionAction) : base(completionAction)
        {
            Repo = repo;
            DialogTitle = dialogTitle;
            // OK stays disabled while no remote is selected, which includes a repository with no
            // remotes.
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => !string.IsNullOrEmpty(SelectedRemote));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public Repository Repo { get; }

        public string DialogTitle { get; }

        public ObservableCollection<string> Remotes { get; } = new ObservableCollection<string>();

        public string SelectedRemote
        {
            get => _selectedRemote;
            set => SetProperty(ref _selectedRemote, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public override async Task InitAsync()
        {
            // Only the keys of the remotes lookup are used, as the remote names.
            var remotes = await Task.Run(() => Repo.Handler.GetRemoteRepositories(Repo.Path).Keys.ToList());
            foreach (var remote in remotes)
                Remotes.Add(remote);
            // Prefers a remote named exactly "origin", otherwise takes the first; with no remotes
            // the selection is null.
            SelectedRemote = remotes.Contains("origin") ? "origin" : remotes.FirstOrDefault();
        }
    }
}
