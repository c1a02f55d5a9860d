/*
 * Collects the inputs of the add-submodule dialog and turns them into repository handler
 * processes. OK is enabled only when both the source and the local path have non-whitespace text.
 * Both commands end the dialog through Finish with a return code. GetAddSubmoduleProcesses builds
 * the processes from the current values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel {
    /// <summary>
    /// Adds a submodule (a subrepository in Mercurial) from a source path or URL at a folder of the repository.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<AddSubmoduleDialogViewModel, AddSubmoduleDialog>))]
    public class AddSubmoduleDialogViewModel : AbstractDialogViewModel {
        private string _source;
        private string _localPath;
        private string _branch;

        public AddSubmoduleDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction) : base(completionAction) {
            Repo = repo;
            // Whitespace-only text counts as empty, so a Source of "  " keeps OK disabled.
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => !string.IsNullOrWhiteSpace(Source) && !string.IsNullOrWhiteSpace(LocalPath));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public Repository Repo { get; }

        public string Source {
            get => _source;
            set => SetProperty(ref _source, value);
        }

        public string LocalPath {
            get => _localPath;
            set => SetProperty(ref _localPath, value);
        }

        public string Branch {
            get => _branch;
            set => SetProperty(ref _branch, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Paths are trimmed before they reach the handler, and a blank branch is passed as null
        /// rather than as text: Branch "  " becomes null and " main " becomes "main".
        /// </summary>
        public IEnumerable<IRepoProcess> GetAddSubmoduleProcesses() =>
            Repo.Handler.GetAddSubmoduleProcesses(Repo.Path, LocalPath.Trim(), Source.Trim(), string.IsNullOrWhiteSpace(Branch) ? null : Branch.Trim(), true);
    }
}
