namespace SourceTree.Repositories
{
	/// <summary>
	/// Every argument is required, although the documented use of mergeParentIndex is for merge
	/// commits.
	/// </summary>
	public interface ICherryPickSupport
	{
		/// <summary>
		/// Gets the process to use to cherry pick a commit.
		/// </summary>
		/// 
		/// <param name="path">The repository to cherry pick on.</param>
		/// <param name="commit">The commit to cherry pick.</param>
		/// <param name="commitImmediately">Whether to commit the tree as well.</param>
		/// <param name="includeCommitIdMsg">Whether to also include the original commit ID to the message text.</param>
		/// <param name="mergeParentIndex">The parent ID if the commit is a merge commit.</param>
		/// 
		/// <returns>The repository process</returns>
		IRepoProcess GetCherryPickProcess(string path, string commit, bool commitImmediately,
										  bool includeCommitIdMsg, int mergeParentIndex);
	}
}
