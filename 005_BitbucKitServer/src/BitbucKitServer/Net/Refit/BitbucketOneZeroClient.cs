/*
 * Bundles four Refit clients for version 1.0 of the Bitbucket REST API, all built over one shared
 * HttpClient. The constructors chain. The default one supplies CanonicalUrl. The URL one builds an
 * HttpClient whose AuthenticatedHttpClientHandler attaches credentials from the delegate and sets
 * the base address. The HttpClient one creates the typed clients, each with its own RefitSettings
 * using the Newtonsoft JSON serializer.
 */
using BitbucKitServer.Net.Refit.Client.OneZero;
using Refit;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace BitbucKitServer.Net.Refit
{
    public class BitbucketOneZeroClient : IBitbucketOneZeroClient
    {
        public static readonly string CanonicalUrl = "https://api.bitbucket.org/1.0";

        public BitbucketOneZeroClient(Func<Task<Tuple<string, string>>> getSchemeAndToken)
            :
            this(CanonicalUrl, getSchemeAndToken)
        {
        }

        public BitbucketOneZeroClient(string url, Func<Task<Tuple<string, string>>> getSchemeAndToken)
            :
            this(new HttpClient(new AuthenticatedHttpClientHandler(getSchemeAndToken)) { BaseAddress = new Uri(url) })
        {
        }

        /// <summary>
        /// A client passed in directly skips AuthenticatedHttpClientHandler, so authentication
        /// depends on how the caller set it up. All four interfaces send through this one instance
        /// and share its base address and handlers.
        /// </summary>
        public BitbucketOneZeroClient(HttpClient client)
        {
            this.ProjectsClient = RestService.For<IProjectsApi>(client, new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer()
            });
            this.UsersClient = RestService.For<IUsersApi>(client, new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer()
            });
            this.ReposClient = RestService.For<IReposApi>(client, new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer()
            });
            this.ApplicationPropertiesClient = RestService.For<IApplicationPropertiesApi>(client, new RefitSettings
            {
                ContentSerializer = new NewtonsoftJsonContentSerializer()
            });
        }

        public IProjectsApi ProjectsClient { get; }
        public IUsersApi UsersClient { get; }
        public IReposApi ReposClient { get; }
        public IApplicationPropertiesApi ApplicationPropertiesClient { get; }
    }
}
