/*
 * Builds clone options, from defaults, a checkout branch or every setting, and the process that
 * clones a source into a destination path.
 */
using SourceTree.Model;

namespace SourceTree.Repositories
{
	public interface ICloneSupport
	{
		IRepoProcess GetCloneProcess(string source, string destinationPath, CloneOptions opts);

		CloneOptions GetCloneOptions();

		CloneOptions GetCloneOptions(string checkoutBranch);

		CloneOptions GetCloneOptions(bool GetWorkingCopy, string Branch, string CloneToRevision, string UpdateToRevision, int CloneDepth, bool NoHardlinks, bool RecurseSubmodules);
	}
}
