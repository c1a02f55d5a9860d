/*
 * Edits the set of patterns Git LFS tracks and exposes the difference from the starting state.
 * `InitAsync` records the currently tracked patterns, then shows them together with any extra
 * patterns passed in, without duplicates. Add and Remove change only the visible list. `Added` and
 * `Removed` compare that list with the recorded starting set, so pre-offered patterns count as
 * added until they are removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.View.GitLfs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Git
{
    /// <summary>
    /// Edits the Git LFS tracked patterns (patternsToAdd are offered added); on OK the caller tracks Added and untracks Removed.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<GitLfsTrackDialogViewModel, GitLfsTrackDialog>))]
    public class GitLfsTrackDialogViewModel : AbstractDialogViewModel
    {
        /// <summary>
        /// The patterns tracked when the dialog opened; filled once in `InitAsync` and never
        /// edited, so it is the baseline for `Added` and `Removed`.
        /// </summary>
        private readonly List<string> _tracked = new List<string>();
        private readonly List<string> _patternsToAdd;
        private string _newPattern;
        private string _selectedPattern;

        public GitLfsTrackDialogViewModel(Repository repo, Action<AbstractDialogViewModel, int> completionAction, IEnumerable<string> patternsToAdd = null)
            : base(completionAction)
        {
            Repo = repo;
            // The caller's sequence is copied into a list so it is enumerated only once; null
            // means nothing extra is offered.
            _patternsToAdd = patternsToAdd?.ToList() ?? new List<string>();
            AddCommand = new RelayCommand(p => Add(), p => !string.IsNullOrWhiteSpace(NewPattern));
            // Removes the selected pattern from the visible list only; nothing changes in the
            // repository until the caller acts on `Removed`.
            RemoveCommand = new RelayCommand(p => Patterns.Remove(SelectedPattern), p => SelectedPattern != null);
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public Repository Repo { get; }

        public ObservableCollection<string> Patterns { get; } = new ObservableCollection<string>();

        public string NewPattern
        {
            get => _newPattern;
            set => SetProperty(ref _newPattern, value);
        }

        public string SelectedPattern
        {
            get => _selectedPattern;
            set => SetProperty(ref _selectedPattern, value);
        }

        public ICommand AddCommand { get; }

        public ICommand RemoveCommand { get; }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// For example, tracked {*.psd, *.zip} and a final list {*.psd, *.mp4} give Added {*.mp4}
        /// and Removed {*.zip}; both are worked out again on each read.
        /// </summary>
        public IEnumerable<string> Added => Patterns.Except(_tracked).ToList();

        public IEnumerable<string> Removed => _tracked.Except(Patterns).ToList();

        public override async Task InitAsync()
        {
            // A null result from the handler is treated as no tracked patterns.
            _tracked.AddRange(await Task.Run(() => Repo.Handler.GetLargeFilesTracked(Repo.Path) ?? Enumerable.Empty<string>()));
            // Tracked patterns come first, then offered ones; an offered pattern that is already
            // tracked appears once and is not counted in `Added`.
            foreach (var pattern in _tracked.Concat(_patternsToAdd).Distinct())
                Patterns.Add(pattern);
        }

        private void Add()
        {
            // Trimmed before the duplicate check, so " *.psd " matches an existing "*.psd"; the
            // check is case-sensitive.
            var pattern = NewPattern.Trim();
            if (!Patterns.Contains(pattern))
                Patterns.Add(pattern);
            // Clears the input box, which also disables Add again until something new is typed.
            NewPattern = null;
        }
    }
}
