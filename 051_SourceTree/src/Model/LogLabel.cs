namespace SourceTree.Model
{
	/// <summary>
	/// A branch, tag or other ref name shown against the commit it points at.
	/// </summary>
	public class LogLabel
	{
		public LogLabel(string label, LabelType type, string revision, string commitSHA)
		{
			Label = label;
			Type = type;
			Revision = revision;
			CommitSHA = commitSHA;
		}

		public string Label { get; set; }
		public LabelType Type { get; set; }
		public string Revision { get; set; }
		public string CommitSHA { get; set; }

		public override string ToString() => Label;
	}
}
