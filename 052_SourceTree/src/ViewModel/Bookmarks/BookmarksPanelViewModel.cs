/*
 * Drives the bookmarks sidebar over the bookmark manager's tree. Moves into or out of folders,
 * renames and new folders change the tree in place, save through the manager and announce a change
 * of Items so the bound view rebuilds. A bookmark added from a dropped path only announces Items.
 * Selection lives on the nodes' IsSelected flags. UpdateSelection copies those flags into
 * SelectedRepos and SelectedFolder by walking the flattened tree. Opening a bookmark hands it to
 * the tab container and closes the panel unless it is pinned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using SourceTree.Bookmarks;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.ViewModel.Bookmarks
{
    /// <summary>
    /// The bookmarks sidebar: the bookmark tree (or the bookmarks matching the search), its selection,
    /// and the moves, renames and new folders the user makes, each saved at once.
    /// </summary>
    public class BookmarksPanelViewModel : ReactiveObject
    {
        private bool _isOpen;
        private bool _isPinned;
        private string _searchText;
        private BookmarkFolderNode _selectedFolder;
        /// <summary>
        /// Starts as an empty list rather than null, so SelectedRepos can be enumerated before the
        /// first UpdateSelection.
        /// </summary>
        private List<BookmarkNode> _selectedRepos = new List<BookmarkNode>();

        public BookmarksPanelViewModel(IBookmarkManager bookmarkManager, IRepositoryManager repositoryManager, IRepositoryTabContainerViewModel repositoryTabContainerViewModel)
        {
            BookmarkManager = bookmarkManager;
            RepositoryManager = repositoryManager;
            RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
            NewFolderCommand = new RelayCommand(p => CreateFolder());
        }

        public IBookmarkManager BookmarkManager { get; }
        public IRepositoryManager RepositoryManager { get; }
        public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }

        public event EventHandler OnFolderCreated;

        public ICommand NewFolderCommand { get; }

        public bool IsOpen
        {
            get => _isOpen;
            set => this.RaiseAndSetIfChanged(ref _isOpen, value);
        }

        public bool IsPinned
        {
            get => _isPinned;
            set => this.RaiseAndSetIfChanged(ref _isPinned, value);
        }

        /// <summary>
        /// The tree's roots; while searching, the bookmarks whose name or path holds the text.
        /// </summary>
        public IEnumerable Items => string.IsNullOrWhiteSpace(SearchText)
            ? (IEnumerable)BookmarkManager.Bookmarks
            : BookmarkManager.Bookmarks.FlattenBookmarks().OfType<BookmarkNode>()
                .Where(b => Contains(b.Name, SearchText) || Contains(b.Path, SearchText)).ToList();

        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                // Items is computed from SearchText, so its change has to be announced here too;
                // RaiseAndSetIfChanged only reports SearchText itself.
                this.RaisePropertyChanged(nameof(Items));
            }
        }

        public BookmarkFolderNode SelectedFolder
        {
            get => _selectedFolder;
            private set => this.RaiseAndSetIfChanged(ref _selectedFolder, value);
        }

        public IEnumerable<BookmarkNode> SelectedRepos => _selectedRepos;

        public Task InitAsync()
        {
            // Loads only when the tree is empty, so a second InitAsync keeps the bookmarks already
            // in memory. Items is announced either way, and the returned task is already complete.
            if (BookmarkManager.Bookmarks.Count == 0)
                BookmarkManager.LoadBookmarks();
            this.RaisePropertyChanged(nameof(Items));
            return Task.CompletedTask;
        }

        public void UpdateSelection()
        {
            // The flattened tree is materialised once, so the bookmark scan and the folder scan
            // see the same snapshot. Several bookmarks can be selected, but only the first
            // selected folder in walk order becomes SelectedFolder, or null if none is selected.
            var all = AllNodes().ToList();
            _selectedRepos = all.OfType<BookmarkNode>().Where(n => n.IsSelected).ToList();
            SelectedFolder = all.OfType<BookmarkFolderNode>().FirstOrDefault(n => n.IsSelected);
            this.RaisePropertyChanged(nameof(SelectedRepos));
        }

        public void ClearSelection()
        {
            // Every node's flag is cleared first, so the UpdateSelection that follows yields an
            // empty SelectedRepos and a null SelectedFolder.
            foreach (var node in AllNodes())
                node.IsSelected = false;
            UpdateSelection();
        }

        public void OpenBookmark(BookmarkNode node)
        {
            if (node == null)
                return;
            // With a null tab container nothing opens, but the panel still closes when it is not
            // pinned.
            RepositoryTabContainerViewModel?.OpenRepoInTab(node);
            if (!IsPinned)
                IsOpen = false;
        }

        /// <summary>
        /// A folder cannot go into itself or into a folder below it.
        /// </summary>
        public bool CanMoveToFolder(TreeViewNode node, BookmarkFolderNode folder)
        {
            // For example, moving folder A onto its child A/B is refused because B has A as an
            // ancestor.
            return node != null && folder != null && !ReferenceEquals(node, folder) && !folder.HasAncestor(node);
        }

        public void AddNodeToFolder(TreeViewNode node, BookmarkFolderNode folder)
        {
            // A null target stands for the top level, so the move is handed to
            // RemoveNodeFromParent.
            if (folder == null)
            {
                RemoveNodeFromParent(node);
                return;
            }
            // Dropping a node on the folder it is already in does nothing and saves nothing.
            if (!CanMoveToFolder(node, folder) || ReferenceEquals(node.Parent, folder))
                return;
            // A top-level node sits in the roots collection, so it must leave the roots before
            // AddChild takes it.
            if (node.Parent == null)
                BookmarkManager.Bookmarks.Remove(node);
            folder.AddChild(node);
            // Expands the target so that the moved node shows.
            folder.IsExpanded = true;
            SaveAndRefresh();
        }

        /// <summary>
        /// Moves the node out of its folder to the top level.
        /// </summary>
        public void RemoveNodeFromParent(TreeViewNode node)
        {
            // A null node, or one already at the top level, returns without saving.
            if (node?.Parent == null)
                return;
            // The node is detached on both sides, from the child list and through its Parent
            // pointer, before it is added to the roots.
            node.Parent.Children.Remove(node);
            node.Parent = null;
            BookmarkManager.Bookmarks.Add(node);
            SaveAndRefresh();
        }

        public void FinishRename(TreeViewNode node, string name)
        {
            if (node == null)
                return;
            // A blank name keeps the old one, yet editing still ends and the tree is saved. For
            // example, "  Work " becomes "Work", while "   " leaves the name unchanged.
            if (!string.IsNullOrWhiteSpace(name))
                node.Name = name.Trim();
            node.IsEditing = false;
            SaveAndRefresh();
        }

        /// <summary>
        /// Bookmarks the repository at a dropped path, named after its folder.
        /// </summary>
        public void CreateNewBookmarkFromPath(string path)
        {
            // A path that is already bookmarked, or one the repository manager cannot resolve to a
            // repository, adds nothing.
            if (string.IsNullOrEmpty(path) || BookmarkManager.IsRepositoryBookmarked(path))
                return;
            var repo = RepositoryManager.GetRepositoryForPath(path);
            if (repo == null)
                return;
            var names = BookmarkManager.Bookmarks.FlattenBookmarks().Select(n => n.Name).ToList();
            // The name is the last path segment after trailing separators are stripped, so
            // "C:\src\app\" gives "app". CreateUniqueName is given every name in the tree, folders
            // included.
            BookmarkManager.AddBookmark(repo, BookmarkManager.CreateUniqueName(System.IO.Path.GetFileName(path.TrimEnd('\\', '/')), names), null);
            this.RaisePropertyChanged(nameof(Items));
        }

        private void CreateFolder()
        {
            var names = BookmarkManager.Bookmarks.FlattenBookmarks().Select(n => n.Name).ToList();
            // The selected folder is passed as the new folder's parent, which is null when no
            // folder is selected.
            var folder = BookmarkManager.CreateFolder(BookmarkManager.CreateUniqueName("New Folder", names), SelectedFolder);
            // Selection is cleared before the new folder is marked. SelectedFolder is then set
            // directly because UpdateSelection does not run again, and the folder starts in rename
            // mode.
            ClearSelection();
            folder.IsSelected = true;
            folder.IsEditing = true;
            SelectedFolder = folder;
            SaveAndRefresh();
            // Raised after saving, so a handler already finds the folder in Items.
            OnFolderCreated?.Invoke(this, EventArgs.Empty);
        }

        private void SaveAndRefresh()
        {
            BookmarkManager.SaveBookmarks();
            this.RaisePropertyChanged(nameof(Items));
        }

        private IEnumerable<TreeViewNode> AllNodes() => BookmarkManager.Bookmarks.FlattenBookmarks();

        /// <summary>
        /// Case-insensitive substring match under the current culture; a null name or path never
        /// matches.
        /// </summary>
        private static bool Contains(string text, string part) => text != null && text.IndexOf(part, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}
