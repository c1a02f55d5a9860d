using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Web;

namespace Sourcetree.Api.Account.APIToken
{
    /// <summary>
    /// An API token sent with the account e-mail as basic authentication.
    /// </summary>
    public class APITokenAuthenticationScheme : IAuthenticationScheme
    {
        public string Name => "APIToken";

        public string Description => Labels.APIToken;

        public string HeaderValuePrefix => "Basic";

        public bool UsernameIsRequired => true;

        public bool IsAppPasswordSupported { get; set; }

        public IUserCredentials NewCredentials(string username)
        {
            return new APITokenCredentials(username);
        }

        /// <summary>
        /// The scheme has no state, so every instance is equal.
        /// </summary>
        public override bool Equals(object obj) => obj is APITokenAuthenticationScheme;

        public override int GetHashCode() => typeof(APITokenAuthenticationScheme).GetHashCode();
    }
}
