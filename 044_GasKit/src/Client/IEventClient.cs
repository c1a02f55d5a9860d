using System.Threading.Tasks;
using GasKit.Model.Request;
using GasKit.Model.Response;

namespace GasKit.Client
{
    /// <summary>
    /// Single-event submission with the user agent already bound.
    /// </summary>
    public interface IEventClient
    {
        /// <summary>
        /// Create a (single) new event.
        /// </summary>
        Task<GasEventSubmissionStatus> Create(GasEvent newGasEvent);
    }
}
