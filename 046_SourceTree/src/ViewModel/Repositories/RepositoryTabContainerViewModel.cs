using System.ComponentModel.Composition;
using ReactiveUI;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The program's repository tabs: the one container the main window, AppRoot and the dialogs share.
    /// </summary>
    [Export(typeof(IRepositoryTabContainerViewModel))]
    public partial class RepositoryTabContainerViewModel : ReactiveObject, IRepositoryTabContainerViewModel
    {
    }
}
