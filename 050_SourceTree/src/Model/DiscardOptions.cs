/*
 * Values start at 1, so default(DiscardOptions) matches no member.
 */
namespace SourceTree.Model
{
    public enum DiscardOptions
    {
        AllChanges = 1,
        WorkingCopyOnly = 2,
        Tracked = 3
    }
}
