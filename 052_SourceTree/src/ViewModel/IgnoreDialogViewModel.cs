/*
 * Builds ignore-file patterns from a list of file paths. The constructor normalises the paths to
 * forward slashes once and derives their folders. Patterns is recomputed on each read from Mode,
 * the files and CustomPattern. OK is enabled only while Patterns yields at least one line. Scope
 * is stored for the caller and does not change the patterns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Turns the selected files into ignore patterns (the files themselves, their extensions, the
    /// folder they are in, or a pattern of the user's) for the repository's or the global ignore
    /// file; the tab writes the patterns when it finishes with ReturnCodeOk.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<IgnoreDialogViewModel, IgnoreDialog>))]
    public class IgnoreDialogViewModel : AbstractDialogViewModel
    {
        private IgnoreMode _mode;
        private IgnoreScope _scope;
        private string _customPattern;

        public IgnoreDialogViewModel(Action<AbstractDialogViewModel, int> completionAction, IEnumerable<string> files)
            : base(completionAction)
        {
            // Backslashes become slashes, so "src\a\b.txt" becomes "src/a/b.txt".
            Files = (files ?? Enumerable.Empty<string>()).Select(f => f.Replace('\\', '/')).ToList();
            // Files at the root have no directory name and add no folder. "src/a/b.txt" and
            // "src/a/c.cs" give the single folder "src/a".
            Folders = Files.Select(f => Path.GetDirectoryName(f)?.Replace('\\', '/')).Where(d => !string.IsNullOrEmpty(d)).Distinct().ToList();
            // The custom pattern starts as the first file, or null when there are none.
            _customPattern = Files.FirstOrDefault();
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => Patterns.Any());
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
        }

        public List<string> Files { get; }

        public List<string> Folders { get; }

        public IgnoreMode Mode
        {
            get => _mode;
            // Patterns depends on Mode, so a change to Patterns is raised as well.
            set { SetProperty(ref _mode, value); OnPropertyChanged(nameof(Patterns)); }
        }

        public IgnoreScope Scope
        {
            get => _scope;
            set => SetProperty(ref _scope, value);
        }

        public string CustomPattern
        {
            get => _customPattern;
            set { SetProperty(ref _customPattern, value); OnPropertyChanged(nameof(Patterns)); }
        }

        public IEnumerable<IgnoreMode> Modes => Enum.GetValues(typeof(IgnoreMode)).Cast<IgnoreMode>();

        public IEnumerable<IgnoreScope> Scopes => Enum.GetValues(typeof(IgnoreScope)).Cast<IgnoreScope>();

        /// <summary>
        /// The lines to add to the ignore file, in glob form.
        /// </summary>
        public List<string> Patterns
        {
            get
            {
                switch (Mode)
                {
                    case IgnoreMode.Extension:
                        // Path.GetExtension keeps the dot, so "a/b.txt" gives "*.txt". Files
                        // without an extension are skipped, and duplicate extensions are merged.
                        return Files.Select(Path.GetExtension).Where(e => !string.IsNullOrEmpty(e)).Select(e => "*" + e).Distinct().ToList();
                    case IgnoreMode.BelowFolder:
                        // A trailing slash marks each folder, for example "src/a/".
                        return Folders.Select(d => d + "/").ToList();
                    case IgnoreMode.Custom:
                        // Blank or whitespace-only input gives no pattern, which disables OK.
                        return string.IsNullOrWhiteSpace(CustomPattern) ? new List<string>() : new List<string> { CustomPattern.Trim() };
                    default:
                        // Any other mode lists the normalised file paths as they are.
                        return Files.ToList();
                }
            }
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }
    }
}
