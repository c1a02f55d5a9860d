/*
 * Keeps the bookmark tree in a ReactiveList, stores it as XML in a data folder, and routes each
 * node's events back to itself. Loading reads the list, sets each node's Parent, refills Bookmarks
 * in place, then links each bookmark to a repository where it can and registers handlers. After
 * that, a bookmark update saves the whole tree, a refresh request re-reads the repository summary
 * on a worker task, and a repository update sets IsRepoOpen on the bookmarks holding it. Adding a
 * bookmark first creates any missing folders along a slash-separated path, then saves. Saves go
 * through one lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using ReactiveUI.Legacy;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Utils;

namespace SourceTree.Bookmarks
{
	/// <summary>
	/// The bookmarks (repositories and folders of them) kept in bookmarks.xml in the application data
	/// folder. A bookmark renamed or a folder changed is saved at once.
	/// </summary>
	[Export(typeof(IBookmarkManager))]
	public class DefaultBookmarkManager : IBookmarkManager
	{
		private const string BookmarksFilename = "bookmarks.xml";
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DefaultBookmarkManager));
		/// <summary>
		/// Built once for List&lt;TreeViewNode&gt;, with BookmarkNode and BookmarkFolderNode as
		/// extra known types so the derived nodes can be written and read back; both SaveBookmarks
		/// and LoadBookmarks use it.
		/// </summary>
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<TreeViewNode>), new[] { typeof(BookmarkNode), typeof(BookmarkFolderNode) });
		/// <summary>
		/// Serialises SaveBookmarks calls, which can come from bookmark events as well as direct
		/// calls, so two writes of the file never overlap.
		/// </summary>
		private readonly object _saveLock = new object();

		/// <summary>
		/// The repository manager may be null because of AllowDefault; LoadBookmarks and
		/// BookmarkRepositoryUpdated check it before use.
		/// </summary>
		[ImportingConstructor]
		public DefaultBookmarkManager(IConfigurationManager configurationManager, [Import(AllowDefault = true)] IRepositoryManager repositoryManager)
		{
			ConfigurationManager = configurationManager;
			RepositoryManager = repositoryManager;
		}

		public IConfigurationManager ConfigurationManager { get; }

		public IRepositoryManager RepositoryManager { get; }

		public ReactiveList<TreeViewNode> Bookmarks { get; } = new ReactiveList<TreeViewNode>();

		/// <summary>
		/// With no repository name, the last path segment is used; for example, a path of
		/// C:/src/app gives app.
		/// </summary>
		public BookmarkNode CreateBookmark(Repository repo) => CreateBookmark(repo, repo.Name ?? Path.GetFileName(repo.Path));

		public BookmarkNode CreateBookmark(Repository repository, string name)
		{
			var node = new BookmarkNode { Name = name, Path = repository.Path, RepoType = repository.RepoType, Repo = repository };
			// Registers the handlers here so a newly made node saves and refreshes the same way a
			// loaded one does.
			RegisterBookmarkEventHandlers(node);
			return node;
		}

		/// <summary>
		/// Adds a bookmark at the top level, or in the folder a path such as "/Work/Tools" names; the
		/// folders are made when missing.
		/// </summary>
		public void AddBookmark(Repository repo, string bookmarkName, string bookmarkFolder)
		{
			// A blank or whitespace name falls back to repo.Name.
			var node = CreateBookmark(repo, string.IsNullOrWhiteSpace(bookmarkName) ? repo.Name : bookmarkName);
			var folder = FindOrCreateFolder(bookmarkFolder);
			// A null folder means the bookmark goes at the top level.
			if (folder == null)
				Bookmarks.Add(node);
			else
				folder.AddChild(node);
			SaveBookmarks();
		}

		public void NotifyBookmarksUpdated(object sender, EventArgs eventArgs = null) => SaveBookmarks();

		public bool IsRepositoryBookmarked(string path)
		{
			// Normalise makes C:\src\app\ and C:/src/app equal; a null or empty path is never
			// reported as bookmarked.
			var wanted = Normalise(path);
			return wanted != null && AllNodes().OfType<BookmarkNode>().Any(b => string.Equals(Normalise(b.Path), wanted, PathComparison));
		}

		public bool IsRepositoryBookmarked(Repository repo) => repo != null && IsRepositoryBookmarked(repo.Path);

		/// <summary>
		/// ToList passes a snapshot, so the serializer writes a list that later edits to Bookmarks
		/// cannot change mid-write.
		/// </summary>
		public void SaveBookmarks() => SaveBookmarks(Bookmarks.ToList());

		public void SaveBookmarks(List<TreeViewNode> list, string folder = null)
		{
			// A null folder means the application data folder.
			var file = BookmarksFile(folder);
			lock (_saveLock)
			{
				// Creates the folder first, so a first save on a fresh profile can write the file.
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				// A null list is written as an empty list. A false result from the write is only
				// logged; nothing is thrown to the caller.
				if (!FileHelper.WriteFileAtomically(file, s => Serializer.Serialize(s, list ?? new List<TreeViewNode>())))
					Logger.LogError("Unable to save the bookmarks to [{0}]", file);
			}
		}

		/// <summary>
		/// Reads the saved bookmarks into Bookmarks and links them with their repositories.
		/// </summary>
		public ObservableCollection<TreeViewNode> LoadBookmarks()
		{
			var nodes = LoadBookmarks(null);
			// Clear and refill rather than replace, so observers keep holding the same Bookmarks
			// instance.
			Bookmarks.Clear();
			foreach (var node in nodes)
				Bookmarks.Add(node);
			foreach (var node in AllNodes())
			{
				// A repository is linked only when the bookmark has none, a repository manager
				// exists, and the folder exists on disk; otherwise the bookmark stays unlinked.
				if (node is BookmarkNode bookmark && bookmark.Repo == null && RepositoryManager != null && Directory.Exists(bookmark.Path))
					bookmark.Repo = RepositoryManager.GetRepositoryForPath(bookmark.Path, bookmark.Name);
				// Handlers are registered for every IBookmark, folders included.
				if (node is IBookmark b)
					RegisterBookmarkEventHandlers(b);
			}
			// Returns a copy; adding to or removing from it does not change Bookmarks.
			return new ObservableCollection<TreeViewNode>(Bookmarks);
		}

		public List<TreeViewNode> LoadBookmarks(string folder)
		{
			var file = BookmarksFile(folder);
			// A missing file is not an error: it gives an empty list.
			if (!File.Exists(file))
				return new List<TreeViewNode>();
			try
			{
				using (var stream = File.OpenRead(file))
				{
					var nodes = (List<TreeViewNode>)Serializer.Deserialize(stream) ?? new List<TreeViewNode>();
					// Sets each node's Parent from the tree shape after reading; top-level nodes
					// get null.
					LinkParents(nodes, null);
					return nodes;
				}
			}
			catch (Exception ex)
			{
				// An unreadable or malformed file gives an empty list, so LoadBookmarks() then
				// empties the tree.
				Logger.LogError(ex, "Unable to read the bookmarks from [{0}]", file);
				return new List<TreeViewNode>();
			}
		}

		/// <summary>
		/// Each register method removes the handler before adding it, so calling this twice still
		/// leaves one subscription per event.
		/// </summary>
		public void RegisterBookmarkEventHandlers(IBookmark bookmarkNode)
		{
			RegisterAsBookmarkUpdatedEventHandler(bookmarkNode);
			RegisterAsRefreshStatusRequestedEventHandler(bookmarkNode);
			RegisterAsRepositoryUpdatedEventHandler(bookmarkNode);
		}

		public void RegisterAsBookmarkUpdatedEventHandler(IBookmark bookmark)
		{
			// Removing first keeps a node registered both by CreateBookmark and by LoadBookmarks
			// from saving twice per update.
			bookmark.BookmarkUpdated -= OnBookmarkUpdated;
			bookmark.BookmarkUpdated += OnBookmarkUpdated;
		}

		public void RegisterAsRefreshStatusRequestedEventHandler(IBookmark bookmark)
		{
			bookmark.RefreshStatusRequested -= OnRefreshStatusRequested;
			bookmark.RefreshStatusRequested += OnRefreshStatusRequested;
		}

		public void RegisterAsRepositoryUpdatedEventHandler(IBookmark bookmark)
		{
			// Only bookmark nodes linked to a repository qualify; folders and unlinked bookmarks
			// are skipped.
			if (bookmark is BookmarkNode node && node.Repo != null)
			{
				node.Repo.Updated -= OnRepositoryUpdated;
				node.Repo.Updated += OnRepositoryUpdated;
			}
		}

		/// <summary>
		/// Has the bookmarked repository (the sender) read its summary again, off the calling thread.
		/// </summary>
		public void RefreshRepositoryStatus(object sender, EventArgs eventArgs = null)
		{
			// The sender may be a BookmarkNode (its Repo is used) or a Repository itself; any
			// other sender is ignored.
			var repo = (sender as BookmarkNode)?.Repo ?? sender as Repository;
			// The check runs through Task.Run and is not awaited, so the event handler returns at
			// once.
			if (repo != null)
				Task.Run(repo.ForceCheckSummary);
		}

		/// <summary>
		/// Marks the bookmarks of the updated repository (the sender) open or not, as its tabs are.
		/// </summary>
		public void BookmarkRepositoryUpdated(object sender, RepoUpdatedEventArgs eventArgs = null)
		{
			if (!(sender is Repository repo))
				return;
			// Matches by reference, so only bookmarks holding this exact Repository instance
			// change. Without a repository manager they are all marked not open.
			foreach (var node in AllNodes().OfType<BookmarkNode>().Where(b => ReferenceEquals(b.Repo, repo)))
				node.IsRepoOpen = RepositoryManager != null && RepositoryManager.IsRepositoryOpen(repo);
		}

		/// <summary>
		/// Does not save the tree; AddBookmark saves after its folders are made.
		/// </summary>
		public BookmarkFolderNode CreateFolder(string name, BookmarkFolderNode parent = null)
		{
			var folder = new BookmarkFolderNode { Name = name };
			if (parent == null)
				Bookmarks.Add(folder);
			else
				parent.AddChild(folder);
			// Registers only the update handler, since a folder has no repository to refresh.
			RegisterAsBookmarkUpdatedEventHandler(folder);
			return folder;
		}

		/// <summary>
		/// The name itself when free, else the name followed by the first free number, e.g. "app 2".
		/// </summary>
		public string CreateUniqueName(string name, IEnumerable<string> list)
		{
			// Names compare ignoring case in the current culture, so App counts as taken by app; a
			// null list means nothing is taken.
			var taken = new HashSet<string>(list ?? Enumerable.Empty<string>(), StringComparer.CurrentCultureIgnoreCase);
			if (!taken.Contains(name))
				return name;
			// Numbering starts at 2: with app and app 2 taken, the result is app 3.
			int n = 2;
			while (taken.Contains($"{name} {n}"))
				n++;
			return $"{name} {n}";
		}

		private void OnBookmarkUpdated(object sender, EventArgs e) => NotifyBookmarksUpdated(sender, e);

		private void OnRefreshStatusRequested(object sender, EventArgs e) => RefreshRepositoryStatus(sender, e);

		private void OnRepositoryUpdated(object sender, RepoUpdatedEventArgs e) => BookmarkRepositoryUpdated(sender, e);

		private BookmarkFolderNode FindOrCreateFolder(string folderPath)
		{
			// Splits on either slash and drops empty parts, so /Work//Tools/ gives Work and then
			// Tools.
			var names = (folderPath ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
			// An empty path, or one equal to the RootFolder label, means the top level.
			if (names.Length == 0 || folderPath == Localisation.Labels.RootFolder)
				return null;
			BookmarkFolderNode folder = null;
			foreach (var name in names)
			{
				IEnumerable<TreeViewNode> level = folder == null ? Bookmarks : folder.Children;
				// Takes the first folder whose name matches exactly (case-sensitive) at each
				// level; a missing one is made through CreateFolder, which adds it to the tree.
				folder = level.OfType<BookmarkFolderNode>().FirstOrDefault(f => f.Name == name) ?? CreateFolder(name, folder);
			}
			return folder;
		}

		private IEnumerable<TreeViewNode> AllNodes() => Bookmarks.FlattenBookmarks();

		private string BookmarksFile(string folder) => Path.Combine(folder ?? ConfigurationManager.ApplicationDataFolder, BookmarksFilename);

		/// <summary>
		/// Recurses once per tree level.
		/// </summary>
		private static void LinkParents(IEnumerable<TreeViewNode> nodes, TreeViewNode parent)
		{
			foreach (var node in nodes)
			{
				node.Parent = parent;
				LinkParents(node.Children, node);
			}
		}

		/// <summary>
		/// Turns backslashes into slashes and drops trailing slashes, so C:\src\app\ becomes
		/// C:/src/app; null or empty gives null.
		/// </summary>
		private static string Normalise(string path) => string.IsNullOrEmpty(path) ? null : path.Replace('\\', '/').TrimEnd('/');

		/// <summary>
		/// Paths compare ignoring case on Windows only.
		/// </summary>
		private static StringComparison PathComparison => OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
	}
}
