using System.Collections.Generic;

namespace SourceTree.Model
{
	/// <summary>
	/// Working-copy counts by kind of change.
	/// </summary>
	public class Status
	{
		public bool isClean;
		public uint numFilesAdded;
		public uint numFilesModified;
		public uint numFilesRemoved;
		public uint numFilesUnresolved;
		public uint numFilesUnknown;
		public uint numFilesMissing;
		public uint numFilesRenamed;
	}

	/// <summary>
	/// Status plus the repository state flags and the working copy's parent revisions.
	/// </summary>
	public class Summary : Status
	{
		public uint numFilesCopied;
		public bool isMergeInProgress;
		public bool isGraftInProgress;
		public bool isRebaseInProgress;
		public bool isNewBranch;
		public bool isUsingLargeFiles;
		public bool isUsingFlow;
		public List<string> parents = new List<string>();
	}
}
