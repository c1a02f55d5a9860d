using ReactiveUI;
using SourceTree.Model;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// One open repository tab: its views (file status, log, search, stash), its dialog stack and the
    /// actions the menus, toolbar and sidebar start on it.
    /// </summary>
    public partial class RepoTabViewModel : ReactiveObject, IRepoTabViewModel
    {
        public RepoTabViewModel(Repository repo, RepositoryTabContainerViewModel container)
        {
            Repo = repo;
            Container = container;
        }

        public Repository Repo { get; }

        public RepositoryTabContainerViewModel Container { get; }
    }
}
