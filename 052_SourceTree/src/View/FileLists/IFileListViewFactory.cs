using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists {
    /// <summary>
    /// Generates IFileListViewModel instances and is responsible for providing information about the widget.
    /// This class will be invoked whenever a IFileListViewModel instance is to be generated / regenerated, , for
    /// example when switching the File list view between Standard and Tree layout.
    /// </summary>
    public interface IFileListViewFactory {
        FileListUiOption FileListUiOption { get; }
        /// <summary>
        /// supportsStaging reports what the container allows, while enableStaging turns staging on
        /// for this list.
        /// </summary>
        IFileListViewModel GenerateViewModel(bool enableStaging, bool supportsStaging, bool isWorkingCopy);
    }
}
