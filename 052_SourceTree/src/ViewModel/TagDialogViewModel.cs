/*
 * Collects the options for a new tag and turns them into a tag process through the repository's
 * handler. The completion action reports OK or Cancel, after which the caller asks GetTagProcess
 * for the process to run. OK stays disabled while the tag name is blank.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel {
    /// <summary>
    /// Adds a tag at a commit (blank: the working copy parent); OK is enabled once a name is given.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<TagDialogViewModel, TagDialog>))]
    public class TagDialogViewModel : AbstractDialogViewModel {
        private string _tagName;
        private string _commit;
        private string _message;
        private bool _lightweight;
        private bool _moveExisting;

        /// <summary>
        /// Commit starts from the caller's value and can still be changed through the property
        /// before the process is built.
        /// </summary>
        public TagDialogViewModel(Repository repo, string commit, Action<AbstractDialogViewModel, int> completionAction) : base(completionAction) {
            Repo = repo;
            Commit = commit;
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => !string.IsNullOrWhiteSpace(TagName));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public Repository Repo { get; }

        public string TagName {
            get => _tagName;
            set => SetProperty(ref _tagName, value);
        }

        public string Commit {
            get => _commit;
            set => SetProperty(ref _commit, value);
        }

        public string Message {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public bool Lightweight {
            get => _lightweight;
            set => SetProperty(ref _lightweight, value);
        }

        public bool MoveExisting {
            get => _moveExisting;
            set => SetProperty(ref _moveExisting, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public IRepoProcess GetTagProcess() =>
            Repo.Handler.GetTagProcess(Repo.Path, Repo.Handler.SanitiseBranchTagName(TagName), string.IsNullOrWhiteSpace(Commit) ? null : Commit.Trim(), MoveExisting, Lightweight, Message);
    }
}
