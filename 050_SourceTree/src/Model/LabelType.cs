/*
 * Kinds of label, from branches and tags to bookmarks.
 */
namespace SourceTree.Model
{
    public enum LabelType
    {
        Branch,
        Tag,
        RemoteBranch,
        RemoteTag,
        Bookmark,
        None,
        PatchQueue,
        Other
    }
}
