using System.Collections.ObjectModel;
using Atlassian.Utilities.Attributes;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists {
    /// <summary>
    /// Handles the management of IFileListViewFactory subclasses in order to generate
    /// IFileListViewModel objects that can work with a generated IFileListView.
    /// </summary>
    [ExperimentalApi]
    public interface IFileListViewManager {

        /// <summary>
        /// List of IFileListViewFactory classes that can be generated given a selected index.
        /// </summary>
        ObservableCollection<FileListUiOption> AvailableViewUiOptions { get; }

        /// <summary>
        /// Finds the factory for a given layout option.
        /// </summary>
        IFileListViewFactory GetFileListViewFactory(FileListUiOption fileListUiOption);
        /// <summary>
        /// The index refers to a position in AvailableViewUiOptions.
        /// </summary>
        IFileListViewFactory GetFileListViewFactory(int index);

        /// <summary>
        /// The new list gets the container it lives in as its parent.
        /// </summary>
        IFileListViewModel GenerateViewModel(FileListUiOption fileListUiOption, IFileListContainerViewModel parentFileListContainerViewModel);

        /// <summary>
        /// Turns an index in AvailableViewUiOptions back into the option found there.
        /// </summary>
        FileListUiOption GetFileListUiOption(int index);
    }
}
