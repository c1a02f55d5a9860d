/*
 * Declares the Refit contract for repository endpoints, from which RestService generates the HTTP
 * implementation that the clients call.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;
using Refit;

namespace BitbucKit.Net.Refit.Client.TwoZero
{
    public interface IRepositoriesApi
    {
        /// <summary>
        /// The owner argument fills the {owner} route segment. Page, pagelen, q and sort go out as
        /// query parameters under those aliases. The userAgent argument is sent as a header named
        /// exactly UserAgent.
        /// </summary>
        [Get("/repositories/{owner}")]
        Task<BitbucketEntityCollection<Repository>> GetByOwner([Header("UserAgent")] string userAgent, [AliasAs("owner")] string owner, [AliasAs("page")] int? page = null, [AliasAs("pagelen")] int? pageLen = null, [AliasAs("q")] string query = null, [AliasAs("sort")] string sort = null);
        /// <summary>
        /// Sends the same request as GetByOwner but returns the response body as an unparsed
        /// string.
        /// </summary>
        [Get("/repositories/{owner}")]
        Task<string> GetByOwnerJson([Header("UserAgent")] string userAgent, [AliasAs("owner")] string owner, [AliasAs("page")] int? page, [AliasAs("pagelen")] int? pageLen, [AliasAs("q")] string query, [AliasAs("sort")] string sort);

        [Get("/repositories/{owner}/{repoSlug}")]
        Task<Repository> Get([Header("UserAgent")] string userAgent, [AliasAs("owner")] string owner, [AliasAs("repoSlug")] string repoSlug);
        [Get("/repositories/{owner}/{repoSlug}")]
        Task<string> GetJson([Header("UserAgent")] string userAgent, [AliasAs("owner")] string owner, [AliasAs("repoSlug")] string repoSlug);

        [Post("/repositories/{owner}/{repoSlug}")]
        [Headers("Content-Type: application/json;")]
        Task<Repository> Post([Header("UserAgent")] string userAgent, [AliasAs("owner")] string owner, [AliasAs("repoSlug")] string repoSlug, [Body] Repository repository);
    }
}
