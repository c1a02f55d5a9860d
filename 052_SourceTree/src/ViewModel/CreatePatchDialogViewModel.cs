using System;
using System.ComponentModel;
using System.Windows.Input;
using SourceTree.Utils;
using SourceTree.View.Dialogs;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Asks for the patch file to write (and, for several commits, whether each gets a file of its
    /// own); the tab makes the patch processes when it finishes with ReturnCodeOk.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<CreatePatchDialogViewModel, CreatePatchDialog>))]
    public class CreatePatchDialogViewModel : AbstractDialogViewModel
    {
        private string _filename;
        private bool _filePerCommit;

        public CreatePatchDialogViewModel(Action<AbstractDialogViewModel, int> completionAction, string filename, bool fromCommits)
            : base(completionAction)
        {
            _filename = filename;
            FromCommits = fromCommits;
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => !string.IsNullOrWhiteSpace(Filename));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
            BrowseCommand = new RelayCommand(p => Filename = WindowsOSHelper.BrowseToSaveFile("Create Patch", Filename, ".patch", "Patch files (*.patch;*.diff)|*.patch;*.diff", true) ?? Filename);
        }

        /// <summary>
        /// True when the patch is made from commits selected in the log rather than from files.
        /// </summary>
        public bool FromCommits { get; }

        public string Filename
        {
            get => _filename;
            set => SetProperty(ref _filename, value);
        }

        public bool FilePerCommit
        {
            get => _filePerCommit;
            set => SetProperty(ref _filePerCommit, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand BrowseCommand { get; }
    }
}
