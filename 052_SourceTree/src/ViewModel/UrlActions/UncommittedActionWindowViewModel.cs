/*
 * Holds the user's choice for a repository's uncommitted changes and the stash name to use;
 * confirming sets DialogResult to true and cancelling to false. The chosen option and name stay on
 * the instance for whoever reads them afterwards.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel.UrlActions
{
    /// <summary>
    /// Asks what to do with a repository's uncommitted changes before a checkout: leave them, stash
    /// them under a name, or discard them.
    /// </summary>
    public class UncommittedActionWindowViewModel : ReactiveObject
    {
        private UncommittedChangesAction _selectedOption = UncommittedChangesAction.Stash;
        private string _stashName;
        private bool? _dialogResult;

        public UncommittedActionWindowViewModel(Repository repo)
        {
            Repository = repo;
            // The default name carries the current local time to the minute, in year-month-day and
            // 24-hour form, so it is non-blank and confirming starts enabled.
            _stashName = $"Before checkout {DateTime.Now:yyyy-MM-dd HH:mm}";
            ConfirmCommand = new RelayCommand(p => DialogResult = true,
                p => SelectedOption != UncommittedChangesAction.Stash || !string.IsNullOrWhiteSpace(StashName));
            CancelCommand = new RelayCommand(p => DialogResult = false);
        }

        public Repository Repository { get; }

        public UncommittedChangesAction SelectedOption
        {
            get => _selectedOption;
            set => this.RaiseAndSetIfChanged(ref _selectedOption, value);
        }

        public string StashName
        {
            get => _stashName;
            set => this.RaiseAndSetIfChanged(ref _stashName, value);
        }

        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        public ICommand ConfirmCommand { get; }

        public ICommand CancelCommand { get; }
    }
}
