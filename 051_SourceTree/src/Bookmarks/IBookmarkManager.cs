using System.Collections.Generic;
using System.Collections.ObjectModel;

using Atlassian.Utilities.Attributes;

using ReactiveUI.Legacy;

using SourceTree.Model;
using SourceTree.Repositories;

namespace SourceTree.Bookmarks
{
	/// <summary>
	/// Manages the bookmark hierarchy and the operations around it: creating folders and bookmarks,
	/// saving and loading, and wiring each bookmark's events back to this manager. The folder
	/// argument on the Save and Load overloads replaces the configured location for that call only.
	/// CreateUniqueName returns the name unchanged when it is not already in the list.
	/// </summary>
	[ExperimentalApi]
	public interface IBookmarkManager
	{
		/// <summary>
		/// Gets the bookmarks hierarchy.
		/// </summary>
		ReactiveList<TreeViewNode> Bookmarks { get; }

		/// <summary>
		/// Creates a bookmark.
		/// </summary>
		/// 
		/// <param name="repo">The repository to create a bookmark for.</param>
		/// 
		/// <returns>The bookmark.</returns>
		BookmarkNode CreateBookmark(Repository repo);

		/// <summary>
		/// Creates a bookmark.
		/// </summary>
		/// 
		/// <param name="repository">The repository to create a bookmark for.</param>
		/// <param name="name">Name of the repository.</param>
		/// 
		/// <returns>The bookmark.</returns>
		BookmarkNode CreateBookmark(Repository repository, string name);

		/// <summary>
		/// Add a bookmark.
		/// </summary>
		/// 
		/// <param name="repo">The repository to create a bookmark for.</param>
		/// <param name="bookmarkName">Name of the repository.</param>
		/// <param name="bookmarkFolder">Name of the repository's bookmark folder.</param>
		void AddBookmark(Repository repo, string bookmarkName, string bookmarkFolder);

		/// <summary>
		/// Notifies the bookmarks updated.
		/// </summary>
		void NotifyBookmarksUpdated(object sender, System.EventArgs eventArgs = null);

		/// <summary>
		/// Determines whether a repository is bookmarked.
		/// </summary>
		/// 
		/// <param name="path">The path to the repository to check.</param>
		/// 
		/// <returns>A value indicating whether the repository is bookmarked..</returns>
		bool IsRepositoryBookmarked(string path);

		/// <summary>
		/// Determines whether the specified repo is bookmarked.
		/// </summary>
		/// 
		/// <param name="repo">The repository to check.</param>
		/// 
		/// <returns>A value indicating whether the repository is bookmarked..</returns>
		bool IsRepositoryBookmarked(Repository repo);

		/// <summary>
		/// Saves the bookmarks.
		/// </summary>
		void SaveBookmarks();

		/// <summary>
		/// Saves the bookmarks.
		/// </summary>
		/// 
		/// <param name="list">The data to save.</param>
		/// <param name="folder">The folder to save the file to, overriding any value set in configuration.</param>
		void SaveBookmarks(List<TreeViewNode> list, string folder = null);

		/// <summary>
		/// Loads the bookmarks.
		/// </summary>
		/// 
		/// <returns>The bookmarks data.</returns>
		ObservableCollection<TreeViewNode> LoadBookmarks();

		/// <summary>
		/// Loads the bookmarks.
		/// </summary>
		/// 
		/// <param name="folder">The folder to load the file from, overriding any value set in configuration.</param>
		/// 
		/// <returns>The bookmarks data.</returns>
		List<TreeViewNode> LoadBookmarks(string folder);

		/// <summary>
		/// Registers the bookmark event handlers.
		/// </summary>
		/// 
		/// <param name="bookmarkNode">The bookmark node.</param>
		void RegisterBookmarkEventHandlers(IBookmark bookmarkNode);

		/// <summary>
		/// Registers as bookmark updated event handler.
		/// </summary>
		/// <param name="bookmark">The bookmark.</param>
		void RegisterAsBookmarkUpdatedEventHandler(IBookmark bookmark);

		/// <summary>
		/// Registers as refresh status requested event handler.
		/// </summary>
		/// <param name="bookmark">The bookmark.</param>
		void RegisterAsRefreshStatusRequestedEventHandler(IBookmark bookmark);

		/// <summary>
		/// Registers as repository updated event handler.
		/// </summary>
		/// <param name="bookmark">The bookmark.</param>
		void RegisterAsRepositoryUpdatedEventHandler(IBookmark bookmark);

		/// <summary>
		/// Refreshes the repository status.
		/// </summary>
		void RefreshRepositoryStatus(object sender, System.EventArgs eventArgs = null);

		/// <summary>
		/// Bookmark repository updated event handler.
		/// </summary>
		void BookmarkRepositoryUpdated(object sender, RepoUpdatedEventArgs eventArgs = null);

		/// <summary>
		/// Creates a folder.
		/// </summary>
		/// 
		/// <param name="name">Name of the folder to create.</param>
		/// <param name="parent">The parent folder to create the folder in.</param>
		BookmarkFolderNode CreateFolder(string name, BookmarkFolderNode parent = null);

		/// <summary>
		/// Creates a bookmark folder with a unique name if it doesn't already exist.
		/// </summary>
		/// 
		/// <param name="name">The name of the folder name to create.</param>
		/// <param name="list">The list of names to check against for duplicates.</param>
		/// 
		/// <returns>
		/// The name of a folder with a unique name if the original one already existed, or the original name
		/// if it doesn't exist.
		/// </returns>
		string CreateUniqueName(string name, IEnumerable<string> list);
	}
}
