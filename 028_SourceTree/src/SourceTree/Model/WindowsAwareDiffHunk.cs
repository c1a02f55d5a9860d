/*
 * Wraps an IDiffHunk so a view can bind to it. Every property reads straight from the wrapped
 * hunk, and most setters write through and raise a change notification only when the value
 * differs. The constructor registers a Copy command that puts the hunk's selected lines on the
 * clipboard. HunkDescription builds a summary once from the file's change type and the hunk's line
 * range, then adds the current annotation in front on each read.
 */
using System.Windows.Input;
using SourceTree.ViewModel.Utils;
using SourceTree.Scheduler;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using SourceTree.Localisation;

namespace SourceTree.Model
{
    public class WindowsAwareDiffHunk : CommandSink, IDiffHunk
    {
        public IDiffHunk DiffHunk
        {
            get;
        }

        /// <summary>
        /// The copy handler reads HunkLines through the wrapped hunk each time it runs, so it
        /// copies whichever lines the hunk holds at that moment.
        /// </summary>
        public WindowsAwareDiffHunk(IDiffHunk diffHunk)
        {
            DiffHunk = diffHunk;

            // Copy is always enabled. Each selected line is added with a line terminator, so
            // selected lines "a" and "b" give "a", newline, "b", newline. With nothing selected
            // the text is an empty string.
            RegisterCommand(ApplicationCommands.Copy, p => true, p =>
            {
                var sb = new StringBuilder();
                foreach (var line in HunkLines.Where(l => (l.IsSelected)))
                {
                    sb.AppendLine(line.Line);
                }

                ClipboardHelper.ClipboardSetTextSafely(sb.ToString());
            });
        }

        public string RawHunk
        {
            get { return DiffHunk.RawHunk; }
            set
            {
                // Assigning an equal value returns early, so bindings get no change event for a
                // no-op assignment. The same guard repeats in the setters below.
                if (Equals(DiffHunk.RawHunk, value))
                {
                    return;
                }

                DiffHunk.RawHunk = value;
                OnPropertyChanged(nameof(RawHunk));
            }
        }

        public bool IsTruncated
        {
            get { return DiffHunk.IsTruncated; }
            set
            {
                if (Equals(DiffHunk.IsTruncated, value))
                {
                    return;
                }

                DiffHunk.IsTruncated = value;
                OnPropertyChanged(nameof(IsTruncated));
            }
        }

        public int StartLineBefore
        {
            get { return DiffHunk.StartLineBefore; }
            set
            {
                if (Equals(DiffHunk.StartLineBefore, value))
                {
                    return;
                }

                DiffHunk.StartLineBefore = value;
                OnPropertyChanged(nameof(StartLineBefore));
            }
        }

        public int EndLineBefore
        {
            get { return DiffHunk.EndLineBefore; }
            set
            {
                if (Equals(DiffHunk.EndLineBefore, value))
                {
                    return;
                }

                DiffHunk.EndLineBefore = value;
                OnPropertyChanged(nameof(EndLineBefore));
            }
        }

        public int StartLineAfter
        {
            get { return DiffHunk.StartLineAfter; }
            set
            {
                if (Equals(DiffHunk.StartLineAfter, value))
                {
                    return;
                }

                DiffHunk.StartLineAfter = value;
                OnPropertyChanged(nameof(StartLineAfter));
            }
        }

        public int EndLineAfter
        {
            get { return DiffHunk.EndLineAfter; }
            set
            {
                if (Equals(DiffHunk.EndLineAfter, value))
                {
                    return;
                }

                DiffHunk.EndLineAfter = value;
                OnPropertyChanged(nameof(EndLineAfter));
            }
        }

        public int Index
        {
            get { return DiffHunk.Index; }
            set
            {
                if (Equals(DiffHunk.Index, value))
                {
                    return;
                }

                DiffHunk.Index = value;
                OnPropertyChanged(nameof(Index));
            }
        }

        public bool AnyLinesSelected
        {
            get { return DiffHunk.AnyLinesSelected; }
            set
            {
                if (Equals(DiffHunk.AnyLinesSelected, value))
                {
                    return;
                }

                DiffHunk.AnyLinesSelected = value;
                OnPropertyChanged(nameof(AnyLinesSelected));
            }
        }

        public DiffFile File {
            get { return DiffHunk.File; }
        }
        public ObservableCollection<DiffHunkLine> HunkLines
        {
            get { return DiffHunk.HunkLines; }
            set
            {
                if (Equals(DiffHunk.HunkLines, value))
                {
                    return;
                }

                DiffHunk.HunkLines = value;
                OnPropertyChanged(nameof(HunkLines));
            }
        }

        public string HunkAnnotation
        {
            get
            {
                return DiffHunk.HunkAnnotation;
            }

            // Writes straight through to the wrapped hunk. HunkDescription reads the annotation on
            // every get, so a new value shows there on its next read even though the base text is
            // cached.
            set
            {
                DiffHunk.HunkAnnotation = value;
            }
        }

        /// <summary>
        /// Cached base description. It is null until HunkDescription is first read, and nothing
        /// here clears it, so later changes to Index or the line numbers leave it as it was.
        /// </summary>
        string _hunkDescription;
        public string HunkDescription
        {
            get
            {
                if (_hunkDescription == null)
                {
                    // Added, renamed, copied, binary and conflicted files get a fixed
                    // whole-contents label instead of a line range.
                    if (File.ChangeType == FileStatus.Added
                        || File.ChangeType == FileStatus.Renamed
                        || File.ChangeType == FileStatus.Copied
                        || File.ChangeType == FileStatus.Binary
                        || File.ChangeType == FileStatus.MergeConflicted)
                    {
                        _hunkDescription = Labels.SummaryTextFileContents;
                    }
                    else if (File.ChangeType == FileStatus.Deleted)
                    {
                        // For a deleted file the label's only argument is the old side's end line.
                        _hunkDescription = string.Format(Labels.SummaryTextDeletedFile, EndLineBefore);
                    }
                    else if (StartLineBefore == StartLineAfter && EndLineBefore == EndLineAfter)
                    {
                        _hunkDescription = string.Format(Labels.SummaryTextHunk, Index, StartLineAfter, EndLineAfter);
                    }
                    else
                    {
                        _hunkDescription = string.Format(Labels.SummaryTextHunk, Index, StartLineAfter, EndLineAfter);
                    }
                }
                // With annotation "A" and base text D, the result is "A | D". A null or empty
                // annotation returns D alone.
                return string.IsNullOrEmpty(HunkAnnotation) ? _hunkDescription : HunkAnnotation + " | " + _hunkDescription;
            }
        }
    }
}
