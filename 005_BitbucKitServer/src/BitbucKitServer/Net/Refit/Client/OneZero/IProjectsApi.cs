/*
 * Refit calls for projects: a paged project list, a paged repository list within one project, and
 * creating a repository under a project.
 */
namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    using BitbucKitServer.Net.Api.Model.OneZero;
    using System.Threading.Tasks;
    using global::Refit;

    public interface IProjectsApi
    {
        /// <summary>
        /// Refit sends parameters not bound to the path or a header, here limit and start, as
        /// query-string values.
        /// </summary>
        [Get("/projects")]
        Task<Projects> Get([Header("UserAgent")] string userAgent, int limit, int start);

        [Get("/projects")]
        Task<string> GetJson([Header("UserAgent")] string userAgent, int limit, int start);

        /// <summary>
        /// projectKey fills the {projectKey} path segment, and the Json twin returns the same
        /// response unparsed.
        /// </summary>
        [Get("/projects/{projectKey}/repos")]
        Task<Repositories> GetRepositories([Header("UserAgent")] string userAgent, [AliasAs("projectKey")] string projectKey, [AliasAs("limit")] int limit, [AliasAs("start")] int start);

        [Get("/projects/{projectKey}/repos")]
        Task<string> GetRepositoriesJson([Header("UserAgent")] string userAgent, [AliasAs("projectKey")] string projectKey, [AliasAs("limit")] int limit, [AliasAs("start")] int start);

        /// <summary>
        /// The repository is serialized as the request body, and the reply is deserialized back
        /// into a Repository.
        /// </summary>
        [Post("/projects/{projectKey}/repos")]
        Task<Repository> PostRepository([Header("UserAgent")] string userAgent, [AliasAs("projectKey")] string projectKey, [Body] Repository repository);
    }
}
