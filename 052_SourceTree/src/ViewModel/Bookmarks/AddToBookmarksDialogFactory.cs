/*
 * Builds the add-to-bookmarks dialog by pairing a new AddToBookmarksWindow with a view model. The
 * view model is given the tab keys that are not yet bookmarked, along with the bookmark,
 * configuration and repository managers. Those managers are MEF imports marked AllowDefault, so
 * they stay null when no export is available.
 */
using System.ComponentModel.Composition;
using System.Interfaces;
using System.Linq;
using System.Windows;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Instances;
using SourceTree.Repositories;
using SourceTree.Utils;
using SourceTree.View.Bookmarks;

namespace SourceTree.ViewModel.Bookmarks {
    [Export("AddToBookmarksDialogFactory", typeof(IDialogFactory))]
    public class AddToBookmarksDialogFactory : DialogFactoryAbstract {
        #region Declarations

        #endregion

        #region Imports

        [Import(AllowDefault = true)] public IBookmarkManager BookmarkManager { get; private set; }
        [Import(AllowDefault = true)] public IConfigurationManager ConfigurationManager { get; private set; }
        [Import(AllowDefault = true)] public IRepositoryManager RepositoryManager { get; private set; }

        #endregion

        protected override Window CreateView() => new AddToBookmarksWindow();

        protected override object CreateViewModel() {
            // Keeps only the keys of RepositoriesInTabs that the bookmark manager does not report
            // as bookmarked; for example, tabs A and B with A already bookmarked give [B].
            var importRepositories = RepositoryManager.RepositoriesInTabs.Select(a => a.Key).Where(path => !BookmarkManager.IsRepositoryBookmarked(path)).ToList();
            return new AddToBookmarksWindowViewModel(importRepositories, BookmarkManager, RepositoryManager, ConfigurationManager);
        }
    }
}
