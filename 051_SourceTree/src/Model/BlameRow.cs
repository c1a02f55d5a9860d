namespace SourceTree.Model
{
	/// <summary>
	/// One line of a file with the commit and author that last changed it.
	/// </summary>
	public class BlameRow
	{
		public int Line { get; set; }
		public string Revision { get; set; }
		public string CommitSHA { get; set; }
		public string Author { get; set; }
		public string Content { get; set; }
		public bool IsSelected { get; set; }
	}
}
