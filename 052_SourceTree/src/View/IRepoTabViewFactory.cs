/*
 * Declares an experimental factory that builds the view model for a repository tab, and the dialog
 * view model for a flow container in a given flow mode.
 */
using System;
using Atlassian.Utilities.Attributes;
using SourceTree.Model;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;
using ReactiveUI;
using SourceTree.ViewModel.Flow;

namespace SourceTree.View {
    [ExperimentalApi]
    public interface IRepoTabViewFactory {
        /// <summary>
        /// Leaving out tabName passes null.
        /// </summary>
        IRepoTabViewModel GenerateViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, string tabName = null);
        /// <summary>
        /// The completion action is given the dialog view model and an int.
        /// </summary>
        AbstractDialogViewModel GenerateFlowContainerDialogViewModel(Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel, FlowMode mode, Action<AbstractDialogViewModel, int> completionAction);
    }
}
