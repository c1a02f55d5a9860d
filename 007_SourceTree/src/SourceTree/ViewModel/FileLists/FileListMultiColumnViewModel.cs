/*
 * Holds the multi-column file list state and adds no behaviour beyond its base class. The
 * TypeConverter attribute pairs it with FileListMultiColumnView so the view can be produced from
 * this view model.
 */
using System.ComponentModel;
using System.Reactive.Concurrency;
using SourceTree.CustomActions;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.FileLists
{
    [TypeConverter(typeof(ViewModelToViewConverter<FileListMultiColumnViewModel, FileListMultiColumnView>))]
    public class FileListMultiColumnViewModel : AbstractFileListViewModel
    {
        public FileListMultiColumnViewModel(ICustomActionsManager customActionsManager,
            bool perFileCheckBoxesEnabled,
            bool dvcsSupportsStaging,
            bool isDisplayingWorkingCopy)
            : base(customActionsManager, perFileCheckBoxesEnabled, dvcsSupportsStaging, isDisplayingWorkingCopy, null)
        {
        }
    }
}
