/*
 * Pairs a remote host authentication manager with the scheme it handles, for display as a UI
 * choice.
 */
namespace SourceTree.Model
{
    using SourceTree.Accounts;

    using Web;

    public class AuthenticationUiOption : IAuthenticationUIOption
    {
        public AuthenticationUiOption(IRemoteHostAuthenticationManager remoteHostAuthenticationManager)
        {
            this.RemoteHostAuthenticationManager = remoteHostAuthenticationManager;
        }

        /// <summary>
        /// This reads through to the manager on each access, so a null manager fails here rather
        /// than in the constructor.
        /// </summary>
        public IAuthenticationScheme AuthenticationScheme => this.RemoteHostAuthenticationManager.AuthenticationScheme;

        public IRemoteHostAuthenticationManager RemoteHostAuthenticationManager { get; }
    }
}
