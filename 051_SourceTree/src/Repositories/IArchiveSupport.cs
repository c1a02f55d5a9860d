namespace SourceTree.Repositories
{
	/// <summary>
	/// Returns a process instead of archiving directly, so the caller decides when to run it. The
	/// prefix and commit are optional.
	/// </summary>
	public interface IArchiveSupport
	{
		/// <summary>
		/// Gets the process to use to archive a repository
		/// </summary>
		/// 
		/// <param name="path">The path to archive.</param>
		/// <param name="archiveFile">The path to archive to.</param>
		/// <param name="folderPrefix">An optional folder prefix.</param>
		/// <param name="commit">The optional commit to archive.</param>
		/// 
		/// <returns>The repository process</returns>
		IRepoProcess GetArchiveProcess(string path, string archiveFile, string folderPrefix = null, string commit = null);
	}
}
