namespace SourceTree.Api.Host.Identity
{
    /// <summary>
    /// A host instance that identifies the user (see IIdentityHost).
    /// </summary>
    public interface IIdentityHostInstance : IHostInstance
    {
    }
}
