/*
 * Soft, Mixed and Hard take implicit values 0, 1 and 2; the default is Soft.
 */
namespace SourceTree.Repo
{
    public enum ResetMode
    {
        Soft,
        Mixed,
        Hard
    }
}
