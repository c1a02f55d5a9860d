/*
 * Picks the diff view implementation for the application. MEF supplies every exported
 * IDiffViewFactory, and the manager hands view model creation to the first one. If no factory is
 * available, it logs an error and returns null instead of throwing, so callers must handle a null
 * view model.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Diff
{
    [Export(typeof(IDiffViewManager))]
    public class DiffViewManager : IDiffViewManager
    {
        public IEnumerable<IDiffViewFactory> DiffViewFactories { get; private set; }

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DiffViewManager));

        [ImportingConstructor]
        public DiffViewManager([ImportMany(typeof(IDiffViewFactory))]IEnumerable<IDiffViewFactory> diffViewFactories)
        {
            DiffViewFactories = diffViewFactories;
        }

        public IDiffViewModel GenerateViewModel(Repository repository, bool modifiable, bool reversible, IRepositoryTabContainerViewModel repositoryTabContainerViewModel)
        {
            var diffViewFactory = GetDiffViewFactory();
            if (diffViewFactory == null)
            {
                Logger.LogError("Unable to find IDiffViewFactory to generateViewModel from");
                return null;
            }
            return diffViewFactory.GenerateViewModel(repository, modifiable, reversible, repositoryTabContainerViewModel);
        }

        public IDiffViewFactory GetDiffViewFactory()
        {
            // Nothing here orders the imported factories, so when there are several exports the
            // choice depends on the sequence MEF supplies them in.
            return DiffViewFactories == null
                ? null
                : DiffViewFactories.FirstOrDefault();
        }
    }
}
