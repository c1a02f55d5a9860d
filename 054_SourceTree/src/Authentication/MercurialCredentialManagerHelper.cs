using System;

namespace SourceTree.Authentication
{
    /// <summary>
    /// Builds keys for the "hg" category of the credential store, so the same user and server
    /// always map to one entry.
    /// </summary>
    public class MercurialCredentialManagerHelper
    {
        public static string WindowsCredentialManagerCategory
        {
            get { return "hg"; }
        }

        /// <summary>
        /// Generates a unique key used to manage credentials in our secret management store. The key consists of
        /// the base url of the server and, if given, the username used to authenticate with the server
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="baseUrl">the url, which will be used to particular server to authenticate against</param>
        /// <returns>A unique key identifying the url, username combination</returns>
        public static string GenerateCredentialsKey(string username, string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                // A blank baseUrl gives a null key, and the tuple built from it then carries that
                // null.
                return null;
            }

            var builder = new UriBuilder(baseUrl);
            var uri = builder.Uri;

            //scheme://[username@]host.domain[:port]
            var key = uri.AbsoluteUri;

            if (!string.IsNullOrWhiteSpace(username))
            {
                key = key.Insert(uri.Scheme.Length + "://".Length, username + "@");
            }

            // Normalize url for consistency in our secret store
            return key.EndsWith("/") ? key.Remove(key.Length - 1) : key;
        }

        public static Tuple<string, string> GenerateCredentialsCategoryAndKey(string username, string baseUrl)
        {
            var key = GenerateCredentialsKey(username, baseUrl);
            return new Tuple<string, string>(WindowsCredentialManagerCategory, key);
        }
    }
}
