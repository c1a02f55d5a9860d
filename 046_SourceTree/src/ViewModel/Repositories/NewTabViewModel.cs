using System;
using ReactiveUI;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The new-tab page: open a local repository, browse remote ones, clone, add or create.
    /// </summary>
    public class NewTabViewModel : ReactiveObject, IBaseTabViewModel
    {
        // Scaffold while the page is written.
        public string TabTitle { get; set; }
        public string RepositoryTooltip { get; set; }
        public string TabIcon => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
        public bool Equals(string other) => throw new NotImplementedException();
    }
}
