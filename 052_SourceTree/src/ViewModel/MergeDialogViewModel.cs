/*
 * Collects the options for merging a named branch or commit and turns them into merge processes.
 * InitAsync appends local then remote branch names to Sources, reading them on a worker thread.
 * Confirming saves the commit-immediately choice as the new default and finishes with OK.
 * GetMergeProcesses builds the handler's processes from the current Source and flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Properties;
using SourceTree.Repositories;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel {
    /// <summary>
    /// Merges a branch or commit into the working copy; the sources offered are the local and remote branches.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<MergeDialogViewModel, MergeDialog>))]
    public class MergeDialogViewModel : AbstractDialogViewModel {
        private string _source;
        /// <summary>
        /// Starts from the saved setting, which Confirm writes back.
        /// </summary>
        private bool _commitImmediately = Settings.Default.GitCommitMergedChangesImmediately;
        private bool _noFastForward;
        private bool _includeLog;

        public MergeDialogViewModel(Repository repo, string source, Action<AbstractDialogViewModel, int> completionAction) : base(completionAction) {
            Repo = repo;
            Source = source;
            // OK needs a non-blank Source; Source need not be one of Sources.
            OkCommand = new RelayCommand(p => Confirm(), p => !string.IsNullOrWhiteSpace(Source));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public Repository Repo { get; }

        public ObservableCollection<string> Sources { get; } = new ObservableCollection<string>();

        public string Source {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        public bool CommitImmediately {
            get => _commitImmediately;
            set => SetProperty(ref _commitImmediately, value);
        }

        public bool NoFastForward {
            get => _noFastForward;
            set => SetProperty(ref _noFastForward, value);
        }

        public bool IncludeLog {
            get => _includeLog;
            set => SetProperty(ref _includeLog, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public override async Task InitAsync() {
            var branches = await Task.Run(() => Repo.Handler.GetBranches(Repo.Path).Concat(Repo.Handler.GetRemoteBranches(Repo.Path)).ToList());
            foreach (var branch in branches)
                Sources.Add(branch);
        }

        public IEnumerable<IRepoProcess> GetMergeProcesses() {
            // Flags start empty and each checked option adds one, so CommitImmediately plus
            // NoFastForward gives Commit | NoFastForward.
            var opts = default(MergeOptions);
            if (CommitImmediately)
                opts |= MergeOptions.Commit;
            if (NoFastForward)
                opts |= MergeOptions.NoFastForward;
            if (IncludeLog)
                opts |= MergeOptions.IncludeLog;
            // Source is trimmed so surrounding spaces do not reach the handler; the trailing 0 is
            // passed as it stands.
            return Repo.Handler.GetMergeProcesses(Repo.Path, new List<string> { Source.Trim() }, opts, 0);
        }

        private void Confirm() {
            // Only this option is saved; NoFastForward and IncludeLog start false in each new
            // dialog.
            Settings.Default.GitCommitMergedChangesImmediately = CommitImmediately;
            Finish(ReturnCodeOk);
        }
    }
}
