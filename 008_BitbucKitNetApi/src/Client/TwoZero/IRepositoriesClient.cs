/*
 * Declares asynchronous repository operations that return Repository and BitbucketEntityCollection
 * models. The four-value Get overload takes the same page, page length, query and sort values that
 * CollectionRequestParameters bundles.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;

namespace BitbucKit.Net.Api.Client.TwoZero
{
    public interface IRepositoriesClient
    {
        Task<BitbucketEntityCollection<Repository>> Get(string owner);
        Task<BitbucketEntityCollection<Repository>> Get(string owner, CollectionRequestParameters requestParameters);
        Task<BitbucketEntityCollection<Repository>> Get(string owner, int? page, int? pageLen, string query, string sort);
        Task<Repository> Get(string owner, string repoSlug);
        Task<Repository> Post(string owner, string repoSlug, Repository repository);
    }
}
