/*
 * Implicit values run from Matching = 0 to 5, so default(PushBranchDefaultOption) is Matching.
 */
namespace SourceTree.Repo
{
    public enum PushBranchDefaultOption
    {
        Matching,
        Upstream,
        Current,
        Simple,
        Nothing,
        ConvertNothingToMatching
    }
}
