/*
 * Queries the health-check endpoint with a user-agent header and returns the raw response text,
 * using a Refit proxy built once from a validated base URL.
 */
using System;
using System.Threading.Tasks;
using GasKit.Model.Response;
using Refit;

namespace GasKit.Client
{

    public class HealthCheckClient : IHealthCheckClient
    {

        public HealthCheckClient(string baseUrl, string userAgent)
        {
            // Whitespace-only URLs are rejected, as well as null and empty ones.
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentException("Should not be empty or null", nameof(baseUrl));
            }
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf("/"));
            }
            Api = RestService.For<IHealthCheckApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        private IHealthCheckApi Api { get; }
        /// <summary>
        /// Private here, unlike the protected UserAgent in the event clients.
        /// </summary>
        private string UserAgent { get; }

        /// <inheritdoc />
        /// <summary>
        /// Get the status of Gas.
        /// </summary>
        public Task<string> Get() => Api.Get(UserAgent);
    }
}
