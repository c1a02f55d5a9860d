/*
 * Declares the Refit calls that post one event to /analytics/event, sending the caller's string in
 * a UserAgent header.
 */
using System.Threading.Tasks;
using GasKit.Model.Request;
using GasKit.Model.Response;
using Refit;

namespace GasKit.Client
{
    public interface IEventApi
    {
        /// <summary>
        /// Create a (single) new event.
        /// </summary>
        [Post("/analytics/event")]
        Task<GasEventSubmissionStatus> Post([Header("UserAgent")]string userAgent, GasEvent newGasEvent);

        /// <summary>
        /// Returns the reply as unparsed text.
        /// </summary>
        [Post("/analytics/event")]
        Task<string> PostRawResponse([Header("UserAgent")]string userAgent, GasEvent newGasEvent);
    }
}
