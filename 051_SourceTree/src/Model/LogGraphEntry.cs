using System.Collections.Generic;
using System.Drawing;

namespace SourceTree.ViewModel.Log
{
	/// <summary>
	/// The graph cell of one log row: the commit's column and colour and the lines crossing the row.
	/// </summary>
	public class LogGraphEntry
	{
		public uint CommitColumn { get; set; }
		public Color CommitColour { get; set; }
		public List<LogGraphEntryLine> LineColumns { get; set; } = new List<LogGraphEntryLine>();
	}
}
