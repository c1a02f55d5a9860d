/*
 * Declares asynchronous calls for paged Users, either filtered or driven by QueryParameters, for
 * one User or their Repositories by slug, and for posting a Repository under a user slug.
 */
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Model.OneZero;
using BitbucKitServer.Net.Api.Model.Request;

namespace BitbucKitServer.Net.Api.Client.OneZero
{
    public interface IUsersClient
    {
        Task<Users> Get();
        Task<Users> Get(string filter, int limit, int start);
        Task<Users> Get(QueryParameters parameters);
        Task<User> GetUser(string userSlug);
        Task<Repositories> GetUserRepositories(string userSlug);
        Task<Repository> PostRepository(string userSlug, Repository repository); 
    }
}
