/*
 * Sends batches of events through its own Refit proxy, using the same base-URL checks as the
 * single-event client: blank input throws, one trailing slash is removed, and new Uri rejects
 * relative or malformed strings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GasKit.Model.Request;
using GasKit.Model.Response;
using Refit;

namespace GasKit.Client
{

    public class EventsClient : IEventsClient
    {
        public EventsClient(string baseUrl, string userAgent)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentException("Should not be empty or null", nameof(baseUrl));
            }
            if (baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf("/"));
            }
            // Only the collection endpoints of this interface are called by this class.
            Api = RestService.For<IEventsApi>(new Uri(baseUrl).AbsoluteUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));
            UserAgent = userAgent;
        }

        private IEventsApi Api { get; }

        protected string UserAgent { get; }

        /// <summary>
        /// Create a collection of new events.
        /// </summary>
        public Task<GasEventsSubmissionStatus> Create(IEnumerable<GasEvent> newEvents) => Api.PostCollection(UserAgent, new GasEventsCollection(newEvents));

        /// <summary>
        /// Posts an already built collection as it is; the enumerable overload wraps its input in a
        /// new collection first.
        /// </summary>
        public Task<GasEventsSubmissionStatus> Create(GasEventsCollection newGasEventsCollection) => Api.PostCollection(UserAgent, newGasEventsCollection);
    }
}
