/*
 * Wraps the Refit application-properties API so callers fetch the properties without passing a
 * user agent each time. The value given at construction is supplied on every call. One constructor
 * builds the transport from a base URL, and the other reuses a caller's HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Client.OneZero;
using BitbucKitServer.Net.Api.Model.OneZero;
using Refit;

namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    public class ApplicationPropertiesClient : IApplicationPropertiesClient
    {
        public ApplicationPropertiesClient(string baseUrl, string userAgent)
        {
            if (baseUrl == null)
            {
                throw new ArgumentNullException("baseUrl");
            }
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
            }

            Api = RestService.For<IApplicationPropertiesApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });

            this.UserAgent = userAgent;
        }

        public ApplicationPropertiesClient(HttpClient client, string userAgent)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            Api = RestService.For<IApplicationPropertiesApi>(client, new RefitSettings()
                {
                    ContentSerializer = new NewtonsoftJsonContentSerializer()
                });
            this.UserAgent = userAgent;
        }

        private IApplicationPropertiesApi Api { get; }
        private string UserAgent { get; }

        public Task<ApplicationProperties> Get()
        {
            // Forwards the stored user agent as the API's first argument. It is never checked
            // against null.
            return Api.Get(this.UserAgent);
        }
    }
}
