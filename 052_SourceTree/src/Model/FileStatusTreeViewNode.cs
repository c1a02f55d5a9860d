using ReactiveUI;

namespace SourceTree.Model
{
    /// <summary>
    /// A file or folder node of a file status tree. Leaves carry the file's record; folders carry a
    /// record of their own whose Type tells staged from unstaged folders.
    /// </summary>
    public class FileStatusTreeViewNode : TreeViewNode
    {
        private string _path;
        private FileStatusRecord _fileRecord;
        private FileStatus _status;
        private bool? _checked;
        private bool _isVisible = true;

        public string Path
        {
            get => _path;
            set => this.RaiseAndSetIfChanged(ref _path, value);
        }

        public FileStatusRecord FileRecord
        {
            get => _fileRecord;
            set => this.RaiseAndSetIfChanged(ref _fileRecord, value);
        }

        public FileStatus Status
        {
            get => _status;
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        public bool? Checked
        {
            get => _checked;
            set => this.RaiseAndSetIfChanged(ref _checked, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public string Filename => FileRecord?.Filename ?? Name;

        public FileStatusRecord.FileStatusEntityType Type => FileRecord?.Type ?? FileStatusRecord.FileStatusEntityType.Unknown;

        public override string ToString() => Name;
    }
}
