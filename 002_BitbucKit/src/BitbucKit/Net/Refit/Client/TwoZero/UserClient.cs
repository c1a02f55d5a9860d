/*
 * Wraps a generated IUserApi proxy so callers can fetch the current user's profile without passing
 * the user agent each time. Either constructor fixes the proxy and the agent for the object's
 * lifetime.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Client.TwoZero;
using BitbucKit.Net.Api.Model.TwoZero;
using Refit;
using WeeGems.Require;

namespace BitbucKit.Net.Refit.Client.TwoZero
{
    public class UserClient : IUserClient
    {
        public UserClient(string baseUrl, string userAgent)
        {
            Require.ArgumentNotNull(() => baseUrl);
            // Only one trailing slash is removed, so a base ending in "/2.0/" is passed on ending
            // in "/2.0", normalized through Uri.
            if (baseUrl.EndsWith("/"))
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
            
            Api = RestService.For<IUserApi>(new System.Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        public UserClient(System.Net.Http.HttpClient client, string userAgent)
        {
            // The client is used as given, keeping its base address and handlers, such as
            // AuthenticatedHttpClientHandler.
            Require.ArgumentNotNull(() => client);

            Api = RestService.For<IUserApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }
        private IUserApi Api { get; }

        private string UserAgent { get; }

        public async Task <UserProfile> GetProfile()
        {
            return await Api.Get(UserAgent);
        }
    }
}
