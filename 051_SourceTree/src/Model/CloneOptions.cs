/*
 * Clone settings, including branch, revisions, depth, hardlinks and submodules; a working copy is
 * wanted unless turned off.
 */
namespace SourceTree.Model
{
	public class CloneOptions
	{
		public bool GetWorkingCopy { get; set; } = true;
		public string Branch { get; set; }
		public string CloneToRevision { get; set; }
		public string UpdateToRevision { get; set; }
		public int CloneDepth { get; set; }
		public bool NoHardlinks { get; set; }
		public bool RecurseSubmodules { get; set; }
	}
}
