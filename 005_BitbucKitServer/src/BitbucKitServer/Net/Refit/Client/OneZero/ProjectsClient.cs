/*
 * Adapts the Refit projects API to IProjectsClient by filling in the stored user agent and default
 * paging. Overloads without paging ask for the first page of up to 100 items, meaning limit 100
 * and start 0. The QueryParameters overloads read Limit and Start from the object, and the
 * remaining overloads pass limit and start straight through. Construction follows the other 1.0
 * clients: trim one trailing slash from a base URL, or reuse a given HttpClient.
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
    public class ProjectsClient : IProjectsClient
    {
        public ProjectsClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
            }

            Api = RestService.For<IProjectsApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        public ProjectsClient(HttpClient client, string userAgent)
        {
            Require.ArgumentNotNull(() => client);
            Api = RestService.For<IProjectsApi>(client, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        private IProjectsApi Api { get; }
        private string UserAgent { get; }
        
        public Task<Projects> Get()
        {
            return Api.Get(UserAgent, 100, 0);
        }

        public Task<Projects> Get(int limit, int start)
        {
            return Api.Get(UserAgent, limit, start);
        }

        /// <summary>
        /// Limit and Start must both have values, because reading .Value on an empty nullable
        /// throws InvalidOperationException. UsersClient instead falls back to 100 and 0.
        /// </summary>
        public Task<Projects> Get(QueryParameters parameters)
        {
            return Api.Get(UserAgent, parameters.Limit.Value, parameters.Start.Value);
        }

        public Task<Repositories> GetRepositories(string projectSlug)
        {
            return Api.GetRepositories(UserAgent, projectSlug, 100, 0);
        }

        public Task<Repositories> GetRepositories(string projectSlug, QueryParameters parameters)
        {
            // Same requirement as Get(QueryParameters): both Limit and Start must be set.
            return Api.GetRepositories(UserAgent, projectSlug, parameters.Limit.Value, parameters.Start.Value);
        }

        public Task<Repositories> GetRepositories(string projectSlug, int limit, int start)
        {
            return Api.GetRepositories(UserAgent, projectSlug, limit, start);
        }

        /// <summary>
        /// Sends the repository under the project named by projectSlug and returns the repository
        /// read from the response.
        /// </summary>
        public Task<Repository> PostRepository(string projectSlug, Repository repository)
        {
            return Api.PostRepository(UserAgent, projectSlug, repository);
        }
    }
}
