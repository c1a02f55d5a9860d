/*
 * View model for the single-column file list. All of its behaviour comes from the abstract base
 * class.
 */
using System.ComponentModel;
using SourceTree.CustomActions;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.FileLists
{
    /// <summary>
    /// The type converter links this view model to FileListSingleColumnView through the generic
    /// view model to view converter.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<FileListSingleColumnViewModel, FileListSingleColumnView>))]
    public class FileListSingleColumnViewModel : AbstractFileListViewModel
    {
        /// <summary>
        /// The custom actions manager and the three flags go to the base unchanged.
        /// </summary>
        public FileListSingleColumnViewModel(
            ICustomActionsManager customActionsManager,
            bool perFileCheckBoxesEnabled,
            bool dvcsSupportsStaging,
            bool isDisplayingWorkingCopy,
            System.Reactive.Concurrency.IScheduler scheduler = null)
            : base(customActionsManager, perFileCheckBoxesEnabled, dvcsSupportsStaging, isDisplayingWorkingCopy, null)
        {
        }
    }
}
