/*
 * Wraps a generated IUsersApi proxy to fetch a named user's profile, supplying the stored user
 * agent on each call. The two constructors differ only in whether Refit builds its own client from
 * a URL or reuses a supplied HttpClient.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Client.TwoZero;
using BitbucKit.Net.Api.Model.TwoZero;
using Refit;
using WeeGems.Require;

namespace BitbucKit.Net.Refit.Client.TwoZero
{
    public class UsersClient : IUsersClient
    {
        public UsersClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            // Trims a single trailing slash. Constructing the Uri then throws on a malformed base
            // here, rather than on the first call.
            if (baseUrl.EndsWith("/"))
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);

            Api = RestService.For<IUsersApi>(new System.Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        public UsersClient(System.Net.Http.HttpClient client, string userAgent)
        {
            Require.ArgumentNotNull(() => client);

            Api = RestService.For<IUsersApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        private IUsersApi Api { get; }

        private string UserAgent { get; }

        public Task<UserProfile> GetProfile(string user)
        {
            return Api.Get(UserAgent, user);
        }
    }
}
