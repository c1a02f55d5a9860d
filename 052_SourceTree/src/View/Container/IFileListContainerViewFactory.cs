using ReactiveUI;
using SourceTree.Model;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Container {
    /// <summary>
    /// Generates IFileListContainerViewModel instances and is responsible for providing information about the widget.
    /// This class will be invoked whenever a IFileListContainerViewModel instance is to be generated / regenerated, for
    /// example when switching the File list view between Standard and Tree layout.
    /// </summary>
    public interface IFileListContainerViewFactory {
        /// <summary>
        /// Tells which container layout this factory produces, so a manager can pick a factory by
        /// option.
        /// </summary>
        FileListContainerUiOption FileListContainerUiOption { get; }
        /// <summary>
        /// Reports whether containers made by this factory allow staging.
        /// </summary>
        bool SupportsStaging { get; }
        IFileListContainerViewModel GenerateViewModel(AbstractChangeSetViewModel parentChangeSetViewModel, Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, FileLists.FileListUiOption fileListUiOption);
    }
}
