/*
 * Declares how change-set view models of a requested type are built for a repository within a
 * repository tab container.
 */
using Atlassian.Utilities.Attributes;
using SourceTree.Model;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.ChangeSets {
    /// <summary>
    /// Manages the generation of IChangeSetViewModel instances.
    /// </summary>
    public interface IChangeSetViewManager {

        /// <summary>
        /// Callers that leave out ignoreCache pass false.
        /// </summary>
        T GenerateViewModel<T>(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, bool ignoreCache = false) where T : IChangeSetViewModel;

        /// <summary>
        /// This overload has no cache flag; instead it takes whether to refresh right away and a
        /// file status filter.
        /// </summary>
        T GenerateViewModel<T>(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, bool refreshImmediately, FileStatus fileStatusFilter) where T : IChangeSetViewModel;
    }
}
