/*
 * Pairs the fixed category "git" with a key from CredentialHelper.GenerateCredentialsKey, giving
 * the category and key under which Git credentials for a user and base URL are stored.
 */
using System;
using SourceTree.Utils;

namespace SourceTree.Authentication
{
    public class GitCredentialManagerHelper
    {
        public static string WindowsCredentialManagerCategory => "git";

        public static Tuple<string, string> GenerateCredentialsCategoryAndKey(string username, string baseUrl)
        {
            var key = CredentialHelper.GenerateCredentialsKey(username, baseUrl);
            return new Tuple<string, string>(WindowsCredentialManagerCategory, key);
        }
        
        /// <summary>
        /// This overload passes a null username, so how a missing user affects the key is up to
        /// CredentialHelper.
        /// </summary>
        public static Tuple<string, string> GenerateCredentialsCategoryAndKey(string baseUrl)
        {
            var key = CredentialHelper.GenerateCredentialsKey(null, baseUrl);
            return new Tuple<string, string>(WindowsCredentialManagerCategory, key);
        }
    }
}
