/*
 * Wraps a Refit-generated IUsersApi proxy behind IUsersClient, fixing the user agent at
 * construction. GetPrivileges forwards the user name to the proxy, which fills the {user} path
 * segment, and returns the privileges as an untyped dictionary.
 */
using BitbucKit.Net.Api.Client.OneZero;
using BitbucKit.Net.Api.Model.OneZero;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace BitbucKit.Net.Refit.Client.OneZero
{
    /// <summary>
    /// Bitbucket users client
    /// </summary>
    public class UsersClient : IUsersClient
    {
        /// <summary>
        /// Create a new instance of IUsersClient
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="userAgent"></param>
        public UsersClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            {
                if (baseUrl.EndsWith("/"))
                {
                    baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
                }
                Api = RestService.For<IUsersApi>(
                    new Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
                UserAgent = userAgent;
            }
        }

        /// <summary>
        /// Create a new instance of IUsersClient
        /// </summary>
        /// <param name="client"></param>
        /// <param name="userAgent"></param>
        public UsersClient(HttpClient client, string userAgent)
        {
            // Only the client is checked; a null userAgent is stored as is and sent on every call.
            Require.ArgumentNotNull(() => client);
            {
                Api = RestService.For<IUsersApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
                UserAgent = userAgent;
            }
        }

        private IUsersApi Api { get; }
        private string UserAgent { get; }

        /// <inheritdoc />
        public Task<Dictionary<string, object>> GetPrivileges(string user)
        {
            // user is not checked here; Refit places it into the "/users/{user}/privileges" path.
            return Api.GetPrivileges(UserAgent, user);
        }
    }
}
