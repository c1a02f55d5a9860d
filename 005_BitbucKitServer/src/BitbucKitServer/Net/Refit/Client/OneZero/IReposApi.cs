/*
 * Refit call for repository search across all projects, filtered by name, project name, permission
 * and visibility and paged by limit and start, returned as typed objects or raw JSON.
 */
namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    using BitbucKitServer.Net.Api.Model.OneZero;
    using System.Threading.Tasks;
    using global::Refit;

    public interface IReposApi
    {
        [Get("/repos")]
        Task<Repositories> GetRepositories([Header("UserAgent")] string userAgent, string name, string projectname, string permission, string visibility, int limit, int start);

        [Get("/repos")]
        Task<string> GetRepositoriesJson([Header("UserAgent")] string userAgent, string name, string projectname, string permission, string visibility, int limit, int start);
    }
}
