/*
 * A MEF-exported factory for the single-column file list. It builds the option shown to the user
 * and creates the matching view model, passing in the imported custom actions manager.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using SourceTree.CustomActions;
using SourceTree.Localisation;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists
{
    [Export(typeof(IFileListViewFactory))]
    public class FileListSingleColumnViewFactory : IFileListViewFactory
    {
        private const int Index = 0;
        private const string IconPath = "/SourceTree.UI.Theme.Wpf;Component/Icons/Chrome/flat_list_single.tiff";

        private readonly Type type = typeof(FileListSingleColumnViewFactory);

        [ImportingConstructor]
        public FileListSingleColumnViewFactory(ICustomActionsManager customActionsManager)
        {
            // The manager is checked before it is stored, since every generated view model
            // receives it.
            Require.ArgumentNotNull(() => customActionsManager);
            CustomActionsManager = customActionsManager;
        }

        public ICustomActionsManager CustomActionsManager { get; }

        public FileListUiOption FileListUiOption
        {
            get
            {
                // Each read builds a new option object from the factory type, label and icon.
                return new FileListUiOption(0, type, Labels.FlatListSingle, IconPath);
            }

        }

        public IFileListViewModel GenerateViewModel(bool enableStaging, bool supportsStaging, bool isWorkingCopy)
        {
            // enableStaging becomes the view model's per-file checkbox switch, and supportsStaging
            // and isWorkingCopy become its staging and working-copy flags.
            return new FileListSingleColumnViewModel(CustomActionsManager, enableStaging, supportsStaging, isWorkingCopy);
        }
    }
}
