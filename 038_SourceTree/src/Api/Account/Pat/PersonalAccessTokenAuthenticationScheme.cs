namespace Sourcetree.Api.Account.Pat
{
    using SourceTree.Localisation;
    using SourceTree.Model;
    using SourceTree.Web;

    /// <summary>
    /// A personal access token sent in place of a password.
    /// </summary>
    public class PersonalAccessTokenAuthenticationScheme : IAuthenticationScheme
    {
        public string Name => "PAT";

        public string Description => Labels.PersonalAccessToken;

        public string HeaderValuePrefix => "token";

        public bool UsernameIsRequired => true;

        public bool IsAppPasswordSupported { get; set; }

        public IUserCredentials NewCredentials(string username)
        {
            return new PersonalAccessTokenCredentials(username);
        }

        /// <summary>
        /// The scheme has no state, so every instance is equal.
        /// </summary>
        public override bool Equals(object obj) => obj is PersonalAccessTokenAuthenticationScheme;

        public override int GetHashCode() => typeof(PersonalAccessTokenAuthenticationScheme).GetHashCode();
    }
}
