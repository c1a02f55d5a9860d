/*
 * Declares asynchronous reads of paged Repositories, optionally narrowed by name, project name,
 * permission, visibility, limit and start.
 */
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Model.OneZero;

namespace BitbucKitServer.Net.Api.Client.OneZero {
    public interface IReposClient {
        Task<Repositories> Get();
        Task<Repositories> Get(int limit, int start);
        Task<Repositories> Get(string name, string projectname, string permission, string visibility, int limit, int start);
    }
}
