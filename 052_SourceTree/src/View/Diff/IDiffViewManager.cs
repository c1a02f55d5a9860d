using SourceTree.Model;
using SourceTree.ViewModel;
using ReactiveUI;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Diff {
    /// <summary>
    /// Classes that implement IDiffViewManager are responsible for generating the correct
    /// IDiffViewModel given the generated instance type of IDiffView that has been created.
    /// </summary>
    public interface IDiffViewManager {
        /// <summary>
        /// Has the same signature as the factory method, so callers can create diffs without
        /// picking a factory.
        /// </summary>
        IDiffViewModel GenerateViewModel(Repository repository, bool modifiable, bool reversible, IRepositoryTabContainerViewModel repositoryTabContainerViewModel);
    }
}
