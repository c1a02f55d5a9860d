/*
 * Declares one asynchronous call that yields an ApplicationProperties result.
 */
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Model.OneZero;

namespace BitbucKitServer.Net.Api.Client.OneZero
{
    public interface IApplicationPropertiesClient
    {
        Task<ApplicationProperties> Get();
    }
}
