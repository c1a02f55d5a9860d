/*
 * Shared instance base for these hosts that tells the credential store where a user's secrets may
 * be kept. SecretKeysWithCategories lists three category and key pairs built from the sanitised
 * base URL and the username: two in Git Credential Manager form and one from the instance's own
 * key scheme. SecretCategories names the credential manager category and the REST credentials
 * category.
 */
using System;
using System.Collections.Generic;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;

namespace Sourcetree.Host.Msft.TeamServices
{
    public abstract class AbstractMsftInstance : ScmHostInstance
    {
        protected AbstractMsftInstance()
        {
        }

        protected AbstractMsftInstance(IHost host, Uri baseUri, Protocol protocol)
            : base(host, baseUri.AbsoluteUri, protocol)
        {
        }

        protected AbstractMsftInstance(IHost host, string baseUri, Protocol protocol)
            : base(host, baseUri, protocol)
        {
        }

        public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
        {
           string adjustedUsername = username.Replace("@", "_");

           string baseUrl = GetSanitizeBaseUrl();

           var containerAndKeys = new List<Tuple<string, string>>
           {
               GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(baseUrl)
               ,GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(adjustedUsername, baseUrl)
               ,GenerateCredentialsCategoryAndKey(adjustedUsername, baseUrl)
           };

           return containerAndKeys;
        }

        public override IEnumerable<string> SecretCategories()
        {
           var categories = new List<string>();

           categories.Add(GitCredentialManagerHelper.WindowsCredentialManagerCategory);

           categories.Add(RestCredentialsCategory);

           return categories;
        }

        private string GetSanitizeBaseUrl()
        {
            var azureBaseUrl = "https://dev.azure.com";

            if (BaseUrl.Contains(azureBaseUrl))
               return azureBaseUrl;

           return BaseUrl;
        }
    }
}
