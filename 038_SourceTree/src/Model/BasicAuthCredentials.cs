using System;
using slf4net;
using SourceTree.Model;


namespace SourceTree.Api.Account.Basic
{
    /// <summary>
    /// A basic authentication credentials object representing a user.
    /// </summary>
    ///
    /// <remarks>
    /// This class contains data about a user from either / or a Bitbucket Cloud REST API profile request or an external
    /// REST API. This data comes from the service and is largely obscured from users.
    ///
    /// In some cases you can override these values with user defined-data, but largely this is just so you can use the
    /// account off-line. Also what you set may end up getting overridden.
    /// </remarks>
    public class BasicAuthCredentials : AbstractUserCredentials
    {
        /// <summary>
        /// Instantiate a new instance for the specified user.
        /// </summary>
        public BasicAuthCredentials(string username)
            : base(username, new BasicAuthAuthenticationScheme())
        {
        }

        /// <summary>
        /// Get the secret key for this user (a secret key defining this user for a particular domain).
        /// </summary>
        /// <param name="baseUri">The base URL of the domain that we are authenticating with</param>
        /// <param name="username">The username</param>
        /// <returns></returns>
        public override string GetSecretKey(string baseUri, string username)
        {
            // A relative or malformed string leaves webUri null, so the raw input comes back
            // unchanged as the key instead of throwing.
            Uri webUri;
            Uri.TryCreate(baseUri, UriKind.Absolute, out webUri);

            if (webUri == null)
            {
                Logger.Debug("Unable to parse Uri [{0}]", baseUri);
                return baseUri;
            }

            var port = baseUri.Contains(":" + webUri.Port) ? ":" + webUri.Port : String.Empty;
            var resource = webUri.Host + port;
            var user = !String.IsNullOrWhiteSpace(username) ? username + "@" : String.Empty;

            // The path and query of baseUri are dropped, so every URL on the same scheme, host and
            // written port shares one key.
            return String.Format("{0}://{1}{2}", webUri.Scheme, user, resource);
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

            // Equality rests only on the hash of Username, so any object whose hash matches counts
            // as equal, whatever its type.
            return GetHashCode().Equals(obj.GetHashCode());
        }

        /// <summary>
        /// Get this object's (reasonably) unique hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // A null Username hashes the same as an empty one, so those two compare equal.
            return (Username ?? string.Empty).GetHashCode();
        }

        /// <summary>
        /// Clone this object.
        /// </summary>
        ///
        /// <returns>
        /// This object cloned.
        /// </returns>
        public override object Clone()
        {
            // Only the username is carried over. Email, AvatarURL and DisplayName start empty in
            // the clone, and a null username becomes an empty string.
            return new BasicAuthCredentials(Username == null ? String.Empty : (string)Username.Clone());
        }

        /// <summary>
        /// Our logger instance.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(BasicAuthCredentials));
    }
}
