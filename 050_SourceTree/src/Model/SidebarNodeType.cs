/*
 * Kinds of node that can appear in the sidebar, with Unknown declared last.
 */
namespace SourceTree.Model
{
    public enum SidebarNodeType
    {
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
        SidebarSubRepoRoot,
        SubRepoCategory,
        Unknown
    }
}
