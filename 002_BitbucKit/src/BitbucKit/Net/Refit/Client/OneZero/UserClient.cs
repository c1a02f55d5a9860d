/*
 * Wraps a Refit-generated IUserApi proxy behind IUserClient so callers need not pass the user
 * agent on each call. Either constructor builds the proxy with a Newtonsoft JSON serializer and
 * stores the user agent, and each method forwards to the matching proxy call with that stored
 * value.
 */
using BitbucKit.Net.Api.Client.OneZero;
using BitbucKit.Net.Api.Model.OneZero;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;
using System;

namespace BitbucKit.Net.Refit.Client.OneZero
{
    /// <summary>
    /// Bitbucket user client
    /// </summary>
    public class UserClient : IUserClient
    {
        /// <summary>
        /// Create a new instance of IUserClient
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="userAgent"></param>
        public UserClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            {
                if (baseUrl.EndsWith("/"))
                {
                    baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
                }
                // new Uri throws if the string is not an absolute URI, so a bad base URL fails
                // here rather than at the first request.
                Api = RestService.For<IUserApi>(
                    new Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
                UserAgent = userAgent;
            }
        }

        /// <summary>
        /// Create a new instance of IUserClient
        /// </summary>
        /// <param name="client"></param>
        /// <param name="userAgent"></param>
        public UserClient(HttpClient client, string userAgent)
        {
            Require.ArgumentNotNull(() => client);
            {
                // The proxy sends through the given client, so its BaseAddress and handlers decide
                // where and how requests go.
                Api = RestService.For<IUserApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
                UserAgent = userAgent;
            }
        }

        private IUserApi Api { get; }
        private string UserAgent { get; }

        /// <inheritdoc />
        public Task<IEnumerable<LegacyRepository>> GetFollows()
        {
            return Api.GetFollows(UserAgent);
        }

        /// <inheritdoc />
        public Task<LegacyUserPrivileges> GetPrivileges()
        {
            return Api.GetPrivileges(UserAgent);
        }
    }
}
