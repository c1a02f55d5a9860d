/*
 * Kinds of diff source: file status, commits, ranges and stashes.
 */
namespace SourceTree.Model
{
    public enum DiffType
    {
        FileStatus,
        SingleNonMergeCommit,
        MergeCommit,
        CommitRange,
        Stash
    }
}
