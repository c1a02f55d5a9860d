/*
 * Adapts the Refit users API to IUsersClient, passing the stored user agent first on each call.
 * Listing without arguments passes a null filter with limit 100 and start 0. The QueryParameters
 * overload substitutes those same defaults for any unset Limit or Start, so neither value is
 * required. Single-user lookup, a user's repositories and repository creation all go through the
 * same Api instance.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Client.OneZero;
using BitbucKitServer.Net.Api.Model.OneZero;
using BitbucKitServer.Net.Api.Model.Request;
using Refit;

namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    public class UsersClient : IUsersClient
    {
        public UsersClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
            }

            Api = RestService.For<IUsersApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        public UsersClient(HttpClient client, string userAgent)
        {
            Require.ArgumentNotNull(() => client);
            Api = RestService.For<IUsersApi>(client, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        private IUsersApi Api { get; }
        private string UserAgent { get; }

        public Task<Users> Get()
        {
            return this.Api.Get(this.UserAgent, null, 100, 0);
        }

        public Task<Users> Get(string filter, int limit, int start)
        {
            return this.Api.Get(this.UserAgent, filter, limit, start);
        }

        public Task<Users> Get(QueryParameters parameters)
        {
            // Missing values fall back to defaults. For example, Limit 25 with no Start gives
            // limit 25 and start 0, and neither set gives 100 and 0. Filter is passed as is,
            // including null.
            var limit = parameters.Limit.GetValueOrDefault(100);
            var start = parameters.Start.GetValueOrDefault(0);
            return this.Api.Get(this.UserAgent, parameters.Filter, limit, start);
        }

        public Task<User> GetUser(string userSlug)
        {
            return this.Api.GetUser(this.UserAgent, userSlug);
        }

        public Task<Repositories> GetUserRepositories(string userSlug)
        {
            // Always the first page of up to 100 repositories; no overload here takes paging for a
            // user's repositories.
            return this.Api.GetUserRepositories(this.UserAgent, userSlug, 100, 0);
        }

        public Task<Repository> PostRepository(string userSlug, Repository repository)
        {
            return this.Api.PostRepository(this.UserAgent, userSlug, repository);
        }
    }
}
