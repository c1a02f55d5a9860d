/*
 * Connects the host interfaces to the GitHub REST API through an Octokit client, for listing the
 * user's, organisation and watched repositories, creating repositories, checking a login and
 * reading the current user's profile. Each operation first gets a client from the abstract
 * GetClient, which a subclass supplies from an account and an optional secret. Results are mapped
 * from Octokit Repository objects into HostedRepo values. Most operations wrap any failure in an
 * exception from the shared RestApiExceptionGenerator. The two user-details methods instead return
 * a failed result for an ApiException. Subclasses supply identity, authentication schemes,
 * instance creation and pull request URIs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Octokit;
using Repository = Octokit.Repository;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.Web;
using SourceTree.Api.Account;

namespace SourceTree.Host.GitHub
{
    public abstract class AbstractGitHubHost : IScmHost, IIdentityHost
    {
        /// <summary>
        /// Page size used by every listing and search request, and the divisor when the number of
        /// search pages is worked out.
        /// </summary>
        protected static readonly int RepoPageLimit = 30;

        /// <summary>
        /// Matches one or more characters with no '@' anywhere, so an email address is not accepted
        /// as a username.
        /// </summary>
        protected static readonly string UsernameFormatPattern = @"^[^@]+$";

        protected static readonly Regex UsernameFormatRegex = new Regex(UsernameFormatPattern);

        /// <summary>
        /// Shared by all operations to turn a caught exception into one carrying a message and the
        /// account it failed for.
        /// </summary>
        protected static readonly RestApiExceptionGenerator RestApiExceptionGenerator = new RestApiExceptionGenerator();

        /// <summary>
        /// Leaves WebManager, ConfigurationManager and CredentialsAdapter null, so members that
        /// read them, such as UserAgent, need the other constructor.
        /// </summary>
        protected AbstractGitHubHost()
        {
        }

        /// <summary>
        /// All three dependencies are required and each null argument throws ArgumentNullException;
        /// the Import attribute names the composition contract used to fill the credentials
        /// adapter.
        /// </summary>
        protected AbstractGitHubHost(IWebManager webManager, IConfigurationManager configurationManager,
            [Import(typeof(ICredentialsAdapter<Credentials>))]
            ICredentialsAdapter<Credentials> credentialsAdapter)
        {
            WebManager = webManager ?? throw new ArgumentNullException(nameof(webManager));
            ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            CredentialsAdapter = credentialsAdapter ?? throw new ArgumentNullException(nameof(credentialsAdapter));
        }

        public abstract string Id { get; }

        public abstract string DisplayName { get; }

        public abstract string IconName { get; }

        public abstract IEnumerable<IAuthenticationScheme> SupportedAuthSchemes { get; }

        public abstract IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol);

        public abstract IScmHostInstance CreateScmInstance(Uri baseUri, Protocol protocol);

        /// <summary>
        /// The secret may be null, which is what the one-argument GetClient overload passes.
        /// </summary>
        internal abstract Task<GitHubClient> GetClient(IAccount account, string secret);

        public abstract Uri GetPullRequestUri(string baseUrl, string repoSlug, string ownerOrProject, string remoteBranch, string commitSha);

        public abstract string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink);

        protected IWebManager WebManager { get; }

        protected IConfigurationManager ConfigurationManager { get; }

        internal ICredentialsAdapter<Credentials> CredentialsAdapter { get; }

        #region IHost Implementation

        public string UsernamePattern => UsernameFormatPattern;

        public Regex UsernameRegex => UsernameFormatRegex;

        public string UserAgent => WebManager.ApplicationUserAgent;

        /// <summary>
        /// Returns the same pair of localised messages whatever scheme is passed in.
        /// </summary>
        public Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme) =>
            new Tuple<string, string>(Localisation.Messages.HelpLoginMsg, Localisation.Messages.HelpCommunityLinkMsg);

        public bool SupportsPersonalRepositories { get; } = true;

        public bool AllowOrganizationRepos => true;

        #endregion

        #region IScmHost Implementation

        /// <summary>
        /// The string goes through the Uri constructor, so a malformed URL throws before any
        /// instance is created.
        /// </summary>
        public IHostInstance CreateInstance(string url)
        {
            return CreateInstance(new Uri(url));
        }

        public IHostInstance CreateInstance(Uri uri)
        {
            // Instances made through the generic host interface are always created for HTTPS.
            return CreateScmInstance(uri, Protocol.HTTPS);
        }

        /// <summary>
        /// Holds the single entry "git".
        /// </summary>
        public IEnumerable<string> SupportedDvcses { get; } = new List<string> { "Git".ToLower() };

        /// <summary>
        /// Returns one page of an organisation's repositories, or of search results limited to that
        /// organisation. Without search text it sends two requests: one for the requested page and
        /// one for the page after it, only to learn whether more exist.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForGroupings(
            HostingRepoListParams parameters, HostedUserGrouping grouping, int? pageToRequest, string searchFor)
        {
            var repoList = new List<HostedRepo>();
            bool hasMore;

            try
            {
                var client = await GetClient(parameters.Account);

                IReadOnlyCollection<Repository> repos;
                if (string.IsNullOrEmpty(searchFor))
                {
                    // PageCount = 1 stops Octokit from following further pages, so at most
                    // RepoPageLimit repositories come back.
                    var options = new ApiOptions { PageCount = 1, StartPage = pageToRequest, PageSize = RepoPageLimit };
                    var nextPage = await client.Repository.GetAllForOrg(grouping.Login, options);
                    repos = nextPage;

                    // Probe for the following page; hasMore is true when it holds at least one
                    // repository.
                    var nextPageOptions = new ApiOptions() { PageCount = 1, StartPage = pageToRequest + 1, PageSize = RepoPageLimit };
                    nextPage = await client.Repository.GetAllForOrg(grouping.Login, nextPageOptions);
                    hasMore = nextPage.Count > 0;
                }
                else
                {
                    // Joins the search text and the organisation qualifier, e.g. "tool" for
                    // organisation "myorg" gives "tool+org:myorg".
                    var query = $"{searchFor}+org:{grouping.Login}";
                    // A null page is sent as 0.
                    var repoSearch = await client.Search.SearchRepo(
                            new SearchRepositoriesRequest(query)
                            {
                                Page = pageToRequest ?? default(int),
                                PerPage = RepoPageLimit
                            });
                    repos = repoSearch.Items;
                    // Search paging is derived from the reported total rounded up to whole pages,
                    // e.g. a total of 65 with 30 per page gives 3, so more is reported while the
                    // requested page is below 3; a null page counts as 0.
                    hasMore = ((repoSearch.TotalCount + RepoPageLimit - 1) / RepoPageLimit) > (pageToRequest ?? 0);
                }

                // Every repository is grouped under the organisation login rather than under its
                // owner.
                foreach (var repo in repos)
                {
                    var owner = GetFriendlyRepoOwnerName(repo);
                    var group = grouping.Login;

                    repoList.Add(new HostedRepo(
                        parameters.Account, repo.Name, repo.Id.ToString(), "git", "origin",
                        repo.HtmlUrl, repo.CloneUrl, repo.SshUrl, owner, string.Empty, group, repo.Description,
                        repo.Private, null, null, repo.Language));
                }
            }
            catch (Exception ex)
            {
                // Any exception in the try block, including one raised while mapping, is rethrown
                // as a generated exception naming the stored username.
                throw RestApiExceptionGenerator.GenerateException(
                    string.Format("Failed to list repositories for organisations for user [{0}]",
                        parameters.Account.Credentials.Username), ex, parameters.Account);
            }

            return new HostCallResult<PaginatedCollection<HostedRepo>>(
                new PaginatedCollection<HostedRepo>(repoList, hasMore));
        }

        /// <summary>
        /// Lists only repositories the current user owns, or searches them by the login the API
        /// reports. User.Current is called even when no search text is given.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForUser(
            HostingRepoListParams parameters, int? pageToRequest, string searchFor)
        {
            var repoList = new List<HostedRepo>();
            bool hasMore;

            try
            {
                var client = await GetClient(parameters.Account);

                var currentUser = await client.User.Current();

                IReadOnlyCollection<Repository> repos;
                if (string.IsNullOrEmpty(searchFor))
                {
                    var options = new ApiOptions { PageCount = 1, StartPage = pageToRequest, PageSize = RepoPageLimit };
                    // The Owner affiliation leaves out repositories the user reaches as a
                    // collaborator or organisation member.
                    var request = new RepositoryRequest { Affiliation = RepositoryAffiliation.Owner };
                    var nextPage = await client.Repository.GetAllForCurrent(request, options);
                    repos = nextPage;

                    var nextPageOptions = new ApiOptions() { PageCount = 1, StartPage = pageToRequest + 1, PageSize = RepoPageLimit };
                    nextPage = await client.Repository.GetAllForCurrent(request, nextPageOptions);
                    hasMore = nextPage.Count > 0;
                }
                else
                {
                    // The "user:" qualifier takes the login returned by the API, not the stored
                    // credentials username.
                    var repoSearch = await client.Search.SearchRepo(new SearchRepositoriesRequest($"{searchFor}+user:{currentUser.Login}") { Page = pageToRequest ?? default(int), PerPage = RepoPageLimit });
                    repos = repoSearch.Items;
                    // Same rounding as in the organisation search: a total of 31 at 30 per page
                    // gives 2 pages, so requested page 1 reports more and page 2 does not.
                    hasMore = ((repoSearch.TotalCount + RepoPageLimit - 1) / RepoPageLimit) > (pageToRequest ?? 0);
                }

                foreach (var repo in repos)
                {
                    var owner = GetFriendlyRepoOwnerName(repo);
                    // The group is the owner's login only when it differs from the stored
                    // username, so owned repositories normally get an empty group.
                    var group = GetGroupName(owner, parameters);
                    // HtmlUrl is passed in both the web URL and the clone URL positions here.
                    repoList.Add(new HostedRepo(
                        parameters.Account, repo.Name, repo.Id.ToString(), "git", "origin",
                        repo.HtmlUrl, repo.HtmlUrl, repo.SshUrl, owner, string.Empty, group, repo.Description,
                        repo.Private, null, null, repo.Language));
                }
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException(
                    string.Format("Failed to list repositories for user [{0}]",
                        parameters.Account.Credentials.Username), ex, parameters.Account);
            }

            return new HostCallResult<PaginatedCollection<HostedRepo>>(
                new PaginatedCollection<HostedRepo>(repoList, hasMore));
        }

        /// <summary>
        /// Fetches all of the user's organisations in one call, maps each one to a grouping keyed
        /// by its numeric id as a string, and always reports that no more pages exist.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedUserGrouping>>> ListGroupingsForUser(
            HostingRepoListParams parameters, int? pageToRequest)
        {
            var orgList = new List<HostedUserGrouping>();
            try
            {
                var client = await GetClient(parameters.Account);
                var orgs = await client.Organization.GetAllForCurrent();
                foreach (var org in orgs)
                {
                    orgList.Add(new HostedUserGrouping(org.Id.ToString(), org.Login, org.Url, org.AvatarUrl));
                }
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException(
                    string.Format("Failed to list organizations for user [{0}]",
                        parameters.Account.Credentials.Username), ex, parameters.Account);
            }

            return new HostCallResult<PaginatedCollection<HostedUserGrouping>>(
                new PaginatedCollection<HostedUserGrouping>(orgList, false));
        }

        /// <summary>
        /// Lists one page of the repositories the current user watches. It returns a plain
        /// collection, so the caller gets no indication of further pages.
        /// </summary>
        public async Task<HostCallResult<IEnumerable<HostedRepo>>> ListRepositoriesUserFollows(
            HostingRepoListParams parameters, int? pageToRequest)
        {
            var repoList = new List<HostedRepo>();
            try
            {
                var client = await GetClient(parameters.Account);
                // A null pageToRequest leaves StartPage null, so Octokit uses its default start
                // page.
                var options = new ApiOptions { PageCount = 1, PageSize = RepoPageLimit, StartPage = pageToRequest };
                var repos = await client.Activity.Watching.GetAllForCurrent(options);
                foreach (var repo in repos)
                {
                    var owner = GetFriendlyRepoOwnerName(repo);
                    var group = GetGroupName(owner, parameters);
                    repoList.Add(new HostedRepo(
                        parameters.Account, repo.Name, repo.Id.ToString(), "git", "origin",
                        repo.HtmlUrl, repo.CloneUrl, repo.SshUrl, owner, string.Empty, group, repo.Description,
                        repo.Private, null, null, repo.Language));
                }
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException(
                    string.Format("Failed to list repositories followed by user [{0}]",
                        parameters.Account.Credentials.Username), ex, parameters.Account);
            }

            return new HostCallResult<IEnumerable<HostedRepo>>(repoList);
        }

        /// <summary>
        /// Creates a repository under the user's own account or under a named owner. It maps the
        /// created repository back with an empty group and the owner login reported by the API.
        /// </summary>
        public async Task<HostCallResult<HostedRepo>> CreateRepository(IAccount account, string name,
            string selectedOwner, string description, string homePage, bool isPrivate, RepoType selectedRepoType)
        {
            try
            {
                var client = await GetClient(account);

                var newRepository = new NewRepository(name)
                { Description = description, Homepage = homePage, Private = isPrivate };

                Repository result;
                // A null, empty or whitespace owner, or one exactly equal to the stored username
                // (ordinal, case-sensitive), creates a personal repository; any other value goes
                // to the owner-specific Create overload.
                if (string.IsNullOrWhiteSpace(selectedOwner) || selectedOwner.Equals(account.Credentials.Username))
                {
                    result = await client.Repository.Create(newRepository);
                }
                else
                {
                    result = await client.Repository.Create(selectedOwner, newRepository);
                }

                return new HostCallResult<HostedRepo>(new HostedRepo(
                    account, result.Name, result.Id.ToString(), "git", "origin", result.HtmlUrl,
                    result.HtmlUrl, result.SshUrl, result.Owner.Login, string.Empty, string.Empty,
                    result.Description, result.Private, null, null, result.Language));
            }
            catch (Exception ex)
            {
                // This message is localised and includes both the username and the requested
                // repository name.
                throw RestApiExceptionGenerator.GenerateException(
                    string.Format(Localisation.Messages.FailedToCreateRepository,
                        account.Credentials.Username, name), ex, account);
            }
        }

        /// <summary>
        /// Passes a null secret, so the subclass's GetClient decides which stored credentials to
        /// use.
        /// </summary>
        public async Task<HostCallResult<bool>> CheckLogin(IAccount account)
        {
            return await CheckLogin(account, null);
        }

        /// <summary>
        /// Treats a successful request for the user's email addresses as proof the login works. It
        /// returns true on success and throws through the generator on any failure, so it never
        /// returns false.
        /// </summary>
        public async Task<HostCallResult<bool>> CheckLogin(IAccount account, string secret)
        {
            try
            {
                var client = await GetClient(account, secret);
                await client.User.Email.GetAll();
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException(
                    string.Format("Failed to check login for user [{0}]",
                        account.Credentials.Username), ex, account);
            }

            return new HostCallResult<bool>(true);
        }

        /// <summary>
        /// Reads the avatar, display name and login for a secret that may not be stored yet. Only
        /// an ApiException becomes a failed result with its status code; any other exception
        /// propagates, and Email is not copied here.
        /// </summary>
        public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, string secret)
        {
            // Starts from credentials with an empty username, which are filled from the API
            // response only if the call succeeds.
            var userDetails = new BasicAuthCredentials(string.Empty);

            try
            {
                var client = await GetClient(account, secret);
                var result = await client.User.Current();

                userDetails.AvatarURL = result.AvatarUrl;
                userDetails.DisplayName = result.Name;
                userDetails.Username = result.Login;
            }
            catch (ApiException ex)
            {
                return new HostCallResult<IUserCredentials>(null, false, ex.StatusCode, ex, ex.Message);
            }

            return new HostCallResult<IUserCredentials>(userDetails);
        }

        /// <summary>
        /// Same as the secret-taking overload but uses stored credentials, and also copies the
        /// email address the API reports.
        /// </summary>
        public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account)
        {
            var userDetails = new BasicAuthCredentials(string.Empty);

            try
            {
                var client = await GetClient(account);
                var result = await client.User.Current();

                userDetails.AvatarURL = result.AvatarUrl;
                userDetails.DisplayName = result.Name;
                userDetails.Username = result.Login;
                userDetails.Email = result.Email;
            }
            catch (ApiException ex)
            {
                return new HostCallResult<IUserCredentials>(null, false, ex.StatusCode, ex, ex.Message);
            }

            return new HostCallResult<IUserCredentials>(userDetails);
        }

        /// <summary>
        /// Convenience overload with a null secret, used by every listing and creation method.
        /// </summary>
        internal async Task<GitHubClient> GetClient(IAccount account)
        {
            return await GetClient(account, null);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A repository without an owner gets an empty owner name instead of null.
        /// </summary>
        private string GetFriendlyRepoOwnerName(Repository repo)
        {
            return repo.Owner != null ? repo.Owner.Login : string.Empty;
        }

        /// <summary>
        /// Example: with stored username "dev", owner "dev" gives "" and owner "team" gives "team";
        /// the comparison is ordinal and case-sensitive.
        /// </summary>
        private string GetGroupName(string owner, HostingRepoListParams parameters)
        {
            return owner != null && !owner.Equals(parameters.Account.Credentials.Username) ? owner : string.Empty;
        }

        #endregion

        #region Identity implementation

        /// <summary>
        /// Completes at once with null; nothing is downloaded.
        /// </summary>
        public Task<byte[]> LoadFileAsync(IAccount account, Uri address)
        {
            return Task.FromResult((byte[])null);
        }

        /// <summary>
        /// Always returns null, whatever links are passed.
        /// </summary>
        public Uri GetProjectAvatarUri(IEnumerable<RepositoryRemoteProjectLink> remoteLinks)
        {
            return null;
        }

        /// <summary>
        /// Splits the clone URL into a repository slug and its owner or project with DvcsHelper,
        /// then hands them to the subclass's abstract overload.
        /// </summary>
        public Uri GetPullRequestUri(string baseUrl, string remoteUrl, string remoteBranch, string commitSha)
        {
            DvcsHelper.GetSingleTierRepoSlugAndProjectFromCloneUrl(remoteUrl, out var repoSlug, out var ownerOrProject);
            return GetPullRequestUri(baseUrl, repoSlug, ownerOrProject, remoteBranch, commitSha);
        }
        #endregion
    }
}
