using System.Collections.ObjectModel;

namespace SourceTree.Model
{
    /// <summary>
    /// One file of a parsed diff: its names, change, hunks and line counts.
    /// </summary>
    public class DiffFile
    {
        public DiffFile(DiffEnvironment diffEnvironment)
        {
            DiffEnvironment = diffEnvironment;
        }

        public DiffEnvironment DiffEnvironment { get; }

        public string Filename { get; set; }

        public string PreviousFilename { get; set; }

        public FileStatus ChangeType { get; set; }

        public ObservableCollection<IDiffHunk> Hunks { get; set; } = new ObservableCollection<IDiffHunk>();

        public bool IsBinary { get; set; }

        /// <summary>
        /// Set when the diff was cut short before the file's end.
        /// </summary>
        public bool IsTruncated { get; set; }

        public int LinesAdded { get; set; }

        public int LinesRemoved { get; set; }

        public int OldFileMode { get; set; }

        public int NewFileMode { get; set; }
    }
}
