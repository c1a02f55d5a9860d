/*
 * Contract for fetching the service's health status as raw text.
 */
using System.Threading.Tasks;

namespace GasKit.Client
{
    public interface IHealthCheckClient
    {
        Task<string> Get();
    }
}
