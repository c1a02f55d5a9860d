using System;
using SourceTree.Repositories;

namespace SourceTree.Utils
{
	/// <summary>
	///     You can use this class to subscribe to IRepoProcess object creation events
	/// </summary>
	public class RepoProcessCreatedEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are stored as given; neither is checked for null.
		/// </summary>
		public RepoProcessCreatedEventArgs(IRepoProcess process, string callerContext)
		{
			RepoProcess = process;
			CallerContext = callerContext;
		}

		public IRepoProcess RepoProcess { get; }
		public string CallerContext { get; }
	}
}
