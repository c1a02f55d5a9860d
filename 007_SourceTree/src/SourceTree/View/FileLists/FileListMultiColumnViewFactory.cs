/*
 * Exported through MEF as one of the file list view factories. It describes the multi-column flat
 * list option (index 1, this factory's type, a localised label and an icon resource path). It also
 * builds a FileListMultiColumnViewModel that receives the imported custom actions manager.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using SourceTree.CustomActions;
using SourceTree.Localisation;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.FileLists;
using static System.Require;

namespace SourceTree.View.FileLists
{
    [Export(typeof(IFileListViewFactory))]
    public class FileListMultiColumnViewFactory : IFileListViewFactory
    {
        private const int Index = 1;
        private const string IconPath = "/SourceTree.UI.Theme.Wpf;Component/Icons/Chrome/flat_list_multi.tiff";
        private readonly Type type = typeof(FileListMultiColumnViewFactory);

        [ImportingConstructor]
        public FileListMultiColumnViewFactory(ICustomActionsManager customActionsManager)
        {
            // The lambda lets the helper name the parameter in its report, so a null manager is
            // rejected at construction.
            ArgumentNotNull<ICustomActionsManager>(()=>customActionsManager);
            CustomActionsManager = customActionsManager;
        }

        public ICustomActionsManager CustomActionsManager { get; }

        /// <summary>
        /// A new option instance is created on every read.
        /// </summary>
        public FileListUiOption FileListUiOption => new FileListUiOption(Index, type, Labels.FlatListMultiple, IconPath);

        public IFileListViewModel GenerateViewModel(bool enableStaging, bool supportsStaging, bool isWorkingCopy)
        {
            // Arguments map by position: enableStaging becomes perFileCheckBoxesEnabled,
            // supportsStaging becomes dvcsSupportsStaging and isWorkingCopy becomes
            // isDisplayingWorkingCopy.
            return new FileListMultiColumnViewModel(CustomActionsManager, enableStaging, supportsStaging, isWorkingCopy);
        }
    }
}
