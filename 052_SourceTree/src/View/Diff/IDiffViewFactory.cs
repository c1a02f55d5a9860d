using SourceTree.Model;
using SourceTree.ViewModel;
using ReactiveUI;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Diff {
    /// <summary>
    /// Classes that implement IDiffViewFactory are responsible generating the correct IDiffViewModel
    /// that corresponds to the class of an instance of IDiffView 
    /// </summary>
    public interface IDiffViewFactory {
        /// <summary>
        /// modifiable and reversible are given when the view model is created and match the
        /// IsModifiable and IsReversible flags on IDiffViewModel.
        /// </summary>
        IDiffViewModel GenerateViewModel(Repository repository, bool modifiable, bool reversible, IRepositoryTabContainerViewModel repositoryTabContainerViewModel);
    }
}
