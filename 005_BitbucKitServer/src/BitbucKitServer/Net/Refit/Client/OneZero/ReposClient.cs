/*
 * Adapts the Refit repositories API to IReposClient, adding the stored user agent to each call.
 * Every Get overload funnels into the six-argument one. Get() asks for limit 100 from start 0.
 * Get(limit, start) passes null for the name, project name, permission and visibility filters,
 * leaving them unset.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Client.OneZero;
using BitbucKitServer.Net.Api.Model.OneZero;
using Refit;


namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    public class ReposClient : IReposClient
    {
        public ReposClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);

            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
            }

            // Same base URL handling as the other 1.0 clients: one trailing slash is trimmed, and
            // new Uri rejects values that are not absolute.
            Api = RestService.For<IReposApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        public ReposClient(HttpClient client, string userAgent)
        {
            Require.ArgumentNotNull(() => client);

            Api = RestService.For<IReposApi>(client, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        private IReposApi Api { get; }
        private string UserAgent { get; }

        #region IReposClient implementation

        public Task<Repositories> Get()
        {
            return this.Get(100, 0);
        }

        public Task<Repositories> Get(int limit, int start)
        {
            return this.Get(null, null, null, null, limit, start);
        }

        /// <summary>
        /// Any filter may be null. Arguments reach the API in the order they arrive, after the user
        /// agent.
        /// </summary>
        public Task<Repositories> Get(string name, string projectname, string permission, string visibility, int limit, int start)
        {
            return Api.GetRepositories(this.UserAgent, name, projectname, permission, visibility, limit, start);
        }

        #endregion
    }
}
