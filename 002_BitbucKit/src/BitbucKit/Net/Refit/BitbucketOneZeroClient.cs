using BitbucKit.Net.Refit.Client.OneZero;
using Refit;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BitbucKit.Net.Refit
{
    /// <summary>
    /// Provides a configured Bitbucket v1.0 interface.
    /// </summary>
    public class BitbucketOneZeroClient : IBitbucketOneZeroClient
    {
        /// <summary>
        /// The canonical url for the Bitbucket v1.0 api.
        /// </summary>
        public static readonly string CanonicalUrl = "https://api.bitbucket.org/1.0";

        private readonly string scheme;
        private readonly string token;

        /// <summary>
        /// Create an instance of the client via HttpClient.
        /// </summary>
        public BitbucketOneZeroClient(HttpClient client)
        {
            // Both APIs share this one HttpClient, so its base address and any authentication
            // handler apply to user and users calls alike.
            UserClient = RestService.For<IUserApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UsersClient = RestService.For<IUsersApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        /// <summary>
        /// Create an instance of the client with an access token handler.
        /// </summary>
        public BitbucketOneZeroClient(Func<Task<Tuple<string, string>>> getSchemeAndToken)
            : this(CanonicalUrl, getSchemeAndToken)
        { }

        /// <summary>
        /// Create an instance of the client with an access token handler.
        /// </summary>
        public BitbucketOneZeroClient(string url, Func<Task<Tuple<string, string>>> getSchemeAndToken)
            : this(new HttpClient(new AuthenticatedHttpClientHandler(getSchemeAndToken)) { BaseAddress = new Uri(url) })
        { }

        /// <inheritdoc/>
        public IUserApi UserClient { get; }
        /// <inheritdoc/>
        public IUsersApi UsersClient { get; }

        private async Task<Tuple<string, string>> GetSchemeAndToken()
        {
            return new Tuple<string, string>(scheme, token);
        }
    }
}
