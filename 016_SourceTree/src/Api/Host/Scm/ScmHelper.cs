/*
 * Returns the account's base URL with its URL-encoded username inserted as user info and a
 * trailing slash; an empty base URL gives null and an empty username gives the base URL unchanged.
 */
using System;
using System.Web;

using SourceTree.Model;

namespace SourceTree.Api.Host.Scm
{
    public static class ScmHelper
    {
        public static string GetBaseUrlWithUsername(IAccount account)
        {
            if (string.IsNullOrEmpty(account.HostInstance.BaseUrl))
            {
                return null;
            }

            if (string.IsNullOrEmpty(account.Credentials.Username))
            {
                return account.HostInstance.BaseUrl;
            }

            // Outside the try, so a relative or malformed base URL makes this constructor throw to
            // the caller.
            var uri = new Uri(account.HostInstance.BaseUrl);

            try
            {
                // A URL that already carries user info is kept as it is, apart from the added
                // trailing slash.
                if (!string.IsNullOrEmpty(uri.UserInfo))
                {
                    string baseUrl = account.HostInstance.BaseUrl;
                    if (!baseUrl.EndsWith("/"))
                    {
                        baseUrl += "/";
                    }
                    return baseUrl;
                }
            } 
            catch (Exception) {}

            var pathAndQuery = uri.PathAndQuery.TrimStart('/');
            var newUri = String.Format("{0}://{1}@{2}/{3}", uri.Scheme, HttpUtility.UrlEncode(account.Credentials.Username), uri.Authority, pathAndQuery);

            if (!newUri.EndsWith("/"))
            {
                newUri += "/";
            }

            return newUri;
        }
    }
}
