/*
 * Connects the application's hosting abstractions to a Bitbucket Server REST API 1.0 endpoint. It
 * lists repositories and projects, creates repositories, checks logins and reads user details, and
 * builds the web, clone, avatar and pull-request addresses. Most calls follow the same path. They
 * take an API client for the account, read the server's application properties once to learn its
 * version, and turn the username into a slug for that version. They then call the API and map each
 * returned repository to a HostedRepo through CreateHostedRepo, which picks clone addresses from
 * links, a legacy URL or a generated form. The per-account client cache and the cached application
 * properties are shared by all calls on an instance, and every API failure is rethrown through
 * RefitApiExceptionGenerator with the account attached.
 */
using BitbucKitServer.Net.Api.Model.OneZero;
using Repository = BitbucKitServer.Net.Api.Model.OneZero.Repository;
using Microsoft.Extensions.Logging;
using Refit;
using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.Web;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace SourceTree.Host.Bitbucket.Server
{
    /// <summary>
    /// MEF exports the host as IHost, as IScmHost, and as IScmHost under the contract name
    /// "bitbucket_server", so importers can ask for it by that name.
    /// </summary>
    [Export(typeof(IHost))]
    [Export(typeof(IScmHost))]
    [Export("bitbucket_server", typeof(IScmHost))]
    public class BitbucketServerHost : IScmHost, IIdentityHost
    {
        /// <summary>
        /// Also serves as Id and as the source of GetHashCode, so any two instances of this class
        /// hash and compare as equal.
        /// </summary>
        public const string Name = "bitbucket_server";
        public bool SupportsPersonalRepositories { get; } = true;
        public IEnumerable<string> SupportedDvcses { get; } = new List<string> { "git" };

        private static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.GetLogger(typeof(BitbucketServerHost));
        /// <summary>
        /// ".*" matches every string, so UsernameRegex accepts any username, including an empty
        /// one.
        /// </summary>
        private static readonly string UsernameFormatPattern = ".*";
        private static readonly Regex UsernameFormatRegex = new Regex(UsernameFormatPattern);
        private static readonly RefitApiExceptionGenerator RefitApiExceptionGenerator = new RefitApiExceptionGenerator();
        /// <summary>
        /// Page size for repository listings, and also the multiplier that turns a zero-based page
        /// into an API offset.
        /// </summary>
        private static readonly int RepoPageLimit = 30;

        /// <summary>
        /// Filled by the first successful GetApplicationProperties call and reused by later calls
        /// for every account on this instance, so the server version read first decides how all
        /// later usernames are slugified.
        /// </summary>
        private ApplicationProperties _applicationProperties;
        /// <summary>
        /// Keyed by IAccount, so lookups use the account's own equality. Only GetClient(account)
        /// fills it, with clients built without a secret.
        /// </summary>
        private readonly Dictionary<IAccount, BitbucKitServer.Net.Refit.IBitbucketOneZeroClient> _clientCache = new Dictionary<IAccount, BitbucKitServer.Net.Refit.IBitbucketOneZeroClient>();
        /// <summary>
        /// From this server version upward, SlugifyUsername replaces reserved characters in
        /// usernames.
        /// </summary>
        private static readonly NuGet.SemanticVersion _fixedSlugifyVersion = new NuGet.SemanticVersion("4.6.2");
        /// <summary>
        /// Leaves WebManager, CredentialsAdapter and ConfigurationManager unset, so building
        /// clients or loading files needs an instance made by the importing constructor.
        /// </summary>
        public BitbucketServerHost() { }

        /// <summary>
        /// The credentials adapter is imported by the contract name
        /// "BitbucketServerCredentialsAdapter". Each argument is checked for null before it is
        /// stored.
        /// </summary>
        [ImportingConstructor]
        public BitbucketServerHost(IWebManager webManager,
            SourceTree.Configuration.IConfigurationManager configurationManager,
            [Import("BitbucketServerCredentialsAdapter", typeof(ICredentialsAdapter<Tuple<string, string>>))] ICredentialsAdapter<Tuple<string, string>> credentialsAdapter)
        {
            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => credentialsAdapter);
            CredentialsAdapter = credentialsAdapter;
        }

        /// <summary>
        /// Sent as the first argument of every API call in this class.
        /// </summary>
        public string UserAgent => WebManager.ApplicationUserAgent;

        public IScmHostInstance CreateScmInstance(Uri baseUri, Api.Host.Scm.Model.Protocol protocol)
        {
            return new BitbucketServerInstance(this, baseUri, protocol);
        }

        public IScmHostInstance CreateScmInstance(string baseUrl, Api.Host.Scm.Model.Protocol protocol)
        {
            return new BitbucketServerInstance(this, baseUrl, protocol);
        }

        /// <summary>
        /// The authentication scheme is not consulted, so every scheme gets the same login and
        /// community help messages.
        /// </summary>
        public Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme)
        {
            return new Tuple<string, string>(Messages.HelpLoginMsg, Messages.HelpCommunityLinkMsg);
        }

        public bool AllowOrganizationRepos => true;

        /// <summary>
        /// Lists one page of repositories for a project. The grouping's Login is slugified as if it
        /// were a username and passed as the owner filter.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForGroupings(HostingRepoListParams parameters, HostedUserGrouping grouping, int? pageToRequest, string searchFor)
        {
            var repoList = new List<HostedRepo>();
            var owner = grouping.Login;
            bool hasMore = true;
            try
            {
                var client = GetClient(parameters.Account);
                var page = 1;
                if (pageToRequest.HasValue)
                {
                    page = pageToRequest.Value;
                }
                // Callers number pages from 1 and the API offset is zero-based, so page 1 maps to
                // offset 0, page 3 to offset 60. With no page requested, the first page is read.
                page = page - 1;
                // The version is needed before slugifying. The first call on this instance also
                // makes an anonymous request to fetch it.
                var applicationProperties = await GetApplicationProperties(parameters.Account);
                var userslug = SlugifyUsername(owner, applicationProperties.Result.Version);
                var repos = await client.ReposClient.GetRepositories(UserAgent, searchFor, userslug, "REPO_READ", "", RepoPageLimit, page * RepoPageLimit);
                // A missing IsLastPage counts as the last page.
                hasMore = !(repos.IsLastPage ?? true);
                // A null entry in Values maps to a null HostedRepo, because CreateHostedRepo
                // returns null for a null repository.
                repoList = repos.Values.Select(r => CreateHostedRepo(parameters, r)).ToList();
            }
            catch (Exception ex)
            {
                // Failures from the client, the properties fetch or the mapping are all wrapped
                // with the owner name, so hasMore is never returned from a failed call.
                throw RefitApiExceptionGenerator.GenerateException($"Failed to list repositories for team [{owner}]", ex, parameters.Account);
            }
            return new HostCallResult<PaginatedCollection<HostedRepo>>(new PaginatedCollection<HostedRepo>(repoList, hasMore));
        }


        /// <summary>
        /// Lists the signed-in user's personal repositories. A "~" is put in front of the slug, so
        /// user "jane@corp" on a server at 4.6.2 or later is queried as "~jane_corp".
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForUser(HostingRepoListParams parameters, int? pageToRequest, string searchFor)
        {
            var repoList = new List<HostedRepo>();
            var owner = parameters.Account.Credentials.Username;
            bool hasMore = true;
            try
            {
                var client = GetClient(parameters.Account);
                var page = 1;
                if (pageToRequest.HasValue)
                {
                    page = pageToRequest.Value;
                }
                // As in ListRepositoriesForGroupings, a missing pageToRequest maps to offset 0 and
                // page 2 to offset 30.
                page = page - 1;
                var applicationProperties = await GetApplicationProperties(parameters.Account);
                var userslug = SlugifyUsername(owner, applicationProperties.Result.Version);
                var repos = await client.ReposClient.GetRepositories(UserAgent, searchFor, "~" + userslug, "REPO_READ", "", RepoPageLimit, page * RepoPageLimit);
                hasMore = !(repos.IsLastPage ?? true);
                repoList = repos.Values.Select(r => CreateHostedRepo(parameters, r)).ToList();
            }
            catch (Exception ex)
            {
                throw RefitApiExceptionGenerator.GenerateException($"Failed to list repositories for user [{owner}]", ex, parameters.Account);
            }
            return new HostCallResult<PaginatedCollection<HostedRepo>>(new PaginatedCollection<HostedRepo>(repoList, hasMore));
        }

        /// <summary>
        /// Reads projects in one request of up to 1000 from offset 0. pageToRequest is not used,
        /// and the result always reports that no more pages exist.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedUserGrouping>>> ListGroupingsForUser(HostingRepoListParams parameters, int? pageToRequest)
        {
            var groupsList = new List<HostedUserGrouping>();
            try
            {
                var client = GetClient(parameters.Account);
                Projects projects = await client.ProjectsClient.Get(UserAgent, 1000, 0);
                var projectsCollection = projects.Values;
                if (projectsCollection != null)
                {
                    foreach (Project project in projectsCollection)
                    {
                        // A project without an Id is listed with the id "0".
                        int id = project.Id ?? 0;
                        // Reads the project's first self link directly, so each project must carry
                        // at least one self link or the call fails and is rethrown.
                        groupsList.Add(new HostedUserGrouping(id.ToString(), project.Name, project.Links.Self[0].Href, ""));
                    }
                }

            }
            catch (Exception ex)
            {
                throw RefitApiExceptionGenerator.GenerateException($"Failed to list projects for user [{parameters.Account.Credentials.Username}]", ex, parameters.Account);
            }
            return new HostCallResult<PaginatedCollection<HostedUserGrouping>>(new PaginatedCollection<HostedUserGrouping>(groupsList, false));
        }

        /// <summary>
        /// Always returns an empty list. The Task.Run of an empty action only gives the async
        /// method something to await.
        /// </summary>
        public async Task<HostCallResult<IEnumerable<HostedRepo>>> ListRepositoriesUserFollows(HostingRepoListParams parameters, int? pageToRequest)
        {
            await Task.Run(() => { });
            return new HostCallResult<IEnumerable<HostedRepo>>(new List<HostedRepo>());
        }

        /// <summary>
        /// Creates a repository either under the user or under a project. A null owner defaults to
        /// the account's username.
        /// </summary>
        public async Task<HostCallResult<HostedRepo>> CreateRepository(IAccount account, string name, string owner, string description, string homePage, bool isPrivate, RepoType selectedRepoType)
        {
            try {
                var client = GetClient(account);
                if(owner == null)
                {
                    owner = account.Credentials.Username;
                }
                // The API model takes public visibility, so the private flag is inverted.
                var isPublic = isPrivate == false;
                var newRepository = new BitbucKitServer.Net.Api.Model.OneZero.Repository(
                        name: name,
                        isPublic: isPublic,
                        description: description
                    );
                Repository result;
                // string.Equals is ordinal and case-sensitive, so an owner that differs from the
                // username only in case is posted as a project. Both branches slugify owner by the
                // server version before using it.
                if (owner.Equals(account.Credentials.Username))
                {
                    var applicationProperties = await GetApplicationProperties(account);
                    var userslug = SlugifyUsername(owner, applicationProperties.Result.Version);
                    result = await client.UsersClient.PostRepository(UserAgent, userslug, newRepository);
                }
                else
                {
                    var applicationProperties = await GetApplicationProperties(account);
                    var userslug = SlugifyUsername(owner, applicationProperties.Result.Version);
                    result = await client.ProjectsClient.PostRepository(UserAgent, userslug, newRepository);
                }
                return new HostCallResult<HostedRepo>(CreateHostedRepo(account, result));
            }
            catch (Exception ex)
            {
                // owner here may already be the defaulted username.
                throw RefitApiExceptionGenerator.GenerateException(string.Format(Messages.FailedToCreateRepository, owner, name), ex, account);
            }
        }
        /// <summary>
        /// Returns the cached client for the account, or builds one with no secret so the handler
        /// asks the credentials adapter for the account alone, and caches it.
        /// </summary>
        public virtual BitbucKitServer.Net.Refit.IBitbucketOneZeroClient GetClient(IAccount account)
        {
            BitbucKitServer.Net.Refit.IBitbucketOneZeroClient client = null;
            if (!_clientCache.TryGetValue(account, out client))
            {
                client = GetClient(account, null);
                _clientCache.Add(account, client);
            }
            return client;
        }

        /// <summary>
        /// Builds a new, uncached client on every call. A null or whitespace secret selects the
        /// adapter call without a secret. The handler uses the web manager's custom proxy and
        /// GetBaseUri's REST root as the base address.
        /// </summary>
        public virtual BitbucKitServer.Net.Refit.IBitbucketOneZeroClient GetClient(IAccount account, string secret)
        {
            Func<Task<System.Tuple<string, string>>> fetchCredentialsAction;
            if (string.IsNullOrWhiteSpace(secret))
            {
                fetchCredentialsAction = () => CredentialsAdapter.GetCredentials(account);
            }
            else
            {
                fetchCredentialsAction = () => CredentialsAdapter.GetCredentials(account, secret);
            }
            var httpHandler = new BitbucKitServer.Net.Refit.AuthenticatedHttpClientHandler(fetchCredentialsAction) { Proxy = WebManager.GetCustomProxy() };
            var httpClient = new System.Net.Http.HttpClient(httpHandler) { BaseAddress = GetBaseUri(account) };
            return new BitbucKitServer.Net.Refit.BitbucketOneZeroClient(httpClient);
        }

        /// <summary>
        /// Sends no credentials and uses the same proxy and base address. In this class only
        /// GetApplicationProperties uses it.
        /// </summary>
        public virtual BitbucKitServer.Net.Refit.IBitbucketOneZeroClient GetAnonymousClient(IAccount account)
        {
            var httpHandler = new HttpClientHandler() { Proxy = WebManager.GetCustomProxy() };
            var httpClient = new System.Net.Http.HttpClient(httpHandler) { BaseAddress = GetBaseUri(account) };
            return new BitbucKitServer.Net.Refit.BitbucketOneZeroClient(httpClient);
        }
        /// <summary>
        /// Passes a null secret, so a fresh uncached client asks the adapter for the account's
        /// stored credentials.
        /// </summary>
        public async Task<HostCallResult<bool>> CheckLogin(IAccount account)
        {
            return await CheckLogin(account, null);
        }

        /// <summary>
        /// Success means the user lookup returned without throwing. The response is not inspected,
        /// and any failure, authentication errors included, is rethrown wrapped, so the result is
        /// only ever true.
        /// </summary>
        public async Task<HostCallResult<bool>> CheckLogin(IAccount account, String secret)
        {
            try
            {
                var client = GetClient(account, secret);
                var user = account.Credentials.Username;
                var applicationProperties = await GetApplicationProperties(account);
                var userslug = SlugifyUsername(user, applicationProperties.Result.Version);
                await client.UsersClient.GetUser(UserAgent, userslug);
            }
            catch (Exception ex)
            {
                throw RefitApiExceptionGenerator.GenerateException($"Failed to check login for user [{account.Credentials.Username}]", ex, account);
            }
            return new HostCallResult<bool>(true);
        }

        /// <summary>
        /// Unlike CheckLogin, this uses the cached client for the account.
        /// </summary>
        public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account)
        {
            try
            {
                var client = GetClient(account);
                var user = account.Credentials.Username;
                var applicationProperties = await GetApplicationProperties(account);
                var userslug = SlugifyUsername(user, applicationProperties.Result.Version);
                var result = await client.UsersClient.GetUser(UserAgent, userslug);
                // A null user is reported as a failed BadRequest result and is not thrown.
                if (result == null)
                    return new HostCallResult<IUserCredentials>(null, false, System.Net.HttpStatusCode.BadRequest, null, "Result was null");
                // Maps the server's Name, DisplayName, EmailAddress and Id onto basic-auth
                // credentials.
                var userDetails = new SourceTree.Api.Account.Basic.BasicAuthCredentials(result.Name) { DisplayName = result.DisplayName, Email = result.EmailAddress, Id = result.Id.ToString() };
                return new HostCallResult<IUserCredentials>(userDetails);
            }
            catch (Exception ex)
            {
                throw RefitApiExceptionGenerator.GenerateException($"Failed to check login for user [{account.Credentials.Username}]", ex, account);
            }
        }

        /// <summary>
        /// The secret is ignored and the cached-client overload is used.
        /// </summary>
        public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, String secret)
        {
            return await GetCurrentUserDetails(account);
        }
        public string Id => Name;

        public string DisplayName => Labels.HostStashName;

        public string IconName => "bitbucket";

        public string UsernamePattern => UsernameFormatPattern;

        public Regex UsernameRegex => UsernameFormatRegex;

        /// <summary>
        /// Builds a new list on each read, holding only the basic-auth scheme.
        /// </summary>
        public IEnumerable<IAuthenticationScheme> SupportedAuthSchemes =>
            new List<IAuthenticationScheme>()
            {
                new SourceTree.Api.Account.Basic.BasicAuthAuthenticationScheme(),
            };

        /// <summary>
        /// new Uri throws UriFormatException for a string that is not an absolute URI.
        /// </summary>
        public IHostInstance CreateInstance(string url)
        {
            return CreateInstance(new Uri(url));
        }

        public IHostInstance CreateInstance(Uri uri)
        {
            // Instances made through IHost always use HTTPS.
            return CreateScmInstance(uri, Api.Host.Scm.Model.Protocol.HTTPS);
        }

        /// <summary>
        /// Returns null, with a debug log, when the account, its host instance or a non-blank
        /// BaseUrl is missing. Otherwise it keeps scheme, host and path, drops any query, and
        /// appends the REST root.
        /// </summary>
        public static Uri GetBaseUri(IAccount account)
        {
            if (account == null)
            {
                Logger.LogDebug("Account is null returning null");
                return null;
            }
            if (account.HostInstance == null)
            {
                Logger.LogDebug("HostInstance is null returning null");
                return null;
            }
            if (string.IsNullOrWhiteSpace(account.HostInstance.BaseUrl))
            {
                Logger.LogDebug("BaseUrl is null returning null");
                return null;
            }
            var baseUrl = account.HostInstance.BaseUrl;
            var baseUri = new Uri(baseUrl);
            // Adds "rest/api/1.0" to the path, putting in a "/" only when the path lacks one:
            // "/bb" becomes "/bb/rest/api/1.0" and "/" becomes "/rest/api/1.0".
            var baseUriAbsolutePathTrimmed = baseUri.AbsolutePath.EndsWith("/") ? baseUri.AbsolutePath + "rest/api/1.0" : baseUri.AbsolutePath + "/rest/api/1.0";
            //Attempt to contrsuct port if the url string has the port in the expeected port, else just use -1
            var port = baseUrl.Contains(":" + baseUri.Port) ? baseUri.Port : -1; // If a port has been specified in the url string, then use that, else us -1
            var uriBuilder = new UriBuilder(baseUri.Scheme, baseUri.Host, port, baseUriAbsolutePathTrimmed);
            return uriBuilder.Uri;
        }

        public static string GetBaseUrl(IAccount account)
        {
            // Throws NullReferenceException whenever GetBaseUri returns null.
            return GetBaseUri(account).AbsoluteUri;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Returns true for any object whose hash code equals that of the Name constant, which
            // covers every instance of this class.
            return GetHashCode().Equals(obj.GetHashCode());
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        static HostedRepo CreateHostedRepo(HostingRepoListParams parameters, Repository repo)
        {
            return CreateHostedRepo(parameters.Account, repo);
        }

        /// <summary>
        /// Maps an API repository to a HostedRepo, returning null with a debug log for a null
        /// repository. repo.Project is read without a null check, so each repository must carry a
        /// project.
        /// </summary>
        static HostedRepo CreateHostedRepo(IAccount account, Repository repo)
        {
            if (repo == null)
            {
                Logger.LogDebug("Trying to parse null repo");
                return null;
            }

            // A missing IsPublic counts as private.
            bool isPrivate = !repo.IsPublic.HasValue || !repo.IsPublic.Value;
            string apiOwnerId;
            string owner;

            // For personal projects the API owner is the account username and the display owner is
            // null. The web and generated clone addresses carry the project key, "~user" for a
            // personal project.
            if (repo.Project.IsPersonal.HasValue && repo.Project.IsPersonal.Value)
            {
                apiOwnerId = account.Credentials.Username;
                owner = null;
            }
            else
            {
                apiOwnerId = repo.Project.Key;
                owner = repo.Project.Name;
            }
            // The avatar address is the project's first self link plus "/avatar.png", so
            // ".../projects/PRJ" gives ".../projects/PRJ/avatar.png", and it is null when no link
            // exists.
            var avatarBaseUrl = repo.Project?.Links?.Self?.FirstOrDefault()?.Href;

            // Passes "origin" when ScmId is "git" in any case, and "default" otherwise.
            var _protocol = repo.ScmId.Equals("git", StringComparison.CurrentCultureIgnoreCase) ? "origin" : "default";
            return new HostedRepo(account,
                                  repo.Name,
                                  repo.Slug,
                                  repo.ScmId,
                                  _protocol,
                                  GetWebUrl(account, repo.Project.Key, repo.Slug),
                                  GetHttpsCloneUrl(account, repo, repo.Project.Key),
                                  GetSsClonehUrl(account, repo, repo.Project.Key),
                                  apiOwnerId,
                                  owner,
                                  null,
                                  repo.Description,
                                  isPrivate,
                                  null,
                                  avatarBaseUrl == null ? null : avatarBaseUrl + "/avatar.png",
                                  null);
        }

        static string GetSsClonehUrl(IAccount account, Repository repo, string project)
        {
            string result = null;
            if (IsVersion4XOrHigher(repo))
            {
                // The loop does not stop at the first match, so with several "ssh" links the last
                // one wins.
                foreach (var link in repo.Links.Clone)
                {
                    if ("ssh".Equals(link.Name))
                    {
                        result = link.Href;
                    }
                }
            }
            //Check for Stash 3.7.X Links
            if (string.IsNullOrWhiteSpace(result))
            {
                if (IsVersion3XOrLower(repo))
                {
                    // Runs only when LegacyCloneUrl is non-empty, so StartsWith never sees null
                    // here.
                    if (!repo.LegacyCloneUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = repo.LegacyCloneUrl;
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(result))
            {
                result = GenerateSshCloneUrl(account, project, repo.Slug);
            }

            return result;
        }

        /// <summary>
        /// Judged only by a non-empty clone link list; no version number is read.
        /// </summary>
        static bool IsVersion4XOrHigher(Repository repo)
        {
            return repo.Links?.Clone != null && repo.Links.Clone.Any();
        }

        /// <summary>
        /// Judged only by a non-empty LegacyCloneUrl. Both checks can be true, and clone links are
        /// tried first.
        /// </summary>
        static bool IsVersion3XOrLower(Repository repo)
        {
            return !string.IsNullOrEmpty(repo.LegacyCloneUrl);
        }

        /// <summary>
        /// Same order as the SSH lookup, but it takes the last link whose name starts with "http"
        /// in any case, so both "http" and "https" links qualify, and a legacy URL only if it
        /// starts with "http".
        /// </summary>
        static string GetHttpsCloneUrl(IAccount account, Repository repo, string project)
        {
            string result = null;
            if (IsVersion4XOrHigher(repo))
            {
                foreach (var link in repo.Links.Clone)
                {
                    if (link.Name != null && link.Name.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = link.Href;
                    }
                }
            }
            //Check for Stash 3.7.X Links
            if (string.IsNullOrWhiteSpace(result))
            {
                if (IsVersion3XOrLower(repo))
                {
                    if (repo.LegacyCloneUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = repo.LegacyCloneUrl;
                    }
                }
            }
            if (string.IsNullOrWhiteSpace(result))
            {
                result = GenerateHttpsCloneUrl(account, project, repo.Slug);
            }

            return result;
        }

        /// <summary>
        /// With project "PRJ" and slug "repo" this gives the username-bearing base followed by
        /// "git/PRJ/repo.git".
        /// </summary>
        static string GenerateHttpsCloneUrl(IAccount account, string project, string slug)
        {
            return $"{ScmHelper.GetBaseUrlWithUsername(account)}git/{project}/{slug}.git" ;
        }

        static string GenerateSshCloneUrl(IAccount account, string project, string slug)
        {
            return $"{ScmHelper.GetBaseUrlWithUsername(account)}/git/{project}/{slug}.git";
        }

        static string GetWebUrl(IAccount account, string project, string slug)
        {
            return $"{account.HostInstance.BaseUrl}/projects/{project}/repos/{slug}/browse";
        }

        /// <summary>
        /// From version 4.6.2 on, each of : / ? # @ ! $ &amp; ' ( ) * + , ; = % \ [ ] becomes "_",
        /// so "jane@corp" becomes "jane_corp". Older servers get the name unchanged.
        /// </summary>
        private static string SlugifyUsername(string username, NuGet.SemanticVersion version)
        {
            if (version >= _fixedSlugifyVersion)
                return Regex.Replace(username, @"[:/?#@!$&'()*+,;=%\\\[\]]", "_");
            return username;
        }

        /// <summary>
        /// Returns the cached properties when present. Otherwise it fetches them anonymously and
        /// caches them. A failed fetch is not cached and is rethrown wrapped, so the next call
        /// tries again.
        /// </summary>
        private async Task<HostCallResult<ApplicationProperties>> GetApplicationProperties(IAccount account)
        {
            if (_applicationProperties != null) {
                return new HostCallResult<ApplicationProperties>(_applicationProperties);
            }
            try
            {
                var client = GetAnonymousClient(account);
                ApplicationProperties result = await client.ApplicationPropertiesClient.Get(UserAgent);
                _applicationProperties = result;
                return new HostCallResult<ApplicationProperties>(_applicationProperties);
            }
            catch (Exception ex)
            {
                throw RefitApiExceptionGenerator.GenerateException($"Failed to check login for user [{account.Credentials.Username}]", ex, account);
            }
        }

        public async Task<byte[]> LoadFileAsync(IAccount account, Uri address)
        {
            // Runs outside the try, so a failure in the credentials adapter reaches the caller
            // unwrapped.
            var credentials = await CredentialsAdapter.GetCredentials(account);

            try
            {
                // Only basic-auth accounts send credentials, given to the web manager as the two
                // tuple items joined by one space.
                return await WebManager.GetFileAsync(address, account.Credentials is Api.Account.Basic.BasicAuthCredentials ? $"{credentials.Item1} {credentials.Item2}" : null);
            }
            catch (HttpRequestException)
            { // Couldn't download image
                // Only HttpRequestException is turned into a null result; other exceptions
                // propagate.
                return null;
            }
        }

        public Uri GetProjectAvatarUri(IEnumerable<RepositoryRemoteProjectLink> remoteLinks)
        {
            // Takes the first link of type Stash that has a non-empty identifier.
            var projectLink = (remoteLinks.EmptyIfNull()).FirstOrDefault(r => r.Type == RemoteProjectLinkType.Stash && !string.IsNullOrEmpty(r.Identifier));
            if (projectLink == null)
                return null;

            string baseUrl = projectLink.BaseUrl.Replace("www.", ""); // Remove www.
            string identifier = projectLink.Identifier;
            string projectName = identifier?.Split('/').FirstOrDefault();

            return projectName != null ? new Uri(new Uri(baseUrl), $"/projects/{projectName}/avatar.png") : null;
        }

        public Uri GetPullRequestUri(string baseUrl, string remoteUrl, string remoteBranch, string commitSha = null)
        {
            // Splits the clone URL into repository slug and project, then builds the address with
            // the overload below.
            DvcsHelper.GetSingleTierRepoSlugAndProjectFromCloneUrl(remoteUrl, out var repoSlug, out var ownerOrProject);
            return GetPullRequestUri(baseUrl, repoSlug, ownerOrProject, remoteBranch, commitSha);
        }

        public Uri GetPullRequestUri(string baseUrl, string repoSlug, string ownerOrProject, string remoteBranch, string commitSha)
        {
            // A null branch leaves encodedBranch null, so the query ends with an empty
            // sourceBranch value.
            var encodedBranch = HttpUtility.UrlEncode(remoteBranch, Encoding.UTF8);
            if (encodedBranch != null)
            {
                encodedBranch = encodedBranch.Replace("/", "%2F");
                encodedBranch = encodedBranch.Replace("&", "%26");
            }

            if (!baseUrl.EndsWith("/")) {
                baseUrl += "/";
            }
            return new Uri(new Uri(baseUrl), $"projects/{ownerOrProject}/repos/{repoSlug}/pull-requests?create&sourceBranch={encodedBranch}");
        }

        /// <summary>
        /// Prefers an explicit ProjectUrl. An identifier of exactly two parts such as "PRJ/repo"
        /// becomes a browse address, and anything else, such as "a/b/c" or "PRJ", becomes BaseUrl +
        /// "/" + identifier.
        /// </summary>
        public string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink)
        {
            if (!string.IsNullOrEmpty(projectLink.ProjectUrl))
                return projectLink.ProjectUrl;

            if (projectLink.Identifier.Contains('/'))
            {
                var split = projectLink.Identifier.Split('/');
                if (split.Length == 2)
                {
                    return GetWebUrl(account, split[0], split[1]);
                }
            }

            return $"{projectLink.BaseUrl}/{projectLink.Identifier}";
        }

        /// <summary>
        /// Set only by the importing constructor and null after the parameterless one.
        /// </summary>
        public IWebManager WebManager { get; }
        public ICredentialsAdapter<Tuple<string, string>> CredentialsAdapter { get; }
        public SourceTree.Configuration.IConfigurationManager ConfigurationManager { get; }
    }
}
