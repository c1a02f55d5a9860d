/*
 * Host instance defined entirely by the strings passed to its constructor: base URL, domain and a
 * secret category. It lists two categories for secrets, its own and the shared REST one, but
 * reports only one key, the base URL under its own category. Host is left unset until a caller
 * assigns it.
 */
using System;
using System.Collections.Generic;
using SourceTree.Model;
using SourceTree.Web;

namespace SourceTree.Api.Host
{
    public class SimpleHostInstance : AbstractHostInstance
    {
        public SimpleHostInstance(string baseUrl, string domain, string category)
        {
            this.BaseUrl = baseUrl;
            this.Domain = domain;
            this.Category = category;
        }

        public override object Clone()
        {
            throw new NotSupportedException();
        }

        public override IHost Host { get; set; }

        public override string BaseUrl { get; set; }

        public override string Domain { get; }

        public string Category { get; }

        public IEnumerable<string> SecretKeys { get; }

        public override IEnumerable<string> SecretCategories()
        {
            var categories = new List<string>();
            // Own category first, then the REST one; if the two are equal, both entries remain.
            categories.Add(this.Category);
            categories.Add(this.RestCredentialsCategory);
            return categories;
        }

        public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
        {
            return null;
        }

        public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
        {
            var ret = new List<Tuple<string, string>>();
            // The username argument is not used.
            ret.Add(new Tuple<string, string>(this.Category, this.BaseUrl));
            return ret;
        }
    }
}
