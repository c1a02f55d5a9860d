using System.Threading.Tasks;
using Refit;

namespace GasKit.Client
{
    /// <summary>
    /// Refit contract for the health endpoint.
    /// </summary>
    public interface IHealthCheckApi
    {
        /// <summary>
        /// GET the status of Gas.
        /// </summary>
        [Get("/healthcheck")]
        Task<string> Get([Header("UserAgent")]string userAgent);
    }
}
