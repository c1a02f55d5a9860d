/*
 * Declares the Refit contract for endpoints about the authenticated user: profile, emails,
 * repository permissions, teams and workspaces.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;
using Refit;

namespace BitbucKit.Net.Refit.Client.TwoZero
{
    public interface IUserApi
    {
        [Get("/user")]
        Task<UserProfile> Get([Header("UserAgent")] string userAgent);
        [Get("/user/emails")]
        Task<BitbucketEntityCollection<UserEmail>> GetEmails([Header("UserAgent")] string userAgent);
        /// <summary>
        /// Returns the /user response body as raw JSON text.
        /// </summary>
        [Get("/user")]
        Task<string> GetJson([Header("UserAgent")] string userAgent);
        /// <summary>
        /// Unlike the repository listing, page and pagelen are non-nullable here, so they are
        /// always sent. The fields argument is added as a plain query parameter.
        /// </summary>
        [Get("/user/permissions/repositories")]
        Task<BitbucketEntityCollection<RepositoryPermission>> GetAllRepositories([Header("UserAgent")] string userAgent, [AliasAs("owner")] string owner, [AliasAs("page")] int page, [AliasAs("pagelen")] int pageLen, [AliasAs("q")] string query, [AliasAs("sort")] string sort, [Query] string fields);
        /// <summary>
        /// Without an explicit role, the request asks for teams with role=member.
        /// </summary>
        [Get("/teams")]
        Task<BitbucketEntityCollection<UserProfile>> GetTeams([Header("UserAgent")] string userAgent, [AliasAs("role")] string role = "member");
        [Get("/user/workspaces")]
        Task<BitbucketEntityCollection<WorkspaceAccessResponse>> GetWorkspaces([Header("UserAgent")] string userAgent, [AliasAs("page")] int page, [AliasAs("pagelen")] int pageLen, [AliasAs("role")] string role);
    }
}
