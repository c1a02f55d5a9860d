using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Model;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Identity;
using SourceTree.Utils;
using SourceTree.Web;
using Atlassian.Utilities.Attributes;

namespace SourceTree.Api.Host.Scm
{
    /// <summary>
    /// Task-based host contract. Every listing and creation call returns a HostCallResult wrapper.
    /// </summary>
    [ExperimentalApi]
    public interface IScmHost : IIdentityHost
    {
        /// <summary>
        /// Implementing hosts must provide a method to instantiate the fused instance object required by the host.
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        IScmHostInstance CreateScmInstance(Uri baseUri, Protocol protocol);
        IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol);

        /// <summary>
        /// HostingHandler passes SelectedGrouping as the grouping, along with a page number and the
        /// search text.
        /// </summary>
        Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForGroupings(
            HostingRepoListParams parameters, HostedUserGrouping grouping, int? pageToRequest, string searchFor);

        Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForUser(
            HostingRepoListParams parameters,int? pageToRequest, string searchFor);

        /// <summary>
        /// The groupings returned here are the values SelectedGrouping holds.
        /// </summary>
        Task<HostCallResult<PaginatedCollection<HostedUserGrouping>>> ListGroupingsForUser(
            HostingRepoListParams parameters, int? pageToRequest);

        /// <summary>
        /// Followed repositories come back as a plain sequence, not a PaginatedCollection, even
        /// though a page is requested.
        /// </summary>
        Task<HostCallResult<IEnumerable<HostedRepo>>> ListRepositoriesUserFollows(
            HostingRepoListParams parameters, int? pageToRequest);

        Task<HostCallResult<HostedRepo>> CreateRepository(IAccount selectedAccount, string name, string selectedOwner,
            string description, string homePage, bool isPrivate, RepoType selectedRepoType);

        IEnumerable<string> SupportedDvcses { get; } 

        bool SupportsPersonalRepositories { get; }

        /// <summary>
        /// provides a method to retrieve an external file (possibly requiring an authenticated request)
        /// </summary>
        /// <param name="account"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        Task<byte[]> LoadFileAsync(IAccount account, Uri address);

        /// <summary>
        /// tries to determine the project's avatar url, based on remote links passed in
        /// </summary>
        /// <param name="remoteLinks"></param>
        /// <returns></returns>
        Uri GetProjectAvatarUri(IEnumerable<RepositoryRemoteProjectLink> remoteLinks);

        /// <summary>
        /// returns a project specific "Pull Request" URI, given the information available to Sourcetree regarding the repository/project
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="remoteUrl"></param>
        /// <param name="remoteBranch"></param>
        /// <param name="commitSha"></param>
        /// <returns></returns>
        Uri GetPullRequestUri(string baseUrl, string remoteUrl, string remoteBranch, string commitSha);

        /// <summary>
        /// Given information to identify a particular Project (or repo) stored on the Host, offer a URL to access 
        /// the specific project page.
        /// </summary>
        /// <param name="account"></param>
        /// <param name="projectLink"></param>
        /// <returns></returns>
        string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink);

		/// <summary>
		/// Returns a pair of strings for the given authentication scheme.
		/// </summary>
		Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme);
		bool AllowOrganizationRepos { get; }
    }
}
