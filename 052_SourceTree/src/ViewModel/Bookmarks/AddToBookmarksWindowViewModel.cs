/*
 * Drives the add-to-bookmarks window. The constructor removes duplicate paths, sorts them, and
 * builds one checked entry per path with the root folder and a free name. It then wires Confirm to
 * be enabled only while every checked entry is error-free, reads the OfferToCreateBookmarks
 * setting, and fills the folder list. Confirm bookmarks each checked entry whose path resolves to
 * a repository, saves the setting, and sets DialogResult to true; Cancel sets it to false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ReactiveUI;
using ReactiveUI.Legacy;
using SourceTree.Bookmarks;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Bookmarks {
    public class AddToBookmarksWindowViewModel : Model.ValidatableReactiveBaseModel {
        #region Declarations

        private bool? _dialogResult;
        private ObservableCollection<string> _bookmarkFolders;
        private bool _offerToCreateBookmarks;
        
        #endregion

        #region Commands

        public bool? DialogResult {
            get { return _dialogResult; }
            set {
                this.RaiseAndSetIfChanged(ref _dialogResult, value);
            }
        }
        
        public ICommand ConfirmCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

        #endregion

        #region Properties
        
        public bool OfferToCreateBookmarks {
            get { return _offerToCreateBookmarks; }
            set {
                this.RaiseAndSetIfChanged(ref _offerToCreateBookmarks, value);
            }
        }
        
        /// <summary>
        /// ChangeTrackingEnabled makes ItemChanged fire when a property of an entry changes, which
        /// is what re-evaluates ConfirmCommand's can-execute.
        /// </summary>
        public ReactiveList<AddToBookmarksEntry> RepoList { get; } = new ReactiveList<AddToBookmarksEntry> { ChangeTrackingEnabled = true };
        
        public ObservableCollection<string> BookmarkFolders { get; } = new ObservableCollection<string>();
        public IBookmarkManager BookmarkManager { get; private set; }
        public IRepositoryManager RepositoryManager { get; private set; }
        public IConfigurationManager ConfigurationManager { get; }

        #endregion

        public AddToBookmarksWindowViewModel(IEnumerable<string> repoPaths, IBookmarkManager bookmarkManager, IRepositoryManager repositoryManager, IConfigurationManager configurationManager) {
            Require.ArgumentNotNull(() => bookmarkManager);

            BookmarkManager = bookmarkManager;

            Require.ArgumentNotNull(() => repositoryManager);

            RepositoryManager = repositoryManager;
            
            Require.ArgumentNotNull(() => configurationManager);

            ConfigurationManager = configurationManager;

            // Remove duplicates
            var list = repoPaths.GroupBy(i => i).Select(i => i.Key).OrderBy(i => i);

            // Paths arrive grouped and ordered, so ["b", "a", "b"] yields entries for "a" then
            // "b".
            foreach (var path in list) {
                var repoNameBase = path.LastPathComponent();

                // If the last path component is already a top-level bookmark name,
                // CreateUniqueName is given all existing names to produce an alternative;
                // otherwise the component is used as is.
                var entry = new AddToBookmarksEntry(BookmarkManager) {
                    Path = path,
                    BookmarkFolder = Labels.RootFolder,
                    BookmarkName = !BookmarkManager.Bookmarks.Select(a => a.Name).Contains(repoNameBase)
                        ? repoNameBase
                        : BookmarkManager.CreateUniqueName(repoNameBase, BookmarkManager.Bookmarks.Select(a => a.Name).ToList()),
                    Create = true
                };

                RepoList.Add(entry);
            }

            // Confirm runs synchronously inside FromAsync, which then returns a completed task.
            ConfirmCommand = ReactiveCommand.CreateFromObservable(() => Observable.FromAsync(_ => {
                Confirm();
                return Task.CompletedTask;
            }), RepoList.ItemChanged.Select(_ => RepoList.Where(x => x.Create).All(b => !b.HasErrors))
                .StartWith(RepoList.Where(x => x.Create).All(a => !a.HasErrors)), RxApp.MainThreadScheduler);
            // A null can-execute leaves Cancel always enabled.
            CancelCommand = ReactiveCommand.Create(Cancel, null, RxApp.MainThreadScheduler);
            
            // true is passed as the default value for this setting.
            OfferToCreateBookmarks = ConfigurationManager.GetSettingValue("OfferToCreateBookmarks", true);

            RefreshBookmarkList();
        }

        /// <summary>
        /// The list always starts with the root label and is followed by the slash-prefixed folder
        /// paths found by RecurseBookmarks.
        /// </summary>
        private void RefreshBookmarkList() {
            BookmarkFolders.Clear();
            BookmarkFolders.Add(Labels.RootFolder);

            // Recurse the folders
            foreach (var n in BookmarkManager.Bookmarks)
                RecurseBookmarks("/", n);
        }

        /// <summary>
        /// Only non-leaf nodes are added, and their children are visited with the extended prefix.
        /// For example, folder Work containing folder Client and one bookmark gives "/Work" and
        /// "/Work/Client".
        /// </summary>
        private void RecurseBookmarks(string prefix, TreeViewNode n) {
            if (!n.IsLeaf) {
                var pathname = prefix + n.Name;

                BookmarkFolders.Add(pathname);

                var newprefix = $"{prefix}{n.Name}/";

                // Recurse into folders
                foreach (var child in n.Children)
                    RecurseBookmarks(newprefix, child);
            }
        }
        
        private void Cancel() {
            DialogResult = false;
        }

        /// <summary>
        /// An entry whose path yields no repository is skipped without notice, and the setting is
        /// still saved even if nothing was added.
        /// </summary>
        private void Confirm() {
            foreach (var i in RepoList.Where(a => a.Create)) {
                var repo = RepositoryManager.GetRepositoryForPath(i.Path);

                if (repo != null)
                    BookmarkManager.AddBookmark(repo, i.BookmarkName, i.BookmarkFolder);
            }

            ConfigurationManager.SetSettingValue("OfferToCreateBookmarks", OfferToCreateBookmarks);
            ConfigurationManager.SaveSettings();

            DialogResult = true;
        }
    }
}
