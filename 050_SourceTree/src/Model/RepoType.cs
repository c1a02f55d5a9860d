/*
 * Git through GitMercurial are 0 to 3; None is 255.
 */
namespace SourceTree.Model
{
    public enum RepoType
    {
        Git,
        Mercurial,
        Subversion,
        GitMercurial,
        None = 255,
        Auto_Detect = 4,
        TreeConflict = 5
    }
}
