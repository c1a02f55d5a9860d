/*
 * Tests the bookmark manager composed from its own assembly and the default configuration manager,
 * with the data folder moved to a temporary directory owned by the test instance. Each Compose
 * call builds a new container, so a second call loads the file the first one saved, as after a
 * restart.
 */
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Model;
using Xunit;

namespace SourceTree.Tests.Bookmarks
{
    public class BookmarkManagerTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _dataFolder = Directory.CreateTempSubdirectory("stbookmarks").FullName;

        /// <summary>
        /// The bookmark manager as the program composes it, saving in a data folder of the test's own.
        /// </summary>
        private IBookmarkManager Compose()
        {
            var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(DefaultBookmarkManager).Assembly),
                new TypeCatalog(typeof(DefaultConfigurationManager))));
            ((DefaultConfigurationManager)container.GetExportedValue<IConfigurationManager>()).ApplicationDataFolder = _dataFolder;
            return container.GetExportedValue<IBookmarkManager>();
        }

        /// <summary>
        /// The path depends only on the name, so Repo("app").Path matches a bookmark made from an
        /// earlier Repo("app").
        /// </summary>
        private static Repository Repo(string name) => new Repository { Name = name, Path = Path.Combine(Path.GetTempPath(), name) };

        [Fact]
        public void Bookmarks_are_added_renamed_moved_and_removed_and_come_back_after_a_restart()
        {
            var manager = Compose();
            manager.AddBookmark(Repo("app"), "app", null);
            // The folder path creates Work with a Tools subfolder, and lib is placed in Tools.
            manager.AddBookmark(Repo("lib"), "lib", "/Work/Tools");
            var app = manager.Bookmarks.OfType<BookmarkNode>().Single();
            var work = manager.Bookmarks.OfType<BookmarkFolderNode>().Single();

            // The rename happens between IsEditing true and false, as it would from the tree.
            app.IsEditing = true;
            app.Name = "application";
            app.IsEditing = false;
            // Moves app from the top level into Work.
            manager.Bookmarks.Remove(app);
            work.AddChild(app);
            var tools = work.Children.OfType<BookmarkFolderNode>().Single();
            // Emptying Tools removes lib, so after the reload lib is not bookmarked and Tools is
            // empty.
            tools.Children.Clear();
            manager.SaveBookmarks();

            var reloaded = Compose();
            reloaded.LoadBookmarks();
            var folder = Assert.IsType<BookmarkFolderNode>(Assert.Single(reloaded.Bookmarks));
            Assert.Equal("Work", folder.Name);
            var moved = folder.Children.OfType<BookmarkNode>().Single();
            Assert.Equal(("application", Repo("app").Path), (moved.Name, moved.Path));
            Assert.Same(folder, moved.Parent);
            Assert.Empty(folder.Children.OfType<BookmarkFolderNode>().Single(f => f.Name == "Tools").Children);
            Assert.True(reloaded.IsRepositoryBookmarked(Repo("app").Path));
            Assert.False(reloaded.IsRepositoryBookmarked(Repo("lib").Path));
        }

        [Fact]
        public void A_rename_is_saved_when_editing_ends()
        {
            var manager = Compose();
            manager.AddBookmark(Repo("app"), "app", null);
            var node = manager.Bookmarks.OfType<BookmarkNode>().Single();
            node.IsEditing = true;
            node.Name = "renamed";
            node.IsEditing = false;

            // Nothing calls SaveBookmarks, so the new name a fresh composition loads was saved
            // when editing ended.
            Assert.Equal("renamed", Compose().LoadBookmarks().Single().Name);
        }

        [Fact]
        public void Folder_paths_reuse_existing_folders_and_root_names_the_top_level()
        {
            var manager = Compose();
            manager.AddBookmark(Repo("a"), "a", "/Work");
            // The doubled slash reaches the same Tools folder that "/Work/Tools" does, and "/Work"
            // reuses the Work made just above.
            manager.AddBookmark(Repo("b"), "b", "//Work/Tools");
            manager.AddBookmark(Repo("c"), "c", "/Work/Tools");
            // The root label and the empty string both place the bookmark at the top level.
            manager.AddBookmark(Repo("d"), "d", Localisation.Labels.RootFolder);
            manager.AddBookmark(Repo("e"), "e", "");

            var work = Assert.Single(manager.Bookmarks.OfType<BookmarkFolderNode>());
            var tools = Assert.Single(work.Children.OfType<BookmarkFolderNode>());
            Assert.Equal(new[] { "b", "c" }, tools.Children.Select(n => n.Name));
            Assert.Equal(new[] { "d", "e" }, manager.Bookmarks.OfType<BookmarkNode>().Select(n => n.Name));
        }

        [Fact]
        public void Unique_names_take_the_first_free_number()
        {
            var manager = Compose();
            Assert.Equal("app", manager.CreateUniqueName("app", new[] { "lib" }));
            // "App" takes the bare name despite the different case and "app 2" takes 2, so the
            // first free name is "app 3".
            Assert.Equal("app 3", manager.CreateUniqueName("app", new[] { "App", "app 2" }));
        }

        [Fact]
        public void A_missing_or_damaged_file_loads_no_bookmarks()
        {
            var manager = Compose();
            Assert.Empty(manager.LoadBookmarks());
            // Malformed XML in bookmarks.xml yields an empty list instead of an exception.
            File.WriteAllText(Path.Combine(_dataFolder, "bookmarks.xml"), "<ArrayOfTreeViewNode><broken");
            Assert.Empty(manager.LoadBookmarks());
        }
    }
}
