using System.Collections.Generic;
using System.Collections.ObjectModel;
using Atlassian.Utilities.Attributes;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Container {
    /// <summary>
    /// Handles the management of IFileListContainerViewFactory subclasses in order to generate
    /// IFileListContainerViewModel objects that can work with a generated IFileListContainerView.
    /// </summary>
    [ExperimentalApi]
    public interface IFileListContainerViewManager {
        /// <summary>
        /// List of IFileListContainerViewFactory classes that can be generated given a selected index.
        /// </summary>
        ObservableCollection<FileListContainerUiOption> AvailableViewUiOptions { get; }

        /// <summary>
        /// The container option picks the factory, and the file list option is passed on to shape
        /// the inner list.
        /// </summary>
        IFileListContainerViewModel GenerateViewModel(FileListContainerUiOption fileListContainerUiOption, FileListUiOption fileListUiOption, AbstractChangeSetViewModel parentChangeSetViewModel, Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel);

        /// <summary>
        /// Takes the repository as well as the option, so the factory chosen can depend on the
        /// repository.
        /// </summary>
        IFileListContainerViewFactory GetFileListViewFactory(FileListContainerUiOption fileListContainerUiOption, Repository repository);
        /// <summary>
        /// The index refers to a position in AvailableViewUiOptions.
        /// </summary>
        IFileListContainerViewFactory GetFileListViewFactory(int index);
        /// <summary>
        /// Turns an index in AvailableViewUiOptions back into the option found there.
        /// </summary>
        FileListContainerUiOption GetFileListContainerUiOption(int index);
    }
}
