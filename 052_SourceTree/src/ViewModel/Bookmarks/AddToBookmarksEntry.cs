/*
 * Holds one row of the add-to-bookmarks dialog: a path, the bookmark name and folder to use, and a
 * Create flag. The constructor registers validation rules that reject empty values and a name
 * already used by an existing bookmark. Each validated setter raises change notification and then
 * re-runs only its own rule, so errors update per field. Create has no rule and only selects
 * whether the row takes part.
 */
using MvvmValidation;
using SourceTree.Bookmarks;
using ReactiveUI;
using System.Linq;

namespace SourceTree.ViewModel.Bookmarks {
    public class AddToBookmarksEntry : Model.ValidatableReactiveBaseModel {
        #region Declarations

        private bool _create;
        private string _path;
        private string _bookmarkName;
        private string _bookmarkFolder;

        #endregion

        #region Imports

        private IBookmarkManager BookmarkManager { get; }

        #endregion

        public AddToBookmarksEntry(IBookmarkManager bookmarkManager) {
            BookmarkManager = bookmarkManager;

            // Duplicate names are checked only against the names of the top-level nodes in
            // Bookmarks, using exact string equality; entries nested inside folders and other rows
            // of the same dialog are not compared.
            Validator.AddRule(nameof(BookmarkName),
                nameof(BookmarkName),
                () => {
                    if (string.IsNullOrEmpty(BookmarkName))
                        return RuleResult.Invalid("Bookmark name can't be empty.");

                    return bookmarkManager.Bookmarks.Select(a => a.Name).Contains(BookmarkName)
                        ? RuleResult.Invalid("There is same bookmark name.")
                        : RuleResult.Valid();
                });

            Validator.AddRule(nameof(BookmarkFolder),
                nameof(BookmarkFolder),
                () =>
                    string.IsNullOrEmpty(BookmarkFolder)
                        ? RuleResult.Invalid("Bookmark folder's name can't be empty.")
                        : RuleResult.Valid());

            Validator.AddRule(nameof(Path),
                nameof(Path),
                () =>
                    string.IsNullOrEmpty(Path)
                        ? RuleResult.Invalid("Path can't be empty.")
                        : RuleResult.Valid());
        }

        #region Properties

        /// <summary>
        /// Rows with Create false are skipped by the window's Confirm and are ignored when deciding
        /// whether Confirm is enabled.
        /// </summary>
        public bool Create {
            get { return _create; }
            set { this.RaiseAndSetIfChanged(ref _create, value); }
        }
        
        public string Path {
            get { return _path; }
            set {
                this.RaiseAndSetIfChanged(ref _path, value);

                // Validate runs even when RaiseAndSetIfChanged saw no change, so setting a value
                // in an object initializer validates the row straight away.
                Validator.Validate(nameof(Path));
            }
        }

        public string BookmarkName {
            get { return _bookmarkName; }
            set {
                this.RaiseAndSetIfChanged(ref _bookmarkName, value);

                Validator.Validate(nameof(BookmarkName));
            }
        }

        public string BookmarkFolder {
            get { return _bookmarkFolder; }
            set {
                this.RaiseAndSetIfChanged(ref _bookmarkFolder, value);

                Validator.Validate(nameof(BookmarkFolder));
            }
        }

        #endregion
    }
}
