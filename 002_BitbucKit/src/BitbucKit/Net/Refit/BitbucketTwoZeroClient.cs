/*
 * Bundles Refit proxies for the Bitbucket 2.0 repositories, current-user and users endpoints
 * behind one object. The constructors chain. Passing only a token delegate targets CanonicalUrl.
 * Passing a URL and a delegate builds an HttpClient around AuthenticatedHttpClientHandler. The
 * HttpClient constructor then creates all three proxies.
 */
using System;
using System.Threading.Tasks;
using BitbucKit.Net.Refit.Client.TwoZero;
using Refit;

namespace BitbucKit.Net.Refit
{
    public class BitbucketTwoZeroClient : IBitbucketTwoZeroClient
    {
        public static readonly string CanonicalUrl = @"https://api.bitbucket.org/2.0";

        public IRepositoriesApi RepositoriesClient { get; }

        public IUserApi UserClient { get; }
        
        public IUsersApi UsersClient { get; }

        private readonly string scheme;
        private readonly string token;

        public BitbucketTwoZeroClient(System.Net.Http.HttpClient client)
        {
            // All three proxies share this one HttpClient, so its base address and authenticating
            // handler apply to every call. Each proxy gets its own settings instance using the
            // Newtonsoft serializer.
            RepositoriesClient = RestService.For<IRepositoriesApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserClient = RestService.For<IUserApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UsersClient = RestService.For<IUsersApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        public BitbucketTwoZeroClient(Func<Task<Tuple<string, string>>> getSchemeAndToken)
            : this(CanonicalUrl, getSchemeAndToken)
        {}


        public BitbucketTwoZeroClient(string url, Func<Task<Tuple<string, string>>> getSchemeAndToken)
            : this(new System.Net.Http.HttpClient(new AuthenticatedHttpClientHandler(getSchemeAndToken))
                    {
                        BaseAddress = new Uri(url)
                    })
        {}
    }
}
