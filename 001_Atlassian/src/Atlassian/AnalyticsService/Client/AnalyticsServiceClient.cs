/*
 * Wraps an HttpClient in a Refit-generated IBatch proxy so callers can send a Batch of events and
 * get a BatchResponse back. Every constructor ends in the HttpClient overload. That overload
 * builds the proxy with a Newtonsoft content serializer and keeps the user agent, which is passed
 * on each Post.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Atlassian.AnalyticsService.Client.Api;
using Atlassian.AnalyticsService.Client.Model;
using Newtonsoft.Json;
using Refit;

namespace Atlassian.AnalyticsService.Client
{
    public class AnalyticsServiceClient
    {
        public AnalyticsServiceClient(Uri uri, string userAgent)
            : this(new HttpClient {BaseAddress = uri}, userAgent, DefaultSerializerSettings)
        {
        }

        public AnalyticsServiceClient(string url, string userAgent)
            : this(new HttpClient {BaseAddress = new Uri(url)}, userAgent, DefaultSerializerSettings) 
        {
        }

        public AnalyticsServiceClient(HttpClient client, string userAgent, JsonSerializerSettings settings)
        {
            Client = client ?? throw new ArgumentNullException(nameof(client));
            BatchApi = RestService.For<IBatch>(Client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
            // Sets the process-wide JsonConvert.DefaultSettings, so each new client replaces the
            // settings of any earlier one.
            JsonConvert.DefaultSettings = () => settings;
        }

        /// <summary>
        /// Builds a new instance on every read.
        /// </summary>
        public static JsonSerializerSettings DefaultSerializerSettings => new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};

        private HttpClient Client { get; }
        private IBatch BatchApi { get; }
        private string UserAgent { get; }

        public async Task<BatchResponse> Post(Batch batch)
        {
            return await BatchApi.Put(UserAgent, batch);
        }
    }
}
