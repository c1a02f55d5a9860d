/*
 * Base for Azure DevOps style hosts: it turns an account into a VssConnection and uses the
 * service's profile, project and Git clients to check logins, read user details, list projects and
 * repositories, and create repositories. Each of those remote calls first goes through
 * GetConnection, which asks CredentialsAdapter for credentials built from a stored or supplied
 * secret and targets the account's host instance base URL. Results come back wrapped in
 * HostCallResult, and a failure inside a call is rethrown as a RestApiException from the shared
 * generator. Subclasses supply the identity strings, help text and concrete SCM instance type,
 * while pull request and project web URLs are built here from plain strings.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.TeamFoundation.SourceControl.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.Profile;
using Microsoft.VisualStudio.Services.Profile.Client;
using Microsoft.VisualStudio.Services.WebApi;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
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

namespace Sourcetree.Host.Msft.TeamServices
{
    public abstract class AbstractMsftHost : IScmHost, IIdentityHost
    {
        private readonly IWebManager _webManager;
        private readonly ILogger _logger = ApplicationLogging.CreateLogger<AbstractMsftHost>();
        /// <summary>
        /// Accepts any non-empty username; the pattern string and its compiled regex are shared by
        /// all instances and exposed through UsernamePattern and UsernameRegex.
        /// </summary>
        private static readonly string UsernameFormatPattern = "^.+$";
        private static readonly Regex UsernameFormatRegex = new Regex(UsernameFormatPattern);
        /// <summary>
        /// One static generator serves every instance; it wraps the caught exception together with
        /// the given message.
        /// </summary>
        private static readonly RestApiExceptionGenerator RestApiExceptionGenerator = new RestApiExceptionGenerator();

        public IEnumerable<string> SupportedDvcses { get; } = new List<string> { "git" }.Select(s => s.ToLower()).ToList();

        public bool SupportsPersonalRepositories { get; } = false;

        public string UsernamePattern { get; } = UsernameFormatPattern;

        public Regex UsernameRegex { get; } = UsernameFormatRegex;

        /// <summary>
        /// Leaves CredentialsAdapter and the web manager unset, so SupportedAuthSchemes, UserAgent
        /// and every call that opens a connection need the two-argument constructor.
        /// </summary>
        protected AbstractMsftHost()
        {
        }

        protected AbstractMsftHost(ICredentialsAdapter<VssBasicCredential> credentialsAdapter, IWebManager webManager)
        {
            CredentialsAdapter = credentialsAdapter ?? throw new ArgumentNullException(nameof(credentialsAdapter));
            _webManager = webManager ?? throw new ArgumentNullException(nameof(webManager));
        }

        public abstract string Id { get; }
        public abstract string DisplayName { get; }
        public abstract string IconName { get; }

        public abstract string GetAzureAccountReminder(IAuthenticationScheme authScheme);

        public abstract Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme);

        public abstract IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol);

        public Task<byte[]> LoadFileAsync(IAccount account, Uri address)
        {
            // Not supported yet
            return Task.FromResult((byte[])null);
        }

        public Uri GetProjectAvatarUri(IEnumerable<RepositoryRemoteProjectLink> remoteLinks)
        {
            return null;
        }

        /// <summary>
        /// Builds the web page for creating a pull request from remoteBranch. Two remote forms are
        /// handled: an SSH remote on vs-ssh.visualstudio.com is rewritten to an HTTPS repository
        /// URL under baseUrl, and any other absolute URL is used as it is.
        /// </summary>
        public Uri GetPullRequestUri(string baseUrl, string remoteUrl, string remoteBranch, string commitSha)
        {
            string repoUrl = null;

            // Check to see if it is a SSH Url
            if(remoteUrl.Contains("@vs-ssh.visualstudio.com:v3"))
            {
                // Strip out the @vs-ssh and construct a https url for the repo
                var remoteParts = remoteUrl.Split('/');
                 // For git@vs-ssh.visualstudio.com:v3/org/proj/repo, splitting on '/' gives four
                 // parts, so parts 2 and 3 yield "proj/_git/repo"; the remote needs at least four
                 // segments.
                 var repoUrlValue = remoteParts[2] + "/_git/" + remoteParts[3];

                 repoUrl = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), repoUrlValue).AbsoluteUri;
            }
            else if(Uri.TryCreate(remoteUrl, UriKind.Absolute, out Uri repoUri))
            {
               repoUrl = repoUri.AbsoluteUri;
            }

            if(!string.IsNullOrWhiteSpace(repoUrl))
            {
               // Same reason as above: the slash keeps the repository name when pullrequestcreate
               // is resolved against it.
               if(!repoUrl.EndsWith("/"))
               {
                  repoUrl += "/";
               }

               // remoteBranch goes into the query as given, for example sourceRef=feature/x.
               var prcUrl = $"pullrequestcreate?sourceRef={remoteBranch}";

               var uri = new Uri(new Uri(repoUrl), prcUrl);

               return uri;
            }
            else
            {
               _logger.LogDebug($"Unable to parse remote url {remoteUrl}");

            }

            // When neither form parses, a generic site root is returned instead of null, so
            // callers still receive a URI.
            return new Uri($"https://visualstudio.com");
        }

        /// <summary>
        /// Prefers the link's ProjectUrl, then its BaseUrl, then the account's host instance base
        /// URL, and returns an empty string when none of them is set.
        /// </summary>
        public string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink)
        {
            if (!string.IsNullOrEmpty(projectLink.ProjectUrl))
            {
                return projectLink.ProjectUrl;
            }

            if(!string.IsNullOrEmpty(projectLink.BaseUrl))
            {
                return !string.IsNullOrEmpty(projectLink.BaseUrl) ? projectLink.BaseUrl : string.Empty;
            }

            if (account.HostInstance != null)
            {
                return !string.IsNullOrEmpty(account.HostInstance.BaseUrl) ? account.HostInstance.BaseUrl : string.Empty;
            }

            return string.Empty;
        }

        public IEnumerable<IAuthenticationScheme> SupportedAuthSchemes => CredentialsAdapter.SupportedAuthorizationSchemes;

        public bool AllowOrganizationRepos => false;

        public string UserAgent => _webManager.ApplicationUserAgent;

        /// <summary>
        /// Success means the profile request completed; failures surface as exceptions, so this
        /// never returns a false result.
        /// </summary>
        public async Task<HostCallResult<bool>> CheckLogin(IAccount account)
        {
            return await CheckLogin(account, null);
        }

        /// <summary>
        /// A blank secret makes GetConnection use the stored credentials, while a non-blank one
        /// lets a caller test a token passed in directly.
        /// </summary>
        public async Task<HostCallResult<bool>> CheckLogin(IAccount account, string secret)
        {
            try
            {
                var connection = await GetConnection(account, secret);

                var profileClient = connection.GetClient<ProfileHttpClient>();
                // Only whether this request throws matters here; the returned profile is
                // discarded.
                await profileClient.GetProfileAsync(
                    new ProfileQueryContext(AttributesScope.Core)
                );
            }
            catch (Exception ex)
            {
               // Any error, including the adapter's missing-token exception, is wrapped with the
               // username in the message.
               throw RestApiExceptionGenerator.GenerateException($"Failed to check login for user [{account.Credentials.Username}]", ex, account);
            }

            return new HostCallResult<bool>(true);
        }

        public IHostInstance CreateInstance(string url)
        {
            return CreateInstance(new Uri(url));
        }

        /// <summary>
        /// Instances created from a URL always use HTTPS.
        /// </summary>
        public IHostInstance CreateInstance(Uri uri)
        {
            return CreateScmInstance(uri, Protocol.HTTPS);
        }

        public async Task<HostCallResult<HostedRepo>> CreateRepository(IAccount account, string name, string selectedOwner, string description, string homePage,
                             bool isPrivate, RepoType selectedRepoType)
        {
            try
            {
                var connection = await GetConnection(account);

                // Create a git repository
                var gitRepo = new GitRepository();

                gitRepo.Name = name;
                // With no owner selected, no project is named and the call fails.
                var owner = selectedOwner;

                // The owner string is sent as the project argument of the repository creation
                // call.
                var azureGitRepository = await connection.GetClient<GitHttpClient>().CreateRepositoryAsync(gitRepo, owner);

                // The created repository goes through the same mapping as the listing calls.
                return new HostCallResult<HostedRepo>(CreateHostedRepo(account, azureGitRepository));
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException(
                                            string.Format(Messages.FailedToCreateRepository, account.Credentials.Username, name),
                                                ex, account);
            }
        }

        /// <summary>
        /// Normalises the Uri to its absolute string and defers to the subclass's string overload.
        /// </summary>
        public IScmHostInstance CreateScmInstance(Uri baseUri, Protocol protocol)
        {
            return CreateScmInstance(baseUri.AbsoluteUri, protocol);
        }

        public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account)
        {
            return await GetCurrentUserDetails(account, null);
        }

        /// <summary>
        /// Reads the Core profile and maps it to BasicAuthCredentials whose username, like Email,
        /// is the profile's email address.
        /// </summary>
        public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, string secret)
        {
            try
            {
                var connection = await GetConnection(account, secret);

                var profileClient = connection.GetClient<ProfileHttpClient>();
                var profile = await profileClient.GetProfileAsync(
                    new ProfileQueryContext(AttributesScope.Core)
                );

                var userDetails = new BasicAuthCredentials(profile.EmailAddress)
                {
                    DisplayName = profile.DisplayName,
                    Email = profile.EmailAddress
                };

                return new HostCallResult<IUserCredentials>(userDetails);
            }
            catch (Exception ex)
            {
               throw RestApiExceptionGenerator.GenerateException( $"Failed to check login for user [{account.Credentials.Username}]", ex, account);
            }
        }

        /// <summary>
        /// Returns all projects of the organization in a single page.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedUserGrouping>>> ListGroupingsForUser(HostingRepoListParams parameters, int? pageToRequest)
        {
            List<HostedUserGrouping> projectList = new List<HostedUserGrouping>();
            try
            {
                var connection = await GetConnection(parameters.Account);

                var projects = await connection.GetClient<ProjectHttpClient>().GetProjects();

                foreach (var project in projects)
                {
                    var bytes = project.Id.ToByteArray();
                    // Folds the first four GUID bytes into an int in little-endian order, which
                    // equals the GUID's first hex group read as a signed int: a GUID starting
                    // 00000201- gives bytes 01 02 00 00 and the value 513, whose decimal string
                    // becomes the grouping's first argument.
                    int theInt = bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24);
                    projectList.Add(new HostedUserGrouping(theInt.ToString(), project.Name, project.Url, null));
                }
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException( $"Failed to list projects for user [{parameters.Account.Credentials.Username}]", ex, parameters.Account);
            }

            var result = new PaginatedCollection<HostedUserGrouping>(projectList);

            return new HostCallResult<PaginatedCollection<HostedUserGrouping>>(result);
        }

        /// <summary>
        /// pageToRequest is ignored: this returns the repositories of the grouping's project.
        /// </summary>
        public async Task<HostCallResult<PaginatedCollection<HostedRepo>>>
                ListRepositoriesForGroupings(HostingRepoListParams parameters, HostedUserGrouping grouping,
                                              int? pageToRequest, string searchFor = null)
        {
            var repoList = new List<HostedRepo>();
            // Read before the try so the error message can name the user.
            var owner = parameters.Account.Credentials.Username;

            try
            {
                var connection = await GetConnection(parameters.Account);

                // Fetches every repository the connection can see; narrowing by project and name
                // happens client-side afterwards.
                var repos = await connection.GetClient<GitHttpClient>().GetRepositoriesAsync(true);

                // grouping.Login must hold the project name for this match to find anything; name
                // filtering uses FilterRepos.
                repoList = repos.Where(r => r.ProjectReference?.Name == grouping.Login && FilterRepos(r, searchFor)).Select(r => CreateHostedRepo(parameters.Account, r)).ToList();
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException($"Failed to list repositories for user [{owner}]", ex, parameters.Account);
            }

            var result = new PaginatedCollection<HostedRepo>(repoList);

            return new HostCallResult<PaginatedCollection<HostedRepo>>(result);
        }

        public async Task<HostCallResult<PaginatedCollection<HostedRepo>>>
                ListRepositoriesForUser(HostingRepoListParams parameters, int? pageToRequest, string searchFor = null)
        {
            var repoList = new List<HostedRepo>();
            var owner = parameters.Account.Credentials.Username;

            try
            {
                var connection = await GetConnection(parameters.Account);

                var repos = await connection.GetClient<GitHttpClient>().GetRepositoriesAsync(true);

                // Same mapping as ListRepositoriesForGroupings without the project filter, so
                // repositories from all projects are returned.
                repoList = repos.Where(r => FilterRepos(r, searchFor)).Select(r => CreateHostedRepo(parameters.Account, r)).ToList();
            }
            catch (Exception ex)
            {
                throw RestApiExceptionGenerator.GenerateException($"Failed to list repositories for user [{owner}]", ex, parameters.Account);
            }

            var result = new PaginatedCollection<HostedRepo>(repoList);

            return new HostCallResult<PaginatedCollection<HostedRepo>>(result);
        }

        /// <summary>
        /// Case-insensitive substring match under the invariant culture; a null or empty searchFor
        /// keeps every repository, and "core" matches "My-Core-Lib".
        /// </summary>
        private bool FilterRepos(GitRepository repository, string searchFor)
        {
            if (string.IsNullOrEmpty(searchFor))
                return true;
            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(repository.Name, searchFor, CompareOptions.IgnoreCase) >= 0;
        }

        /// <summary>
        /// Always completes with an empty list.
        /// </summary>
        public async Task<HostCallResult<IEnumerable<HostedRepo>>>
                ListRepositoriesUserFollows(HostingRepoListParams parameters,
                                            int? pageToRequest)
        {
            return await Task.FromResult(new HostCallResult<IEnumerable<HostedRepo>>(new List<HostedRepo>()));
        }

        /// <summary>
        /// Maps a service repository to the app's model: the name serves as both name and slug, the
        /// remote URL as both web and HTTPS URL, the project name fills both positional arguments,
        /// and the repository is marked not private.
        /// </summary>
        internal HostedRepo CreateHostedRepo(IAccount account, GitRepository repo)
        {
            if (repo != null)
            {
                return new HostedRepo(acc: account,
                               name:repo.Name,
                               slug:repo.Name,
                               scmId: "git",
                               remoteName: "origin",
                               webUrl: repo.RemoteUrl,
                               httpsUrl: repo.RemoteUrl,
                               sshUrl:repo.SshUrl,
                               repo.ProjectReference.Name,
                               repo.ProjectReference.Name,
                               null,
                               string.Empty,
                               isPrivate:false,
                               displayName:null,
                               iconURL:null,
                               language:null
                               );
            }

            // A null repository is logged and yields null instead of throwing.
            _logger.LogDebug($"Trying to parse null repo");
            return null;
        }
        private async Task<VssConnection> GetConnection(IAccount account)
        {
            return await GetConnection(account, null);
        }

        /// <summary>
        /// A blank or whitespace secret takes the adapter's stored-credential path; anything else
        /// is handed to the adapter as the token. The connection targets
        /// account.HostInstance.BaseUrl, so the account needs a host instance with an absolute base
        /// URL.
        /// </summary>
        private async Task<VssConnection> GetConnection(IAccount account, string secret)
        {
            VssCredentials credentials;
            if (string.IsNullOrWhiteSpace(secret))
                credentials = await CredentialsAdapter.GetCredentials(account);
            else
                credentials = await CredentialsAdapter.GetCredentials(account, secret);

            // Create instance of VssConnection using Personal Access Token
            return new VssConnection(new Uri(account.HostInstance.BaseUrl), credentials);
        }

        /// <summary>
        /// Set only by the two-argument constructor; VstsHostInstance also reads it to build the
        /// credential server configuration.
        /// </summary>
        public ICredentialsAdapter<VssBasicCredential> CredentialsAdapter { get; }
    }
}
