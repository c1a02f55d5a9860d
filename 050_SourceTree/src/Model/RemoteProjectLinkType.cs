/*
 * None is -1; values skip 2, and Stash is 3.
 */
namespace SourceTree.Model
{
    public enum RemoteProjectLinkType
    {
        None = -1,

        GitHub = 0,

        Bitbucket = 1,

        Stash = 3
    }
}
