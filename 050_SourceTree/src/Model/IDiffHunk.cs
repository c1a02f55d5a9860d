/*
 * One diff hunk: its lines, raw text and annotation, line ranges before and after, index,
 * truncation and selection state, and the DiffFile it belongs to.
 */
using System.Collections.ObjectModel;

namespace SourceTree.Model
{
    public interface IDiffHunk
    {
        ObservableCollection<DiffHunkLine> HunkLines { get; set; }
        string RawHunk { get; set; }
        string HunkAnnotation { get; set; }

        bool IsTruncated { get; set; }

        int StartLineBefore { get; set; }

        int EndLineBefore { get; set; }

        int StartLineAfter { get; set; }

        int EndLineAfter { get; set; }

        int Index { get; set; }

        bool AnyLinesSelected { get; set; }

        DiffFile File { get; }
    }
}
