/*
 * Declares asynchronous calls for paged Projects and a project's paged Repositories, each
 * overloaded by defaults, limit and start, or QueryParameters, plus posting a Repository under a
 * project slug.
 */
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Model.OneZero;
using BitbucKitServer.Net.Api.Model.Request;

namespace BitbucKitServer.Net.Api.Client.OneZero {
    public interface IProjectsClient {
        Task<Projects> Get();
        Task<Projects> Get(int limit, int start);
        Task<Projects> Get(QueryParameters parameters);
        Task<Repositories> GetRepositories(string projectSlug);
        Task<Repositories> GetRepositories(string projectSlug, QueryParameters parameters);
        Task<Repositories> GetRepositories(string projectSlug, int limit, int start);
        Task<Repository> PostRepository(string projectSlug, Repository repository);
    }
}
