/*
 * Exposes the three Refit APIs over one shared HttpClient, so they share its handler, headers and
 * base address. The token-callback constructor builds that client with an
 * AuthenticatedHttpClientHandler and the canonical URL.
 */
using GasKit.Client;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Refit;

namespace GasKit
{
    public class GasClient : IGasClient
    {
        public static readonly string CanonicalUrl = "https://analytics.example/analytics";

        /// <summary>
        /// A null callback throws from the handler's constructor.
        /// </summary>
        public GasClient(Func<Task<Tuple<string, string>>> getSchemeAndTokenn) :
            this(new HttpClient(new AuthenticatedHttpClientHandler(getSchemeAndTokenn))
            {
                BaseAddress = new Uri(CanonicalUrl)
            })
        {
        }

        public GasClient(HttpClient client)
        {
            // Each proxy gets its own settings object, but all of them use Newtonsoft.Json
            // serialization.
            HealthCheck = RestService.For<IHealthCheckApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            Event = RestService.For<IEventApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            Events = RestService.For<IEventsApi>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        public IHealthCheckApi HealthCheck { get; }

        public IEventsApi Events { get; }

        public IEventApi Event { get; }
    }
}
