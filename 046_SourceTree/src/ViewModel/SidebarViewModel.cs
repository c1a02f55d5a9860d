using ReactiveUI;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The repository sidebar: branches, tags, remotes, stashes, submodules, subtrees and the plug-ins'
    /// roots, with the commands its context menus start on the current tab.
    /// </summary>
    public class SidebarViewModel : ReactiveObject
    {
    }
}
