/*
 * Implements GitLab account and repository operations on top of the GitLabApiClient library,
 * leaving the host's id, names and instance type to subclasses. Every remote call first goes
 * through GetClient. GetClient turns the account's base URL into the api/v4 endpoint and builds an
 * authenticated client from either a password login or a personal access token, and a non-blank
 * secret replaces the stored credentials. The listing methods map GitLab projects through
 * CreateHostedRepo into HostedRepo objects and return them as one collection. Most failures are
 * rethrown through the shared RestApiExceptionGenerator. GetCurrentUserDetails instead reports
 * failure as an unsuccessful result, which CheckLogin then turns into an exception.
 */
using GitLabApiClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using Sourcetree.Api.Account.Pat;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using IHostInstance = SourceTree.Api.Host.IHostInstance;

namespace Sourcetree.Host.GitLab
{
	public abstract class AbstractGitLabHost : IScmHost, IIdentityHost
	{
		protected const string GitLab_Help_AccessToken_Url = "https://docs.gitlab.com/ee/user/profile/personal_access_tokens.html#creating-a-personal-access-token";

		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractGitLabHost));

		/// <summary>
		/// Only empty input fails this format check; any other text on a single line passes.
		/// </summary>
		private static readonly string UsernameFormatPattern = "^.+$"; //Verifying a user exists depends on the site
		private static readonly Regex UsernameFormatRegex = new Regex(UsernameFormatPattern);

		private static readonly RestApiExceptionGenerator RestApiExceptionGenerator = new RestApiExceptionGenerator();

		public bool SupportsPersonalRepositories { get; } = true;

		public bool AllowOrganizationRepos => true;

		public string UsernamePattern => UsernameFormatPattern;

		public Regex UsernameRegex => UsernameFormatRegex;

        public abstract string Id { get; }

		public abstract string DisplayName { get; }

        public abstract string IconName { get; }

		public IEnumerable<IAuthenticationScheme> SupportedAuthSchemes => CredentialsAdapter.SupportedAuthorizationSchemes;

		public string UserAgent => WebManager.ApplicationUserAgent;

		public IEnumerable<string> SupportedDvcses { get; } = new List<string>
		{
			"git"
		};

		protected IWebManager WebManager { get; }

		public ICredentialsAdapter<string> CredentialsAdapter { get; }

		protected IConfigurationManager ConfigurationManager { get; }

		/// <summary>
		/// Each service is required, so a null argument fails here instead of at first use.
		/// </summary>
		protected AbstractGitLabHost(IWebManager webManager, ICredentialsAdapter<string> credentialsAdapter, IConfigurationManager configurationManager)
		{
			WebManager = webManager ?? throw new ArgumentNullException(nameof(webManager));
			CredentialsAdapter = credentialsAdapter ?? throw new ArgumentNullException(nameof(credentialsAdapter));
			ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
		}

		/// <summary>
		/// This constructor leaves all three services null, so an instance built this way can only
		/// serve members that don't touch them.
		/// </summary>
		protected AbstractGitLabHost()
		{
		}

		/// <summary>
		/// The Uri constructor throws for malformed or relative text, and the instance built from
		/// it always uses HTTPS.
		/// </summary>
		public IHostInstance CreateInstance(string url)
		{
			return CreateInstance(new Uri(url));
		}

		public IHostInstance CreateInstance(Uri uri)
		{
			return CreateScmInstance(uri, Protocol.HTTPS);
		}

		/// <summary>
		/// Passing no secret makes GetClient read the stored credentials.
		/// </summary>
		public async Task<HostCallResult<bool>> CheckLogin(IAccount account)
		{
			return await CheckLogin(account, null);
		}

		/// <summary>
		/// Only the personal access token scheme gets a help text and link; any other scheme gets a
		/// pair of empty strings.
		/// </summary>
		public virtual Tuple<string, string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme)
		{
			if (authScheme is PersonalAccessTokenAuthenticationScheme)
			{
				return new Tuple<string, string>(Messages.HelpPersonalAccessToken, GitLab_Help_AccessToken_Url);
			}

			return new Tuple<string, string>("", "");
		}

		/// <summary>
		/// Never returns false. An unsuccessful user lookup is turned into an exception inside the
		/// try, so it leaves through RestApiExceptionGenerator along with any other failure, and
		/// only a successful lookup yields true.
		/// </summary>
		public async Task<HostCallResult<bool>> CheckLogin(IAccount account, string secret)
		{
			try
			{
				HostCallResult<IUserCredentials> userDetails = await GetCurrentUserDetails(account, secret);

				if (!userDetails.Success)
				{
					throw new Exception("User Details check failed");
				}
			}
			catch (Exception e)
			{
				throw RestApiExceptionGenerator.GenerateException($"Failed to check login for user [{account.Credentials.Username}]", e, account);
			}

			return new HostCallResult<bool>(true);
		}

		public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account)
		{
			return await GetCurrentUserDetails(account, null);
		}

		/// <summary>
		/// Copies avatar, name, username and email from the current session into a
		/// BasicAuthCredentials holder, whatever the account's auth type. Errors are not thrown:
		/// they come back as a failed result carrying the exception and the default status code,
		/// which is 0. A null client from GetClient also ends up here, as a null reference failure.
		/// </summary>
		public async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, string secret)
		{
			var userDetails = new BasicAuthCredentials("");

			try
			{
				var client = await GetClient(account, secret);
				var session = await client.Users.GetCurrentSessionAsync();

				userDetails.AvatarURL = session.AvatarUrl;
				userDetails.DisplayName = session.Name;
				userDetails.Username = session.Username;
				userDetails.Email = session.Email;
			}
			catch (Exception e)
			{
				return new HostCallResult<IUserCredentials>(null, false, default(HttpStatusCode), e, e.Message);
			}

			return new HostCallResult<IUserCredentials>(userDetails);
		}


		/// <summary>
		/// Hands the URI's absolute form to the string overload, where each subclass creates its
		/// own instance type.
		/// </summary>
		public IScmHostInstance CreateScmInstance(Uri baseUri, Protocol protocol)
		{
			Logger.LogDebug("Ignoring baseUri [{0}] for singleInstance GotLab", baseUri);
			return CreateScmInstance(baseUri.AbsoluteUri, protocol);
		}


		public abstract IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol);

		/// <summary>
		/// Lists every project of the group whose id is grouping.Id, subgroups included, in one
		/// call. An empty search is passed as null rather than as an empty string. Any visibility
		/// other than Public, Internal included, is reported as private.
		/// </summary>
		public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForGroupings(HostingRepoListParams parameters, HostedUserGrouping grouping,
			int? pageToRequest, string searchFor)
		{
			var repoList = new List<HostedRepo>();

			try
			{
				var client = await GetClient(parameters.Account, null);

				var projects = await client.Groups.GetProjectsAsync(grouping.Id, (options) =>
				{
					options.Search = string.IsNullOrEmpty(searchFor) ? null : searchFor;
					options.IncludeSubgroups = true;
				});

				foreach (var repo in projects)
				{
					string owner = repo.Owner?.Name;
					string group = repo.Namespace.FullPath;
					bool isPrivate = repo.Visibility != GitLabApiClient.Models.Projects.Requests.ProjectVisibilityLevel.Public;
					repoList.Add(CreateHostedRepo(parameters.Account, repo, owner, group, isPrivate));
				}
			}
			catch (Exception e)
			{
				throw RestApiExceptionGenerator.GenerateException($"Failed to list repositories for team [{grouping.Login}]", e, parameters.Account);
			}

			return new HostCallResult<PaginatedCollection<HostedRepo>>(new PaginatedCollection<HostedRepo>(repoList, false));
		}

		/// <summary>
		/// Requests the projects the account owns, filtered by searchFor. It then keeps only those
		/// whose namespace kind is "user", which drops projects in group namespaces.
		/// </summary>
		public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForUser(HostingRepoListParams parameters,
			int? pageToRequest, string searchFor)
		{
			var repoList = new List<HostedRepo>();

			try
			{
				var client = await GetClient(parameters.Account, null);
				var projects = await client.Projects.GetAsync(o => 
				{ 
					o.Owned = true; 
					o.Filter = searchFor;
				});

				var filteredRepos = projects.Where(r => r.Namespace != null && string.Equals(r.Namespace.Kind, "user", StringComparison.OrdinalIgnoreCase) );
				// A second, case-insensitive substring match on name or path runs locally. With
				// searchFor "api", a project named "My-API" is kept, while one with name and path
				// "web" is dropped; a whitespace-only search skips this step.
				if (!string.IsNullOrWhiteSpace(searchFor))
				{
					filteredRepos = filteredRepos.Where(r => (r.Name != null && r.Name.IndexOf(searchFor, StringComparison.OrdinalIgnoreCase) >= 0) ||
						(r.Path != null && r.Path.IndexOf(searchFor, StringComparison.OrdinalIgnoreCase) >= 0));
				}

				foreach (var repo in filteredRepos)
				{
					// Falls back to the namespace name when the project has no owner.
					string owner = repo.Owner?.Name ?? repo.Namespace?.Name;
					string groupPath = repo.Namespace?.FullPath;
					bool isPrivate = repo.Visibility != GitLabApiClient.Models.Projects.Requests.ProjectVisibilityLevel.Public;
					repoList.Add(CreateHostedRepo(parameters.Account, repo, owner, groupPath, isPrivate));
				}
			}
			catch (Exception e)
			{
				throw RestApiExceptionGenerator.GenerateException("Failed to sync GitLab Personal Repos", e, parameters.Account);
			}

			return new HostCallResult<PaginatedCollection<HostedRepo>>(new PaginatedCollection<HostedRepo>(repoList, false));
		}

		/// <summary>
		/// Builds the framework's repo record from a GitLab project. It passes the numeric project
		/// id as a string, the fixed values "git" and "origin", and the project's web, HTTP and SSH
		/// clone URLs.
		/// </summary>
		private static HostedRepo CreateHostedRepo(IAccount account, GitLabApiClient.Models.Projects.Responses.Project repo, string owner, string group, bool isPrivate)
		{
			return new HostedRepo(account,
				repo.Name,
				repo.Id.ToString(),
				"git",
				"origin",
				repo.WebUrl,
				repo.HttpUrlToRepo,
				repo.SshUrlToRepo,
				owner,
				"",
				group,
				repo.Description,
				isPrivate,
				null,
				repo.AvatarUrl,
				null);
		}

		/// <summary>
		/// Returns only the groups the account owns, each keyed by its id in string form. A null
		/// response yields an empty list.
		/// </summary>
		public async Task<HostCallResult<PaginatedCollection<HostedUserGrouping>>> ListGroupingsForUser(HostingRepoListParams parameters, int? pageToRequest)
		{
			var orgList = new List<HostedUserGrouping>();

			try
			{
				var client = await GetClient(parameters.Account, null);

				var options = new Action<GitLabApiClient.Models.Groups.Requests.GroupsQueryOptions>((o) => 
				{
					o.Owned = true;
				});
				var groups = await client.Groups.GetAsync(options);
				var selectedGroups = groups?.Select(g => new HostedUserGrouping(g.Id.ToString(), g.FullName, g.WebUrl, g.AvatarUrl));

				if (selectedGroups != null)
				{
					orgList.AddRange(selectedGroups);
				}
			}
			catch (Exception e)
			{
				throw RestApiExceptionGenerator.GenerateException($"Failed to list organizations for user [{parameters.Account.Credentials.Username}]", e,
					parameters.Account);
			}

			return new HostCallResult<PaginatedCollection<HostedUserGrouping>>(new PaginatedCollection<HostedUserGrouping>(orgList, false));
		}
		
		/// <summary>
		/// Followed repositories are not requested from GitLab; the result is always an empty list.
		/// </summary>
		public async Task<HostCallResult<IEnumerable<HostedRepo>>> ListRepositoriesUserFollows(HostingRepoListParams parameters, int? pageToRequest)
		{
			return await Task.FromResult(new HostCallResult<IEnumerable<HostedRepo>>(new List<HostedRepo>()));
		}
		
		public async Task<HostCallResult<HostedRepo>> CreateRepository(IAccount account, string name, string selectedOwner, string description, string homePage,
			bool isPrivate, RepoType selectedRepoType)
		{
			try
			{
				var client = await GetClient(account, null);

				// Matches selectedOwner against the owned groups' Login by exact, case-sensitive
				// comparison. If no group matches, or its id is not an integer, NamespaceId stays
				// unset in the request. ListGroupingsForUser throws instead of returning a failed
				// result, and reading Result here relies on that.
				var namespaces = await ListGroupingsForUser(new HostingRepoListParams(account), 1);
				var namespce = namespaces.Result.Items.FirstOrDefault(n => n.Login.Equals(selectedOwner));
				string namespaceId = namespce?.Id;

				var request = GitLabApiClient.Models.Projects.Requests.CreateProjectRequest.FromName(name);
				request.Description = description;
				if (int.TryParse(namespaceId, out var nsId)) 
				{
					request.NamespaceId = nsId;
				}
				request.Visibility = isPrivate ? GitLabApiClient.Models.Projects.Requests.ProjectVisibilityLevel.Private : GitLabApiClient.Models.Projects.Requests.ProjectVisibilityLevel.Public;

				// Serialise enums as strings.
				// Ignore null values when serialising the object
				JsonConvert.DefaultSettings = () =>
				{
					// These settings become the process-wide Newtonsoft defaults, used by any
					// later JsonConvert call that passes no settings of its own, not only by this
					// request.
					var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
					settings.Converters.Add(new StringEnumConverter());
					return settings;
				};

				var project = await client.Projects.CreateAsync(request);
				// selectedOwner is reported as both owner and group of the new repo, not values
				// read back from the created project.
				return new HostCallResult<HostedRepo>(CreateHostedRepo(account, project, selectedOwner, selectedOwner, isPrivate));
			}
			catch (Exception e)
			{
				throw RestApiExceptionGenerator.GenerateException(
					string.Format(Messages.FailedToCreateRepository, account.Credentials.Username, name),
					e, account);
			}
		}

		/// <summary>
		/// Credentials are read before the try, so a failure there propagates; only an
		/// HttpRequestException from the download becomes null. A personal access token is sent as
		/// the value "Private-Token &lt;token&gt;", while other credential types send null.
		/// </summary>
		public async Task<byte[]> LoadFileAsync(IAccount account, Uri address)
		{
			string credentials = await CredentialsAdapter.GetCredentials(account);

			try
			{
				return await WebManager.GetFileAsync(address, !(account.Credentials is PersonalAccessTokenCredentials) ? null : "Private-Token " + credentials);
			}
			catch (HttpRequestException)
			{
				return null;
			}
		}

		/// <summary>
		/// Uses the first link with a non-empty avatar URL, or returns null when there is none. The
		/// Uri constructor throws if that URL is not absolute.
		/// </summary>
		public Uri GetProjectAvatarUri(IEnumerable<RepositoryRemoteProjectLink> remoteLinks)
		{
			var project = remoteLinks.FirstOrDefault(x => !string.IsNullOrEmpty(x.AvatarUrl));

			if (!string.IsNullOrEmpty(project?.AvatarUrl))
				return new Uri(project.AvatarUrl);

			return null;
		}

		/// <summary>
		/// Splits the clone URL into repo slug and project path relative to baseUrl, then builds
		/// the link with the overload below.
		/// </summary>
		public Uri GetPullRequestUri(string baseUrl, string remoteUrl, string remoteBranch, string commitSha)
		{
			DvcsHelper.GetMultiTierRepoSlugAndProjectFromCloneUrl(baseUrl, remoteUrl, out string repoSlug, out string project);
			return GetPullRequestUri(baseUrl, repoSlug, project, remoteBranch, commitSha);
		}

		/// <summary>
		/// Tries the link's own ProjectUrl first. When the link has no base URL but the account has
		/// a host instance, the instance base URL is used next, so base B and identifier grp/app
		/// give B/grp/app. Otherwise the link's base URL is used.
		/// </summary>
		public string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink)
		{
			if (!string.IsNullOrEmpty(projectLink.ProjectUrl))
			{
				return projectLink.ProjectUrl;
			}
			
			if (string.IsNullOrEmpty(projectLink.BaseUrl) && account.HostInstance != null)
			{
				return $"{account.HostInstance.BaseUrl}/{projectLink.Identifier}";
			}

			// With both base URLs missing this yields "/" followed by the identifier.
			return $"{projectLink.BaseUrl}/{projectLink.Identifier}";
		}

		public Uri GetPullRequestUri(string baseUrl, string repoSlug, string ownerOrProject, string remoteBranch, string commitSha)
		{
			// UrlEncode turns spaces into '+' and '/' into %2f, so "feature/a b" becomes
			// "feature%2fa+b". A null branch gives null, which appears as an empty value in the
			// query.
			string encodedBranch = HttpUtility.UrlEncode(remoteBranch, Encoding.UTF8);
			if (encodedBranch != null)
			{
				encodedBranch = encodedBranch.Replace("/", "%2F");
				encodedBranch = encodedBranch.Replace("&", "%26");
			}

			string queryParams = $"merge_request[source_branch]={encodedBranch}";

			string relativePath = $"{ownerOrProject}/{repoSlug}/merge_requests/new?{queryParams}";

			// Without the trailing slash, joining the relative path would replace the last segment
			// of baseUrl, so a base ending in /gitlab would lose that segment.
			if (!baseUrl.EndsWith("/"))
			{
				baseUrl += "/";
			}

			var baseUri = new Uri(baseUrl);
			return new Uri(baseUri, relativePath);
		}

		/// <summary>
		/// Returns null when the account has no base URL, or when its credentials are neither basic
		/// nor personal access token. Every caller uses the client inside a try, so a null client
		/// surfaces there as an error.
		/// </summary>
		private async Task<GitLabClient> GetClient(IAccount account, string secret)
		{
			string username = account.Credentials.Username;
			string apiRelativePath = "api/v4";
			string apiUrl = account.HostInstance?.BaseUrl;

			// Test URLs without the API path or trailing slashes
			if (String.IsNullOrWhiteSpace(apiUrl))
			{
				return null;
			}
			// Makes the URL end in api/v4. B/gitlab/ first loses its slash, then gets "/" back so
			// that joining appends api/v4 instead of replacing gitlab, which gives
			// B/gitlab/api/v4. A base already ending in api/v4 is kept as it is.
			if (apiUrl.EndsWith("/"))
			{
				apiUrl = apiUrl.Substring(0, apiUrl.Length - 1);
			}
			if(!apiUrl.EndsWith(apiRelativePath))
			{
				apiUrl = new Uri(new Uri(apiUrl + "/"), apiRelativePath).AbsoluteUri;
			}

			// The password, or a non-blank secret in its place, is exchanged through LoginAsync
			// with scope "api" for an access token. A second client is then built with that token.
			if (account.Credentials is BasicAuthCredentials)
			{
				String credentials;
				if (!string.IsNullOrWhiteSpace(secret))
				{
					credentials = await CredentialsAdapter.GetCredentials(account, secret);
				}
				else
				{
					credentials = await CredentialsAdapter.GetCredentials(account);
				}

				var gitLabBasicClient = new GitLabClient(apiUrl, "");
				var session = await gitLabBasicClient.LoginAsync(username, credentials, "api");
				string privateToken = session.AccessToken;
				return new GitLabClient(apiUrl, privateToken);
			}

			// A personal access token, again replaced by a non-blank secret, becomes the client's
			// token directly.
			if (account.Credentials is PersonalAccessTokenCredentials)
			{
				String privateToken;
				if (!string.IsNullOrWhiteSpace(secret))
				{
					privateToken = await CredentialsAdapter.GetCredentials(account, secret);
				}
				else
				{
					privateToken = await CredentialsAdapter.GetCredentials(account);
				}

				return new GitLabClient(apiUrl, privateToken);
			}

			return null;
		}
	}
}
