/*
 * Lists the kinds of node the sidebar can show, from branches, remotes and tags to stashes,
 * submodules, history and search.
 */
namespace SourceTree.Model {
    public enum SidebarNodeType {
        FileStatus,
        Branch,
        CurrentBranch,
        Remote,
        RemoteBranch,
        Folder,
        Tag,
        Stash,
        Submodule,
        Bookmark,
        CurrentBookmark,
        Subtree,
        Extension,
        History,
        Search
    }
}
