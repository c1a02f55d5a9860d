/*
 * Builds a secret-store key from a base URL, with the username embedded as userinfo when one is
 * given.
 */
using System;

namespace SourceTree.Utils
{
    public static class CredentialHelper
    {
        /// <summary>
        /// Key for the secret store: scheme://[username@]host[:port][/path], without a trailing slash.
        /// </summary>
        public static string GenerateCredentialsKey(string username, string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                // A blank URL yields no key at all.
                return null;
            }

            var uri = new UriBuilder(baseUrl).Uri;
            var key = uri.AbsoluteUri;

            if (!string.IsNullOrWhiteSpace(username))
            {
                key = key.Insert(uri.Scheme.Length + "://".Length, username + "@");
            }

            return key.EndsWith("/") ? key.Remove(key.Length - 1) : key;
        }
    }
}
