/*
 * Serializable records: a subtree's prefix, source and refspec, and an empty commit-text link
 * type.
 */
using System;

namespace SourceTree.Model
{
	[Serializable]
	public class SubtreeLink
	{
		public string Prefix { get; set; }
		public string SourcePathUrl { get; set; }
		public string Refspec { get; set; }
	}

	[Serializable]
	public class CommitTextLink
	{
	}
}
