/*
 * Declares a Refit HTTP contract for user endpoints, from which Refit generates the client that
 * issues each GET or POST relative to its base address. Each call sends the caller's value in a
 * header named UserAgent. The list routes come in pairs, where the Json variant returns the raw
 * response body as a string.
 */
namespace BitbucKitServer.Net.Refit.Client.OneZero
{
    using global::Refit;
    using System.Threading.Tasks;

    using BitbucKitServer.Net.Api.Model.OneZero;

    public interface IUsersApi
    {
        /// <summary>
        /// Refit sends the unattributed filter, limit and start arguments as query string values.
        /// </summary>
        [Get("/users")]
        Task<Users> Get(
            [Header("UserAgent")] string userAgent,
            string filter,
            int limit,
            int start);

        [Get("/users")]
        Task<string> GetJson(
            [Header("UserAgent")] string userAgent,
            string filter,
            int limit,
            int start);

        [Get("/users/{userSlug}")]
        Task<User> GetUser(
            [Header("UserAgent")] string userAgent,
            [AliasAs("userSlug")] string userSlug);

        [Get("/users/{userSlug}")]
        Task<User> GetUserJson(
            [Header("UserAgent")] string userAgent,
            [AliasAs("userSlug")] string userSlug);

        [Get("/users/{userSlug}/repos")]
        Task<Repositories> GetUserRepositories(
            [Header("UserAgent")] string userAgent,
            [AliasAs("userSlug")] string userSlug, int limit, int start);

        [Get("/users/{userSlug}/repos")]
        Task<string> GetUserRepositoriesJson(
            [Header("UserAgent")] string userAgent,
            [AliasAs("userSlug")] string userSlug, int limit, int start);

        /// <summary>
        /// Refit serializes the repository into the request body and deserializes the response into
        /// a Repository.
        /// </summary>
        [Post("/users/{userSlug}/repos")]
        Task<Repository> PostRepository(
            [Header("UserAgent")] string userAgent,
            [AliasAs("userSlug")] string userSlug, [Body] Repository repository);
    }
}
