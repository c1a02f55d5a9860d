/*
 * Collects the file patterns to track when a repository is set up for Git LFS, returning OK or
 * Cancel to the completion action. The raw text in `Patterns` is normalised by `PatternList` into
 * distinct, trimmed, non-empty entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.View.GitLfs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Git
{
    /// <summary>
    /// Sets a repository up for Git LFS, with the file patterns (one a line, e.g. *.psd) to track from the start.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<GitLfsInitDialogViewModel, GitLfsInitDialog>))]
    public class GitLfsInitDialogViewModel : AbstractDialogViewModel
    {
        private string _patterns;

        public GitLfsInitDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction) : base(completionAction)
        {
            Repo = repo;
            // OK does no validation; an empty pattern box is allowed and gives an empty
            // `PatternList`.
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public Repository Repo { get; }

        public string Patterns
        {
            get => _patterns;
            set => SetProperty(ref _patterns, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Splits on both CR and LF, so Windows and Unix line breaks work; for example "*.psd\r\n
        /// *.psd \n\n*.zip" gives "*.psd", "*.zip". Comparison is case-sensitive, and a new list is
        /// built on every read.
        /// </summary>
        public IEnumerable<string> PatternList =>
            (Patterns ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0).Distinct().ToList();
    }
}
