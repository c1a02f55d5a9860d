/*
 * Posts a single analytics event through a Refit proxy built from a base URL. The constructor
 * validates and normalizes the URL once, and each call forwards the stored user-agent string as
 * the UserAgent header. No Authorization handler is attached to this proxy.
 */
using System;
using System.Threading.Tasks;
using GasKit.Model.Request;
using GasKit.Model.Response;
using Refit;

namespace GasKit.Client
{

    public class EventClient : IEventClient
    {

        public EventClient(string baseUrl, string userAgent)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentException("BaseUrl should not be empty or null", nameof(baseUrl));
            }
            // Drops one trailing slash, so a base ending "/api/" ends "/api" afterwards; a double
            // slash loses only its last character.
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf("/"));
            }
            Api = RestService.For<IEventApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        private IEventApi Api { get; }

        protected string UserAgent { get; }

        /// <summary>
        /// Create a (single) new event.
        /// </summary>
        public Task<GasEventSubmissionStatus> Create(GasEvent newGasEvent) => Api.Post(UserAgent, newGasEvent);

        /// <summary>
        /// Same POST, but returns the reply body as unparsed text.
        /// </summary>
        public Task<string> CreateRawResponse(GasEvent newGasEvent) => Api.PostRawResponse(UserAgent, newGasEvent);
    }
}
