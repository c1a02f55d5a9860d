/*
 * Base for host instances: subclasses supply the host, base URL, domain, cloning and secret
 * lookups, while this class fixes the category that REST credentials are stored under.
 * RestCredentialsCategory returns one static value, so all instances report the same category, and
 * GenerateCredentialsCategoryAndKey pairs it with a key made from a username and base URL.
 */
using System;
using System.Collections.Generic;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.Web;

namespace SourceTree.Api.Host
{
    public abstract class AbstractHostInstance : IHostInstance
    {
        public const string SourceTreeRootCategory = "sourcetree";

        /// <summary>
        /// Evaluates to "sourcetree-rest"; it is static readonly rather than const because
        /// string.Format runs when the type initializes.
        /// </summary>
        public static readonly string SourceTreeRestCategory = string.Format("{0}-rest", SourceTreeRootCategory);

        public abstract object Clone();

        public abstract IHost Host { get; set; }

        public abstract string BaseUrl { get; set; }

        public abstract string Domain { get; }

        public abstract IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username);

        public abstract IEnumerable<string> SecretCategories();

        public abstract ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme);

        protected Tuple<string, string> GenerateCredentialsCategoryAndKey(string username, string baseUrl)
        {
            var pair = CredentialHelper.GenerateCredentialsKey(username, baseUrl);
            return new Tuple<string, string>(this.RestCredentialsCategory, pair);
        }

        public string RestCredentialsCategory
        {
            get
            {
                return SourceTreeRestCategory;
            }
        }

        protected AbstractHostInstance()
        {
        }
    }
}
