/*
 * Members take implicit values True = 0 through Unset = 3, so default(AutoCrlfOption) is True.
 */
namespace SourceTree.Repo
{
    public enum AutoCrlfOption
    {
        True,
        False,
        Input,
        Unset
    }
}
