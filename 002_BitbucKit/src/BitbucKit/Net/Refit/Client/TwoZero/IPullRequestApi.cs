using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;
using Refit;

namespace BitbucKit.Net.Refit.Client.TwoZero
{
    /// <summary>
    /// Defines a Bitbucket RESTful API for pull request operations
    /// </summary>
    public interface IPullRequestApi
    {
        /// <summary>
        /// Gets pull requests by owner/repo_slug
        /// </summary>
        [Get("/repositories/{username}/{repo_slug}/pullrequests?fields=%2Bvalues.participants")]
        Task<BitbucketEntityCollection<PullRequest>> Get([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("page")] int? page = null,
            [AliasAs("pagelen")] int? pageLen = null,
            [AliasAs("q")] string query = null,
            [AliasAs("sort")] string sort = null);


        /// <summary>
        /// List the open pull requests whose destination branch contains a specific commit.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Username of the desired repository.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="commit">The commit hash.</param>
        /// <param name="page">(optional) Page number. Sometimes the list is very long and the result is paged.</param>
        /// <param name="pageLen">(optional) Page length. Default is 10.</param>
        /// <param name="query">
        /// (optional) Filtering criteria. See <a href="https://goo.gl/8VnjGO">the "Filtering criteria" section of Bitbucket's REST API reference</a>
        /// for supported fields and grammar.
        /// </param>
        /// <param name="sort">(optional) The field to sort by.</param>
        [Get("/repositories/{username}/{repo_slug}/commit/{commit}/pullrequests")]
        Task<BitbucketEntityCollection<PullRequest>> GetByCommit([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("commit")] string commit,
            [AliasAs("page")] int? page = null,
            [AliasAs("pagelen")] int? pageLen = null,
            [AliasAs("q")] string query = null,
            [AliasAs("sort")] string sort = null);

        /// <summary>
        /// Gets pull request comments.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="pullRequestId">The pull request identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="pageLen">Length of the page.</param>
        /// <param name="query">The query.</param>
        /// <param name="sort">The sort.</param>
        [Get("/repositories/{username}/{repo_slug}/pullrequests/{pull_request_id}/comments")]
        Task<BitbucketEntityCollection<Comment>> GetComments([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("pull_request_id")] string pullRequestId,
            [AliasAs("page")] int? page = null,
            [AliasAs("pagelen")] int? pageLen = null,
            [AliasAs("q")] string query = null,
            [AliasAs("sort")] string sort = null);

        /// <summary>
        /// Gets the diff stat.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="pullRequestId">The pull request identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="pageLen">Length of the page.</param>
        /// <param name="query">The query.</param>
        /// <param name="sort">The sort.</param>
        [Get("/repositories/{username}/{repo_slug}/pullrequests/{pull_request_id}/diffstat")]
        Task<BitbucketEntityCollection<RepositoryDiffStat>> GetDiffStat([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("pull_request_id")] string pullRequestId,
            [AliasAs("page")] int? page = null,
            [AliasAs("pagelen")] int? pageLen = null,
            [AliasAs("q")] string query = null,
            [AliasAs("sort")] string sort = null);

        /// <summary>
        /// Gets the raw file diff.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="pullRequestId">The pull request identifier.</param>
        /// <param name="filePath">The file path.</param>
        [Get("/repositories/{username}/{repo_slug}/pullrequests/{pull_request_id}/diff")]
        Task<string> GetRawFileDiff([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("pull_request_id")] string pullRequestId,
            [AliasAs("path")] string filePath);

        /// <summary>
        /// Approves the pull request.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="pullRequestId">The pull request identifier.</param>
        [Post("/repositories/{username}/{repo_slug}/pullrequests/{pull_request_id}/approve")]
        Task<Participant> Approve([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("pull_request_id")] string pullRequestId);

        /// <summary>
        /// Un-Approves the pull request.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="pullRequestId">The pull request identifier.</param>
        [Delete("/repositories/{username}/{repo_slug}/pullrequests/{pull_request_id}/approve")]
        Task UnApprove([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("pull_request_id")] string pullRequestId);

        /// <summary>
        /// Submits the comment.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="repoSlug">The repo slug.</param>
        /// <param name="pullRequestId">The pull request identifier.</param>
        /// <param name="theComment">The comment.</param>
        [Post("/repositories/{username}/{repo_slug}/pullrequests/{pull_request_id}/comments")]
        Task SubmitComment([Header("UserAgent")] string userAgent,
            [AliasAs("username")] string userName,
            [AliasAs("repo_slug")] string repoSlug,
            [AliasAs("pull_request_id")] int pullRequestId,
            [Body] CommentReply theComment);
    }
}
