/*
 * A UI-selectable authentication choice: a scheme with its manager.
 */
namespace SourceTree.Model
{
    using SourceTree.Accounts;
    using SourceTree.Web;

    public interface IAuthenticationUIOption
    {
        IAuthenticationScheme AuthenticationScheme { get; }

        IRemoteHostAuthenticationManager RemoteHostAuthenticationManager { get; }
    }
}
