using System.ComponentModel.Composition;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Web;


namespace SourceTree.Api.Account.Basic
{
    /// <summary>
    /// An authentication scheme providing the means to differentiate between different types of scheme.
    /// </summary>
    [Export(typeof(IAuthenticationScheme))]
    public class BasicAuthAuthenticationScheme : IAuthenticationScheme
    {
        /// <summary>
        /// The magic header to use for the Basic authentication scheme.
        /// </summary>
        public static readonly string Header = "Basic";

        public BasicAuthAuthenticationScheme()
        {
        }

        public BasicAuthAuthenticationScheme(bool isAppPasswordSupported)
        {
            IsAppPasswordSupported = isAppPasswordSupported;
        }

        /// <summary>
        /// The value identifying this scheme.
        /// </summary>
        public string Value => Labels.SchemeBasicAuth;

        /// <summary>
        /// The name identifying this scheme.
        /// </summary>
        public string Name => HeaderValuePrefix;

        /// <summary>
        /// The description for this scheme.
        /// </summary>
        public string Description => Messages.SchemeDescriptionBasicAuth;

        /// <summary>
        /// The header prefix value.
        /// </summary>
        public string HeaderValuePrefix => Header;

        /// <summary>
        /// Whether or not this scheme requires a username.
        /// </summary>
        public bool UsernameIsRequired => true;

        /// <summary>
        /// Whether the host takes an app password in place of the account password.
        /// </summary>
        public bool IsAppPasswordSupported { get; set; }

        /// <summary>
        /// Construct a credentials instance appropriate for this authentication scheme.
        /// </summary>
        ///
        /// <param name="username">
        /// The pre-filled username to construct with.
        /// </param>
        ///
        /// <returns>
        /// A credentials instance for this username appropriate for this authentication scheme.
        /// </returns>
        public IUserCredentials NewCredentials(string username)
        {
            // The scheme always hands back basic credentials, which is what
            // BasicAuthAuthenticationManager.GetSecretKeys checks for with its type test.
            return new BasicAuthCredentials(username);
        }

        /// <summary>
        /// Determine if this object is equal to another.
        /// </summary>
        ///
        /// <param name="obj"> The object taking part in the comparison. </param>
        ///
        /// <returns>
        /// If both objects are deemed equal true is returned. Otherwise false is returned.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Every instance of this scheme counts as equal, since the type has no state.
            // GetHashCode is not overridden to match.
            var scheme = obj as BasicAuthAuthenticationScheme;

            return scheme != null;
        }
    }
}
