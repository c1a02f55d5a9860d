namespace SourceTree.Model.Conflicts
{
    /// <summary>
    /// A path with conflicting stages in the index.
    /// </summary>
    public class Conflict
    {
    }
}
