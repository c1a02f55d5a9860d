namespace SourceTree.Api.Account.OAuth.TwoZero
{
    using Localisation;
    using Model;
    using Web;

    /// <summary>
    /// OAuth 2.0: the access token is sent as a bearer token.
    /// </summary>
    public class OAuthTwoZeroBearerAuthenticationScheme : IAuthenticationScheme
    {
        public string Name => "OAuth";

        public string Description => Labels.OAuth;

        public string HeaderValuePrefix => "Bearer";

        public bool UsernameIsRequired => false;

        public bool IsAppPasswordSupported { get; set; }

        public IUserCredentials NewCredentials(string username)
        {
            return new OAuthTwoZeroCredentials(username);
        }

        /// <summary>
        /// The scheme has no state, so every instance is equal.
        /// </summary>
        public override bool Equals(object obj) => obj is OAuthTwoZeroBearerAuthenticationScheme;

        public override int GetHashCode() => typeof(OAuthTwoZeroBearerAuthenticationScheme).GetHashCode();
    }
}
