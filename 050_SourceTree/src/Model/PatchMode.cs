/*
 * Where a patch goes: index, working copy or commit.
 */
namespace SourceTree.Model
{
    public enum PatchMode
    {
        ApplyToIndex,
        ApplyToWorkingCopy,
        ApplyAsCommit
    }
}
