namespace SourceTree.Model
{
    /// <summary>
    /// Marks an account kept only as a stored secret for a URL, outside any host.
    /// </summary>
    public interface ISimpleAccount : IAccount
    {
    }
}
