using System;
using SourceTree.ViewModel.Log;

namespace SourceTree.Model
{
	/// <summary>
	/// One commit of a log listing; Parents and Labels come as parsed from the tool's output.
	/// </summary>
	public class LogRow
	{
		public string Revision { get; set; }
		public string CommitSHA { get; set; }
		public string CommitSHAShort { get; set; }
		public string[] Parents { get; set; } = new string[0];
		public DateTime Date { get; set; }
		public string Author { get; set; }
		public string Committer { get; set; }
		public string Branch { get; set; }
		public string ModifiedFilesCount { get; set; }
		public LogLabel[] Labels { get; set; } = new LogLabel[0];
		public virtual string MessageFirstLine { get; set; }
		public bool IsEnabled { get; set; }
		public bool IsSelected { get; set; }
		public LogGraphEntry GraphEntry { get; set; }
	}
}
