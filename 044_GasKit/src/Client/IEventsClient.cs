/*
 * Contract for sending event batches, either from any sequence of events or from a prepared
 * collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GasKit.Model.Request;
using GasKit.Model.Response;

namespace GasKit.Client
{
    public interface IEventsClient
    {
        /// <summary>
        /// Create a collection of new events.
        /// </summary>
        Task<GasEventsSubmissionStatus> Create(IEnumerable<GasEvent> newEvents);

        /// <summary>
        /// Takes a collection that is already wrapped.
        /// </summary>
        Task<GasEventsSubmissionStatus> Create(GasEventsCollection newGasEventsCollection);
    }
}
