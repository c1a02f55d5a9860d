using System.Collections.ObjectModel;
using SourceTree.Utils;

namespace SourceTree.Model
{
	/// <summary>
	/// A hunk of a parsed diff: its line ranges, its lines and whether any of them is selected.
	/// </summary>
	public class DiffHunk : Notifier, IDiffHunk
	{
		private bool _anyLinesSelected;

		public DiffHunk(DiffFile file)
		{
			File = file;
		}

		public DiffFile File { get; }

		public ObservableCollection<DiffHunkLine> HunkLines { get; set; } = new ObservableCollection<DiffHunkLine>();
		public string RawHunk { get; set; }
		public string HunkAnnotation { get; set; }
		public bool IsTruncated { get; set; }
		public int StartLineBefore { get; set; }
		public int EndLineBefore { get; set; }
		public int StartLineAfter { get; set; }
		public int EndLineAfter { get; set; }
		public int Index { get; set; }

		public bool AnyLinesSelected
		{
			get => _anyLinesSelected;
			set => SetProperty(ref _anyLinesSelected, value);
		}
	}
}
