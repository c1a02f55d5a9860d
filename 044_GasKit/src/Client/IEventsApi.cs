/*
 * Declares four Refit POSTs to /analytics/events. Two send a bare event list, two wrap it in a
 * GasEventsCollection, and each pair offers either a parsed reply or a raw-text reply.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GasKit.Model.Request;
using GasKit.Model.Response;
using Refit;

namespace GasKit.Client
{
    public interface IEventsApi
    {

        /// <summary>
        /// Create a collection of new events.
        /// </summary>
        [Post("/analytics/events")]
        Task<GasEventSubmissionStatus> Post([Header("UserAgent")]string userAgent, IEnumerable<GasEvent> newEvents);

        /// <summary>
        /// Raw-text variant of the bare-list post.
        /// </summary>
        [Post("/analytics/events")]
        Task<string> PostRawResponse([Header("UserAgent")]string userAgent, IEnumerable<GasEvent> newEvents);

        /// <summary>
        /// Create a collection of new events.
        /// </summary>
        [Post("/analytics/events")]
        Task<GasEventsSubmissionStatus> PostCollection([Header("UserAgent")]string userAgent, GasEventsCollection newGasEventsCollection);

        /// <summary>
        /// Raw-text variant; the body carries the events under an "events" key.
        /// </summary>
        [Post("/analytics/events")]
        Task<string> PostCollectionRawResponse([Header("UserAgent")]string userAgent, GasEventsCollection newGasEventsCollection);
    }
}
