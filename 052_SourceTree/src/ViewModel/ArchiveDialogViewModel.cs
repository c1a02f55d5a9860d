/*
 * Holds the archive path and folder prefix as bindable properties and wires three commands in the
 * constructor. OK and Cancel both call Finish, with ReturnCodeOk or ReturnCodeCancel, and Browse
 * feeds a save-file choice back into ArchiveFile.
 */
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
    /// Asks where to write an archive of a commit (HEAD when none is given) and under which folder
    /// prefix; the tab runs the archive process when it finishes with ReturnCodeOk.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<ArchiveDialogViewModel, ArchiveDialog>))]
    public class ArchiveDialogViewModel : AbstractDialogViewModel
    {
        private string _archiveFile;
        private string _folderPrefix;

        public ArchiveDialogViewModel(Action<AbstractDialogViewModel, int> completionAction, string commit, string archiveFile)
            : base(completionAction)
        {
            Commit = commit;
            _archiveFile = archiveFile;
            // OK can run only while ArchiveFile has non-whitespace text, so a path of "  " cannot
            // be confirmed.
            OkCommand = new RelayCommand(p => Finish(ReturnCodeOk), p => !string.IsNullOrWhiteSpace(ArchiveFile));
            CancelCommand = new RelayCommand(p => Finish(ReturnCodeCancel));
            // If BrowseToSaveFile returns null, the ?? keeps the current path, so ArchiveFile is
            // left unchanged.
            BrowseCommand = new RelayCommand(p => ArchiveFile = WindowsOSHelper.BrowseToSaveFile("Archive", ArchiveFile, ".zip", "Zip archive (*.zip)|*.zip|Tar archive (*.tar)|*.tar", true) ?? ArchiveFile);
        }

        public string Commit { get; }

        public string ArchiveFile
        {
            get => _archiveFile;
            set => SetProperty(ref _archiveFile, value);
        }

        /// <summary>
        /// FolderPrefix starts null, and nothing here checks it.
        /// </summary>
        public string FolderPrefix
        {
            get => _folderPrefix;
            set => SetProperty(ref _folderPrefix, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand BrowseCommand { get; }
    }
}
