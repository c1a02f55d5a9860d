using System.Collections.Generic;

using SourceTree.Model;
using SourceTree.Repo;

namespace SourceTree.Repositories
{
	/// <summary>
	/// Members returning IRepoProcess build work for the caller to run. The rest return repository
	/// data.
	/// </summary>
	public interface IBranchSupport
	{
		IEnumerable<string> GetBranches(string path);
		IEnumerable<BranchInfo> GetBranchesFull(string path);
		IEnumerable<PushBranchEntry> GetBranchesForPush(string path, string remote);

		IEnumerable<string> GetRemoteBranches(string path);

		/// <summary>
		/// Creating a branch can take several processes, so a sequence is returned. The commit
		/// defaults to null.
		/// </summary>
		IEnumerable<IRepoProcess> GetBranchProcesses(string path, string newBranch, string commit = null);
		Dictionary<string, TrackingBranchInfo> GetTrackingBranchesForPull(string path);
		Dictionary<string, AheadBehind> GetBranchesWithCommitsAheadBehind(string path);
		IRepoProcess GetSetTrackingBranchProcess(string p, string localBranch, string remoteBranch);
		IRepoProcess GetRenameBranchProcess(string p1, string p2, string p3);
		/// <summary>
		/// All listed local branches are deleted by one process, whereas remote deletion returns a
		/// sequence of processes.
		/// </summary>
		IRepoProcess GetDeleteLocalBranchesProcess(string p, List<string> branchesList, bool forceDelete);
		IEnumerable<IRepoProcess> GetCloseBranchProcesses(string p1, string branch, string revision, string p2);

		/// <summary>
		/// Get a process that will reset the current branch the HEAD.
		/// </summary>
		/// <param name="p">The repository path</param>
		/// <returns>A reset branch process</returns>
		IRepoProcess GetResetBranchProcess(string p);

		/// <summary>
		/// Get a process that will reset the current branch to the specified commit.
		/// </summary>
		/// <param name="path">The repository path</param>
		/// <param name="commit">The commiti SHA to reset to.</param>
		/// <param name="resetMode">The mode fore the reset.</param>
		/// <returns>A reset branch process</returns>
		IRepoProcess GetResetBranchProcess(string path, string commit, ResetMode resetMode);

		IEnumerable<IRepoProcess> GetDeleteRemoteBranchesProcesses(string p, IEnumerable<string> branchesList, bool forceDelete);
		IEnumerable<string> GetBranchesContainingCommit(string p1, string p2);
		IEnumerable<string> GetRemoteBranchesForUrl(string SourcePathUrl);
		/// <summary>
		/// Takes a URL rather than a local repository path.
		/// </summary>
		string GetDefaultBranch(string url);
		IEnumerable<IRepoProcess> GetCheckoutBranchProcesses(string p1, string sanitisedName, string localBranch, bool p2);
		string CurrentBranch(string path);
	}

}
