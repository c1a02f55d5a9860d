/*
 * Declares Refit calls to the server's application-properties endpoint, returning either a
 * deserialized ApplicationProperties object or the unparsed JSON body.
 */
namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    using System.Threading.Tasks;
    using BitbucKitServer.Net.Api.Model.OneZero;
    using global::Refit;

    public interface IApplicationPropertiesApi
    {
        [Get("/application-properties")]
        Task<ApplicationProperties> Get([Header("UserAgent")] string userAgent);

        [Get("/application-properties")]
        Task<string> GetJson([Header("UserAgent")] string userAgent);
    }
}
