using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sourcetree.Api.Account.APIToken;
using SourceTree.Configuration;
using SourceTree.Exceptions;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.Web;
using SourceTree.Accounts;
using WeeGems;
using System.Web;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Api.Account.Basic;
using BitbucKit.Net.Api;
using BitbucKit.Net.Api.Model;
using System.Text;
using Microsoft.Extensions.Logging;
using BitbucKit.Net.Refit;
using SourceTree.Localisation;
using Refit;
using BitbucKit.Net.Api.Model.TwoZero;
using Repository = BitbucKit.Net.Api.Model.TwoZero.Repository;

namespace SourceTree.Host.Bitbucket
{
	/// <summary>
	/// Implementation of the Bitbucket host
	/// </summary>
	[Export(typeof(IHost))]
	[Export(typeof(ISingleInstanceHost))]
	[Export(typeof(IScmHost))]
	[Export("bitbucket", typeof(IScmHost))]
	public class BitbucketHost : IScmHost, ISingleInstanceHost
	{
        #region  Fields

        /// <summary>
        /// Cache mapping account usernames to their personal (non-team) workspace slug.
        /// On Bitbucket, "name" and "slug" for personal workspaces are often NOT the username
        /// (display name vs. IDNP/numeric slug). This cache avoids repeated lookups.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> _personalWorkspaceCache =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(BitbucketHost));

        #endregion

        #region  Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public BitbucketHost()
        {
        }

        /// <summary>
        /// Initialize a new instance of the <see cref="BitbucketHost"/> class.
        /// </summary>
        /// <param name="webManager">Web manager.</param>
        /// <param name="configurationManager">Configuration manager.</param>
        /// <param name="credentialsAdapter">Credentials adapter.</param>
        /// <param name="restApiExceptionGenerator">Rest Api exception generator.</param>
        [ImportingConstructor]
        public BitbucketHost(IWebManager webManager,
                             IConfigurationManager configurationManager,
                             [Import("BitbucketCredentialsAdapter", typeof(ICredentialsAdapter<Tuple<string, string>>))] ICredentialsAdapter<Tuple<string, string>> credentialsAdapter,
                             [Import("BitbucketRefitApiExceptionGenerator", typeof(IRestApiExceptionGenerator))] IRestApiExceptionGenerator restApiExceptionGenerator,
                             IHostedRepoFactory hostedRepoFactory)
		    : this()
        {
            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;

            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => credentialsAdapter);
            CredentialsAdapter = credentialsAdapter;

            Require.ArgumentNotNull(() => restApiExceptionGenerator);
            RestApiExceptionGenerator = restApiExceptionGenerator;

            Require.ArgumentNotNull(() => hostedRepoFactory);
            _hostedRepoFactory = hostedRepoFactory;
        }

        #endregion

        #region IScmHost

        /// <summary>
        /// The _hosted repo factory.
        /// </summary>
        private readonly IHostedRepoFactory _hostedRepoFactory;

        /// <summary>
        /// A constant that defines the name of this host to SCM.
        /// </summary>
        public const string Name = "bitbucket";

        /// <summary>
        /// Personal repositories are listed under the account's own id.
        /// </summary>
        public bool SupportsPersonalRepositories { get; } = true;

	    /// <summary>
	    /// A list of supported DVCSes.
	    /// </summary>
	    public IEnumerable<string> SupportedDvcses { get; } = new List<string>{
            "git",
            "hg"
        };

        public string UserAgent {
            get => WebManager.ApplicationUserAgent;
        }

		public IScmHostInstance CreateScmInstance (Uri baseUri, Protocol protocol)
		{
			// This host serves a single instance, so the given base address is only logged and
			// never used.
			Logger.LogDebug ("Ignoring baseUri [{0}] for singleInstance BitBucket", baseUri);
			return new BitbucketInstance (this, protocol);
		}

		public IScmHostInstance CreateScmInstance (string baseUrl, Protocol protocol)
		{
			Logger.LogDebug ("Ignoring baseUri [{0}] for singleInstance BitBucket", baseUrl);
			return new BitbucketInstance (this, protocol);
		}


		public string Id { get { return CanonicalName; } }

		public string DisplayName { get { return Labels.HostBitbucketName; } }

		public string IconName { get { return Name; } }

		/// <summary>
		/// Gets the username pattern.  This is the preferred form of a username on the host.
		/// </summary>
		/// <value>The username pattern.</value>
		public string UsernamePattern { get { return UsernameFormatPattern; } }

		/// <summary>
		/// The username format pattern as a string.
		/// </summary>
		static readonly string UsernameFormatPattern = @"^[^@]+$";

		/// <summary>
		/// Gets the username regex.
		/// </summary>
		/// <value>The username regex.</value>
		public Regex UsernameRegex { get { return UsernameFormatRegex; } }

		/// <summary>
		/// The username format regex.
		/// </summary>
		static readonly Regex UsernameFormatRegex = new Regex(UsernameFormatPattern);

		/// <summary>
		/// Gets the user authentication scheme hint help message.
		/// </summary>
		/// <returns>The authentication hint help message.</returns>
		/// <param name="authScheme">Auth scheme.</param>
		public Tuple<string,string> GetAuthenticationHintHelpMessage(IAuthenticationScheme authScheme)
		{
			return new Tuple<string, string>(
				Messages.HelpLoginMsg, 
				Messages.HelpCommunityLinkMsg);
		}

		public bool AllowOrganizationRepos { get { return true; } }

		public IEnumerable<IAuthenticationScheme> SupportedAuthSchemes { 
			get => CredentialsAdapter.SupportedAuthorizationSchemes; 
		}

		public IHostInstance CreateInstance (string url)
		{
			return this.CreateInstance(new Uri(url));
		}

		public IHostInstance CreateInstance (Uri uri)
		{
			return this.CreateScmInstance (uri, Protocol.HTTPS);
		}

		public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForGroupings(HostingRepoListParams parameters, HostedUserGrouping grouping, int? pageToRequest, string searchFor)
		{
			List<HostedRepo> repoList = new List<HostedRepo>();
			// The search text is placed inside the quoted filter as it is, without escaping.
			var searchQuery = string.IsNullOrEmpty(searchFor) ? null : $"name ~ \"{searchFor}\"";
			bool hasMore;
			try
			{
				var client = GetClient(parameters.Account);

				// The first call fetches the requested page, or the API's first page when
				// pageToRequest is null, and hasMore is taken from that first response only.
				Uri next = await ListRepositoriesForGroupings(parameters, pageToRequest, client, grouping, repoList, searchQuery, RepoPageLimit);
				hasMore = GetNextPage(next) != 0;

				// When no page was requested, every remaining page is fetched and appended to
				// repoList until the next link is absent or has no usable page number.
				if (!pageToRequest.HasValue)
				{
					while (next != null)
					{
						var nextPage = GetNextPage(next);
						if (nextPage > 0)
						{
							next = await ListRepositoriesForGroupings(parameters, nextPage, client, grouping, repoList, searchQuery, RepoPageLimit);
								
						}
						else
						{
							next = null;
						}
					}		
				}
			}
			catch (Exception ex)
			{
				// A retry starts the whole listing again with the original arguments. repoList is
				// local to each call, so pages gathered before the failure are discarded, not
				// duplicated.
				if (RestApiExceptionGenerator.CanRetry(ex, parameters.Account))
				{
					return await ListRepositoriesForGroupings(parameters, grouping, pageToRequest, searchFor);
				}
				
				throw RestApiExceptionGenerator.GenerateException($"Failed to list repositories for team [{grouping.Login}]", ex, parameters.Account);
			}

			return new HostCallResult<PaginatedCollection<HostedRepo>>(new PaginatedCollection<HostedRepo>(repoList, hasMore));
		}
		
		private const int RepoPageLimit = 30;

		async Task<Uri> ListRepositoriesForGroupings(HostingRepoListParams parameters, int? pageToRequest,
			BitbucketTwoZeroClient client, HostedUserGrouping grouping,List<HostedRepo> repoList, 
			string searchFor = "", int repoLimit = 30)
		{
			// The owner path segment is the grouping id wrapped in braces, the UUID form the API
			// accepts in place of a workspace slug. For example, id "abc" gives "{abc}".
			var groupOwnerName = $"{{{grouping.Id}}}";
			var repos = await client.RepositoriesClient.GetByOwner(UserAgent, groupOwnerName, pageToRequest, repoLimit, searchFor);
			
			foreach (var repo in repos.Values)
			{
				repoList.Add(_hostedRepoFactory.Create(parameters, repo, grouping.Login));
			}

			return repos.Next;
		}

		/// <summary>
		/// Gets the personal (non-team) workspace slug for an account by enumerating the user's
		/// workspaces. Caches the result per username.
		///
		/// On Bitbucket, personal repos live under the user's personal workspace, but the workspace
		/// <em>slug</em> for a personal workspace is often NOT the username (it can be a generated
		/// IDNP-style id). Using the username as the {workspace} path segment therefore 404s.
		/// </summary>
		private async Task<string> GetPersonalWorkspaceSlugAsync(BitbucketTwoZeroClient client, string username)
		{
			// Lookups are cached by username without regard to case. A found slug is cached, but a
			// null result is not, so a miss repeats the full enumeration next time.
			if (string.IsNullOrEmpty(username)) return null;
			if (_personalWorkspaceCache.TryGetValue(username, out var cachedSlug)) return cachedSlug;

			int page = 1;
			object adminWorkspaceFallback = null;

			// Every page of member workspaces is scanned unless a slug equal to the username is
			// found, which returns at once.
			while (true)
			{
				var response = await client.UserClient.GetWorkspaces(UserAgent, page, RepoPageLimit, "member");
				if (response?.Values != null)
				{
					foreach (var item in response.Values)
					{
						var ws = item?.Workspace;
						if (ws == null) continue;

						// A workspace whose slug equals the username is taken as the personal one.
						if (!string.IsNullOrEmpty(ws.Slug) &&
							ws.Slug.Equals(username, StringComparison.OrdinalIgnoreCase))
						{
							_personalWorkspaceCache[username] = ws.Slug;
							return ws.Slug;
						}

						// Remember the first workspace where the user is an administrator,
						// in case none of them match the username slug directly.
						if (item.IsAdministrator && (adminWorkspaceFallback == null))
						{
							adminWorkspaceFallback = item;
						}
					}
				}

				if (response?.Next == null) break;
				page++;
			}

			// Fallback: any administered workspace is a reasonable personal pick when
			// we could not match the slug to the username directly.
			if (adminWorkspaceFallback != null)
			{
				// The fallback item is held as object, so its Workspace and Slug are read by
				// reflection. A missing property or empty slug leads to a null result.
				var ws = adminWorkspaceFallback.GetType().GetProperty("Workspace")?.GetValue(adminWorkspaceFallback);
				var slug = ws?.GetType().GetProperty("Slug")?.GetValue(ws) as string;
				if (!string.IsNullOrEmpty(slug))
				{
					_personalWorkspaceCache[username] = slug;
					return slug;
				}
			}

			return null;
		}

		public async Task<HostCallResult<PaginatedCollection<HostedRepo>>> ListRepositoriesForUser(HostingRepoListParams parameters, int? pageToRequest, string searchFor)
		{
			try
			{
				var client = GetClient(parameters.Account);

				// The user's own repositories are listed under the account id wrapped in braces.
				// Only the single requested page is returned, and hasMore reports whether a next
				// link exists.
				var searchQuery = string.IsNullOrEmpty(searchFor) ? null : $"name ~ \"{searchFor}\"";
				var repos = await client.RepositoriesClient.GetByOwner(UserAgent, "{" + parameters.Account.Credentials.Id + "}", pageToRequest, query: searchQuery);

				var repoList =
					repos.Values.Select(repo => _hostedRepoFactory.Create(parameters, repo, parameters.Account.Credentials.Username)).ToList();

				return new HostCallResult<PaginatedCollection<HostedRepo>>(new PaginatedCollection<HostedRepo>(repoList, repos.Next != null));
			}
			catch (Exception ex)
			{
				if (RestApiExceptionGenerator.CanRetry(ex, parameters.Account))
				{
					return await ListRepositoriesForUser(parameters, pageToRequest, searchFor);
				}
				
				throw RestApiExceptionGenerator.GenerateException($"Failed to list repositories for user [{parameters.Account.Credentials.Username}]", ex, parameters.Account);
			}
		}

		/// <summary>
		/// Detects transport errors that mean "this workspace can't be listed" without being a
		/// hard fatal condition: 403 Forbidden and 500 Internal Server Error.
		/// </summary>
		private bool IsSkippableWorkspaceError(Exception ex)
		{
			// A typed API exception is judged only by its status code. Any other exception is
			// matched by text in its message, so a message merely containing "500" also counts.
			if (ex is ApiException apiEx)
			{
				return apiEx.StatusCode == HttpStatusCode.Forbidden ||
					   apiEx.StatusCode == HttpStatusCode.InternalServerError;
			}

			if (ex.Message != null)
			{
				return ex.Message.Contains("403") ||
					   ex.Message.Contains("Forbidden") ||
					   ex.Message.Contains("500") ||
					   ex.Message.Contains("Internal Server Error");
			}

			return false;
		}

		public async Task<HostCallResult<PaginatedCollection<HostedUserGrouping>>> ListGroupingsForUser(HostingRepoListParams parameters, int? pageToRequest)
		{
			var workspaces = new List<HostedUserGrouping>();

			// Capture the username up-front for error reporting.
			var username = parameters.Account.Credentials.Username;
			var hasMore = false;

			try
			{
				var client = GetClient(parameters.Account);

				// Pages are followed until the response has no next link, so all workspaces from
				// pageToRequest onward end up in one list. hasMore is therefore false on a normal
				// return.
				do
				{
					// pageToRequest must have a value here, because .Value on a null page number
					// throws before any request is made.
					var response = await client.UserClient.GetWorkspaces(UserAgent, pageToRequest.Value, RepoPageLimit, "member");

					if (response?.Values?.Any() == true)
					{
						foreach (var item in response.Values)
						{
							workspaces.Add(new HostedUserGrouping(
								item?.Workspace.Uuid?.ToString(),
								item?.Workspace.Slug,
								item?.Workspace.Links?.Self?.Href,
								item?.Workspace.Links?.Avatar?.Href));

						}
					}

					hasMore = response?.Next != null;
					pageToRequest = GetNextPage(response?.Next);
				}
				while (hasMore);
			}
			catch (Exception ex)
			{
				if (RestApiExceptionGenerator.CanRetry(ex, parameters.Account))
				{
					// The retry resumes from the page that failed, after the workspaces added before
					// the failure.
					var rest = (await ListGroupingsForUser(parameters, pageToRequest)).Result;
					return new HostCallResult<PaginatedCollection<HostedUserGrouping>>(
						new PaginatedCollection<HostedUserGrouping>(workspaces.Concat(rest.Items).ToList(), rest.HasMore));
				}

				throw RestApiExceptionGenerator.GenerateException($"Failed to list Workspaces for user [{username}]", ex, parameters.Account);
			}

			return new HostCallResult<PaginatedCollection<HostedUserGrouping>>(
				new PaginatedCollection<HostedUserGrouping>(workspaces, hasMore));
		}

		public async Task<HostCallResult<IEnumerable<HostedRepo>>> ListRepositoriesUserFollows(HostingRepoListParams parameters, int? pageToRequest)
		{
			await Task.Run(() =>
			{
			});

			return new HostCallResult<IEnumerable<HostedRepo>>(new List<HostedRepo>());
		}


		public async Task<HostCallResult<HostedRepo>> CreateRepository(IAccount account, string name, string owner, string description, 
			string homePage, bool isPrivate, RepoType selectedRepoType)
		{
			try
			{
				var client = GetClient(account);
				
				// if owner is null then we create the repo under the current user
				if (owner == null)
				{
					var accountId = account.Credentials.Id;
					
					//older accounts never retrieved the Id so do an extra lookup to try to fix this
					if (string.IsNullOrEmpty(accountId))
					{
						var myself = await client.UserClient.Get(UserAgent);
						accountId = myself.Uuid.ToString();
					}

					owner = $"{{{accountId}}}";
				}

				// Any type other than Git is created as Mercurial.
				var scm = selectedRepoType == RepoType.Git ? "git" : "hg";
					
				var newRepository = new Repository(null, scm, null,
						description, null,
						name, null, null,
						null, null,
						null, null,
						isPrivate,null, null);

				var result = await client.RepositoriesClient.Post(UserAgent, owner, name, newRepository);

				return new HostCallResult<HostedRepo>(_hostedRepoFactory.Create(account, result, null));
			}
			catch (Exception ex)
			{
				if (RestApiExceptionGenerator.CanRetry(ex, account))
				{
					// The retry passes the owner value as it is at this point, which may already
					// be the resolved "{id}".
					return await CreateRepository(account, name, owner, description, homePage, isPrivate, selectedRepoType);
				}
				
				throw RestApiExceptionGenerator.GenerateException(string.Format(Messages.FailedToCreateRepository, owner, name), ex, account);
			}
		}

		/// <summary>
		/// Check the login by doing a Get using the OAuth token for the authentication
		/// </summary>
		/// <param name="account"></param>
		/// <returns></returns>
		public async Task<HostCallResult<bool>> CheckLogin(IAccount account)
		{
			return await CheckLogin(account, null);
		}


		public async Task<HostCallResult<bool>> CheckLogin(IAccount account, string secret)
		{
			try
			{
				var client = GetClient(account, secret);

				var _ = await client.UserClient.Get(UserAgent);
			}
			catch (Exception ex)
			{
				// Only a check with the stored credentials is retried, so a supplied secret that
				// fails is reported as failed.
				if (string.IsNullOrWhiteSpace(secret) && RestApiExceptionGenerator.CanRetry(ex, account))
				{
					return await CheckLogin(account);
				}

				throw RestApiExceptionGenerator.GenerateException($"Failed to check login for user [{account.Credentials.Username}]", ex, account);
			}
			
			return new HostCallResult<bool>(true);
		}

	    public Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account)
	    {
	        return GetCurrentUserDetails_Impl(account, null);
        }

	    public Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, string secret)
	    {
	        return GetCurrentUserDetails_Impl(account, secret);
	    }

        private async Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails_Impl(IAccount account, string secret)
		{
			// The result credential type follows the account's credential type, so API-token
			// accounts get API-token details back.
			AbstractUserCredentials userDetails;
            if (account.Credentials is APITokenCredentials)
            {
                userDetails = new APITokenCredentials(string.Empty);
            }
			else
            {
                userDetails = new BasicAuthCredentials(string.Empty);
            }

			try
			{
				var client = GetClient(account, secret);

				var myself = await client.UserClient.Get(UserAgent);
				var emails = await client.UserClient.GetEmails(UserAgent);

				userDetails.Username = myself.Username;
				userDetails.DisplayName = myself.DisplayName;
				userDetails.AvatarURL = myself.Links.Avatar.Uri.ToString();
				userDetails.Id = myself.Uuid.ToString();

				// Email is set only when one address is marked primary. Otherwise it is left at
				// the value the new credentials object starts with.
				if (emails.Values.Any(x => x.IsPrimary))
				{
					userDetails.Email = emails.Values.FirstOrDefault(x => x.IsPrimary)?.Email;
				}
			}
			catch (Exception ex)
			{
				// As in CheckLogin, only the stored credentials are retried.
				if (string.IsNullOrWhiteSpace(secret) && RestApiExceptionGenerator.CanRetry(ex, account))
				{
					return await GetCurrentUserDetails(account, null);
				}
				
				throw RestApiExceptionGenerator.GenerateException("Failed to get user details", ex, account);
			}

			return new HostCallResult<IUserCredentials>(userDetails);
		}

		/// <summary>
		/// A canonical name for the host.
		/// </summary>
		public string CanonicalName { get { return Name; } }

		/// <summary>
		/// A canonical domain for the host.
		/// </summary>
		public string CanonicalDomain { get { return CanonicalUri.Host.ToLowerInvariant(); } }

		/// <summary>
		/// A canonical URL for the host.
		/// </summary>
		public string CanonicalUrl { get { return CanonicalUri.AbsoluteUri.ToLowerInvariant(); } }

		/// <summary>
		/// A canonical URI for the host.
		/// </summary>
		public Uri CanonicalUri { get { return GetCanonicalUri(ConfigurationManager); } }

		/// <summary>
		/// Returns the "page" query value of the next link, or 0 when the link is null or the value
		/// is missing or not an integer. Callers treat 0 as "no further page". For example,
		/// "...?page=3&amp;pagelen=30" gives 3.
		/// </summary>
		private static int GetNextPage(Uri next)
		{
			if (next == null) return 0;

			var queryString = next.Query;
			var nvc = HttpUtility.ParseQueryString(queryString);
			var page = nvc["page"];
			int.TryParse(page, out var nextPage);
			return nextPage;
		}


		/// <summary>
		/// Equality compares hash codes only, so two hosts count as equal when name plus canonical
		/// URL hash the same.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			return GetHashCode().Equals(obj.GetHashCode());
		}

		public override int GetHashCode()
		{
			return (Name + (CanonicalUri == null ? string.Empty : CanonicalUri.AbsoluteUri)).GetHashCode();
		}

		#endregion
		
		#region Internal Services
		
		/// <summary>
        /// Gets the web manager.
        /// </summary>
        /// <value>The web manager.</value>
        public IWebManager WebManager { get; }

        /// <summary>
        /// Gets the configuration manager.
        /// </summary>
        /// <value>The configuration manager.</value>
        public IConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// Gets the credentials retriever.
        /// </summary>
        /// <value>The credentials retriever.</value>
        public ICredentialsAdapter<Tuple<string, string>> CredentialsAdapter { get; }

        /// <summary>
        /// Gets the rest api exception generator.
        /// </summary>
        /// <value>The rest api exception generator.</value>
        private IRestApiExceptionGenerator RestApiExceptionGenerator { get; }

        #endregion

        #region Credentials and Clients

        public BitbucketTwoZeroClient GetClient(IAccount account)
        {
            return GetClient(account, null);
        }

        public BitbucketTwoZeroClient GetClient(IAccount account, string secret)
        {
            Func<Task<Tuple<string, string>>> getCredentialsAsync;

            // A blank secret means the adapter's stored credentials are used. Either way,
            // credentials are fetched lazily by the handler rather than here.
            if (string.IsNullOrWhiteSpace(secret))
            {
                 getCredentialsAsync = async () =>
                {
                    return await Task.Run(() => CredentialsAdapter.GetCredentials(account));
                };
            }
            else
            {
                getCredentialsAsync = async () =>
                {
                    return await Task.Run(() => CredentialsAdapter.GetCredentials(account, secret));
                };
            }

            var authHandler = new AuthenticatedHttpClientHandler(getCredentialsAsync)
            {
                Proxy = WebManager.GetCustomProxy()
            };

            var client = new HttpClient(authHandler)
            {
                BaseAddress = GetBaseUri(account, "2.0")
            };

			// Every request sends this header, which asks the API to identify users by account id.
			client.DefaultRequestHeaders.Add("x-atlassian-force-account-id", "true");

			return new BitbucketTwoZeroClient(client);
        }

		/// <summary>
		/// Builds the URI for Bitbucket.
		/// </summary>
		/// <returns>The URI.</returns>
		/// <param name="account">Account.</param>
		/// <param name="apiVersion">Api version.</param>
		public Uri GetBaseUri(IAccount account, string apiVersion)
		{
			// Any missing account, host instance or base URL yields a null base address. The
			// account's own base URL is only checked for presence, and the address itself always
			// comes from configuration.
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

			var baseUrl = ConfigurationManager.GetSettingValue("BitbucketHostApiBaseUrl", "https://api.bitbucket.org/");
			var raw = new Uri(baseUrl);
			
			//raw will by default not have the endpoint/version E.g https://api.bitbucket.org/v2.0
			//so we append it to the url, account for use cases where it already has a trailing slash
			string path = raw.AbsolutePath.EndsWith("/") ? raw.AbsolutePath + apiVersion : raw.AbsolutePath + "/" + apiVersion;
			
			//Builder doesn't append the port if it's the default port so ensure that we respect any
			//configured port. This is primarily useful for testing and local development.
			int port = baseUrl.Contains($":{raw.Port}") ? raw.Port : -1; 

			var builder = new UriBuilder(raw.Scheme, raw.Host, port, path);

			return builder.Uri;
		}

        public static Uri GetCanonicalUri(IConfigurationManager configurationManager)
        {
            var baseUrl = configurationManager.GetSettingValue("BitbucketHostBaseUrl", "https://bitbucket.org");
			
            // An invalid configured URL yields null here, and the canonical name, domain and URL
            // properties then throw when they dereference it.
            Uri.TryCreate(baseUrl, UriKind.Absolute, out var result);
            
            return result;
        }

        public static string GetCanonicalUrl(IConfigurationManager configurationManager)
        {
            return GetCanonicalUri(configurationManager).AbsoluteUri;
        }

        public async Task<byte[]> LoadFileAsync(IAccount account, Uri address)
        {
            var credentials = await CredentialsAdapter.GetCredentials(account);

            try
            {
                // Only basic-auth accounts send the credential pair, joined by a space, to the
                // file download. Other account types download without it.
                return await WebManager.GetFileAsync(address, account.Credentials is BasicAuthCredentials
                                                                      ? $"{credentials.Item1} {credentials.Item2}"
                                                                      : null);
            }
            catch (HttpRequestException ex)
            {
                // HTTP failures become a null result. Other exceptions propagate.
                Logger.LogError(ex, "LoadFile returning null");
                return null;
            }
        }

		public Uri GetProjectAvatarUri(IEnumerable<RepositoryRemoteProjectLink> remoteLinks)
		{
			var avatarProjectLink = remoteLinks.EmptyIfNull().FirstOrDefault(l => l.Type == RemoteProjectLinkType.Bitbucket && !string.IsNullOrEmpty(l.Identifier));

			if (avatarProjectLink == null) return null;

			var baseUri = avatarProjectLink.BaseUrl.Replace("www.", ""); //api has no www. prefix
			return new Uri(new Uri(baseUri), avatarProjectLink.Identifier + "/avatar/32");
		}
		public Uri GetPullRequestUri(string baseUrl, string repoSlug, string ownerOrProject, string remoteBranch, string commitSha)
		{
			if (string.IsNullOrEmpty(commitSha)) return null;
			// The commit is shortened to at most 12 characters. Neither the commit nor the
			// shortened value is used in the built address.
			if (commitSha.Length > 12) commitSha = commitSha.Substring(0, 12);

			// Slashes and ampersands are encoded explicitly so a branch like "feature/a&b" stays a
			// single source value. A null branch gives an empty source.
			var encodedBranch = HttpUtility.UrlEncode(remoteBranch, Encoding.UTF8)
				?.Replace("/", "%2F")
				?.Replace("&", "%26");

			// Without a trailing slash, resolving a relative path against the base would replace
			// its last segment.
			if (!baseUrl.EndsWith("/"))
			{
				//if baseurl has no trailing "/" then we append one here
				//to allow the correct part to be populated
				baseUrl += "/";
			}

			return new Uri(new Uri(baseUrl), $"{ownerOrProject}/{repoSlug}/pull-request/new?source={encodedBranch ?? string.Empty}");
        }

        public Uri GetPullRequestUri(string baseUrl, string remoteUrl, string remoteBranch, string commitSha)
        {
	        //bitbucket doest not support network groups so just use the remote url
	        DvcsHelper.GetSingleTierRepoSlugAndProjectFromCloneUrl(remoteUrl,
		        out var repoSlug, out var owner);
	        
            return 
	            GetPullRequestUri(baseUrl, repoSlug, owner, remoteBranch, commitSha);
        }

        public string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink)
        {
			if (!string.IsNullOrEmpty(projectLink.ProjectUrl)) return projectLink.ProjectUrl;

			// Inserts a slash between base URL and identifier only when the base lacks one. An
			// explicit project URL wins over both.
			if (account.HostInstance.BaseUrl.EndsWith("/"))
			{
				return $"{account.HostInstance.BaseUrl}{projectLink.Identifier}";
			}

			return $"{account.HostInstance.BaseUrl}/{projectLink.Identifier}";
        }

        #endregion
    }
}
