using System.Collections.Generic;

using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.Repositories
{
	/// <summary>
	/// Mixes queries that return data with members that return an IRepoProcess for work that
	/// changes the repository.
	/// </summary>
	public interface ICommitSupport
	{
		string GetCommitSHA(string path, string branchOrTag);

		string GetCommitMessageTemplate(string path);

		/// <summary>
		/// Gets the latest commit details.
		/// </summary>
		/// 
		/// <param name="path">The repository to get the latest commit for.</param>
		/// 
		/// <returns>The latest commit details.</returns>
		CommitDetails GetLatestCommitDetails(string path);

		/// <summary>
		/// Determines if it is safe to amend the last commit.
		/// </summary>
		/// 
		/// <param name="path">The repository.</param>
		/// 
		/// <returns><c>true</c> it is safe to amend the last commit; else <c>false</c>.</returns>
		bool IsSafeToAmendLastCommit(string path);

		/// <summary>
		/// Gets the commit details.
		/// </summary>
		/// 
		/// <param name="path">The path to the repository to get the commit for.</param>
		/// <param name="revision">The ID of the revision to get details for.</param>
		/// <param name="bundleFile">If specified, restricts the commit to the specified bundle file.</param>
		/// 
		/// <returns>The commit details.</returns>
		CommitDetails GetCommitDetails(string path, string revision, string bundleFile = null);

		/// <summary>
		/// This overload takes no file list. The overload below restricts the commit to the listed
		/// files.
		/// </summary>
		IRepoProcess CommitProcess(string path, string commitMessage, string useAuthor, CommitOptions opts);
		IRepoProcess CommitProcess(string path, IEnumerable<string> files, string commitMessage, string useAuthor, CommitOptions opts);
		IEnumerable<LogLabel> GetAllCommitLabels(string path, LogOptions opts);

		/// <summary>
		/// Gets the changes made in a commit.
		/// </summary>
		/// 
		/// <param name="path">The repository to get file changes for.</param>
		/// <param name="commit">The commit to get changes for.</param>
		/// 
		/// <returns>A collection of file status records for changes in the commit.</returns>
		IEnumerable<FileStatusRecord> GetCommitFileChanges(string path, string commit);

		/// <summary>
		/// Gets the changes made in a commit.
		/// </summary>
		/// 
		/// <param name="path">The repository to get file changes for.</param>
		/// <param name="commit">The commit to get changes for.</param>
		/// <param name="bundleFile">If specified, restricts the file changes to the specified bundle file.</param>
		/// 
		/// <returns>A collection of file status records for changes in the commit.</returns>
		IEnumerable<FileStatusRecord> GetCommitFileChanges(string path, string commit, string bundleFile);

		/// <summary>
		/// Gets the changes made in a range of commits.
		/// </summary>
		/// 
		/// <param name="path">The repository to get file changes for.</param>
		/// <param name="commitFrom">The from commit.</param>
		/// <param name="commitTo">The to commit.</param>
		/// <param name="bundleFile">If specified, restricts the file changes to the specified bundle file.</param>
		/// 
		/// <returns>A collection of file status records for changes in the commit range.</returns>
		IEnumerable<FileStatusRecord> GetCommitRangeFileChanges(string path, string commitFrom, string commitTo, string bundleFile);

		/// <summary>
		/// Gets the changes made in a range of commits.
		/// </summary>
		/// 
		/// <param name="path">The repository to get file changes for.</param>
		/// <param name="commitFrom">The from commit.</param>
		/// <param name="commitTo">The to commit.</param>
		/// 
		/// <returns>A collection of file status records for changes in the commit range.</returns>
		IEnumerable<FileStatusRecord> GetCommitRangeFileChanges(string path, string commitFrom, string commitTo);

		/// <summary>
		/// Exports a file at a specified commit to a specified file.
		/// </summary>
		/// 
		/// <param name="path">The repository path.</param>
		/// <param name="filename">The file to export.</param>
		/// <param name="commit">The commit to export the file from.</param>
		/// <param name="destFilename">The file to export the file to.</param>
		/// 
		/// <returns><c>true</c> on success; else <c>false</c>.</returns>
		bool ExportFileAtCommit(string path, string filename, string commit, string destFilename);

		/// <summary>
		/// Gets the reverse commit process.
		/// </summary>
		/// 
		/// <param name="path">The repository path.</param>
		/// <param name="commit">The commit id to reverse.</param>
		/// 
		/// <returns>The repo process.</returns>
		IRepoProcess GetReverseCommitProcess(string path, string commit);
		/// <summary>
		/// Returns a process rather than the message itself, so the caller runs it to obtain the
		/// text.
		/// </summary>
		IRepoProcess GetCommitMessageFromShaProcess(string path, string sha);
		IEnumerable<LogRow> GetParentCommitDetails(string path);
		IEnumerable<LogRow> GetParentCommitDetails(string path, string commit);
		/// <summary>
		/// Unsigned, so the count can never be negative.
		/// </summary>
		uint GetCommitCountSinceCommit(string path, string commit);
	}
}
