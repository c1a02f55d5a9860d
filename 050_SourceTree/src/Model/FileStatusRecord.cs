/*
 * Holds one status-list entry for binding. Selected, IsSelected and Checked raise change notices
 * through Notifier's SetProperty, so bound views follow them. The paths, Status and Type are plain
 * auto-properties that raise no notice. IsStaged and IsUnstaged are worked out from Type on each
 * read.
 */
using SourceTree.Utils;

namespace SourceTree.Model
{
    /// <summary>
    /// A file or folder in a status list: its paths, status, where it stands (staged, working copy)
    /// and its check and selection state.
    /// </summary>
    public class FileStatusRecord : Notifier, IFileStatusRecord
    {
        public enum FileStatusEntityType
        {
            Unknown,
            Any,
            File,
            Folder,
            NewFile,
            NewFolder,
            Staged,
            StagedFolder,
            MixStaged,
            StagedModifiedWorkingDir,
            Unstaged,
            UnstagedFolder,
            FileUnstaged,
            UntrackedUnstaged,
            WorkingDir,
            WorkingDirOrUnknown
        }

        /// <summary>
        /// Selected and IsSelected are separate flags with separate backing fields, so setting one
        /// leaves the other as it was.
        /// </summary>
        private bool _selected;
        private bool _isSelected;
        private bool _checked;

        /// <summary>
        /// The path relative to the repository root.
        /// </summary>
        public string Filepath { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// The folder part of Filepath.
        /// </summary>
        public string Path { get; set; }

        public string AbsolutePath { get; set; }

        public string PreviousFilename { get; set; }

        public FileStatus Status { get; set; }

        public FileStatusEntityType Type { get; set; }

        /// <summary>
        /// StagedModifiedWorkingDir counts as staged only. It is absent from the IsUnstaged list
        /// below.
        /// </summary>
        public bool IsStaged => Type == FileStatusEntityType.Staged || Type == FileStatusEntityType.StagedFolder
                                || Type == FileStatusEntityType.MixStaged || Type == FileStatusEntityType.StagedModifiedWorkingDir;

        /// <summary>
        /// MixStaged is in both lists, so it passes both tests. Unknown, Any, File, Folder,
        /// NewFile, NewFolder, WorkingDir and WorkingDirOrUnknown pass neither test.
        /// </summary>
        public bool IsUnstaged => Type == FileStatusEntityType.Unstaged || Type == FileStatusEntityType.UnstagedFolder
                                  || Type == FileStatusEntityType.FileUnstaged || Type == FileStatusEntityType.UntrackedUnstaged
                                  || Type == FileStatusEntityType.MixStaged;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool Checked
        {
            get => _checked;
            set => SetProperty(ref _checked, value);
        }

        /// <summary>
        /// This is a plain auto-property, so changing it after binding raises no change notice,
        /// unlike Checked.
        /// </summary>
        public bool CheckboxEnabled { get; set; } = true;
    }
}
