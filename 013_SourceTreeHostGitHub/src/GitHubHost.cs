/*
 * Defines the single-instance host for public GitHub. Any base URL passed to CreateScmInstance is
 * ignored, and the new GitHubInstance reads its URL and domain back from CanonicalUri.
 * CanonicalUri is fixed to github.com unless the GitHubDefaultBaseUrlOveride setting holds a
 * value. GetClient builds an Octokit client that uses Octokit's default API address and the proxy
 * from the web manager, then attaches credentials from the named GitHubCredentialsAdapter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Octokit;
using Octokit.Internal;

using SourceTree.Accounts;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Web;

namespace SourceTree.Host.GitHub
{
	[Export(typeof(IHost))]
	[Export(typeof(ISingleInstanceHost))]
	[Export(typeof(IScmHost))]
	[Export(Name, typeof(IScmHost))]
	public class GitHubHost : AbstractGitHubHost, ISingleInstanceHost
	{
		public const string Name = "github";

		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitHubHost));
		/// <summary>
		/// The built-in address, used by CanonicalUri whenever no override is set and always used
		/// by GetHashCode.
		/// </summary>
		private static readonly Uri Uri = new Uri("https://github.com");

		public GitHubHost()
		{
		}

		[ImportingConstructor]
		public GitHubHost(
			IWebManager webManager,
			IConfigurationManager configurationManager,
			[Import("GitHubCredentialsAdapter", typeof(ICredentialsAdapter<Credentials>))] ICredentialsAdapter<Credentials> credentialsAdapter)
			: base(webManager, configurationManager, credentialsAdapter)
		{
		}

		/// <summary>
		/// Both overloads log the supplied address and drop it. The instance takes only this host
		/// and the protocol, so every GitHub instance resolves to the same canonical URL.
		/// </summary>
		public override IScmHostInstance CreateScmInstance(Uri baseUri, Protocol protocol)
		{
			Logger.LogDebug("Ignoring baseUri [{0}] for singleInstance GitHub", baseUri);
			return new GitHubInstance(this, protocol);
		}

		public override IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol)
		{
			Logger.LogDebug("Ignoring baseUri [{0}] for singleInstance GitHub", baseUrl);
			return new GitHubInstance(this, protocol);
		}

		public override string Id => CanonicalName;

		public override string DisplayName => Labels.HostGitHubName;

		public override string IconName => Name;


		#region ISingleInstanceHost Implementation

		public string CanonicalName => Name;

		/// <summary>
		/// Lowercased host of CanonicalUri. For the built-in address this is github.com.
		/// </summary>
		public string CanonicalDomain => CanonicalUri.Host.ToLowerInvariant();

		public string CanonicalUrl => CanonicalUri.AbsoluteUri.ToLowerInvariant();

		public Uri CanonicalUri
		{
			get
			{
				// The setting is read again on every access, so a change takes effect without
				// rebuilding the host. A non-blank value that is not an absolute URI makes the Uri
				// constructor throw UriFormatException.
				var overrideUrl = ConfigurationManager.GetSettingValue("GitHubDefaultBaseUrlOveride", string.Empty);
				if (string.IsNullOrWhiteSpace(overrideUrl))
				{
					return Uri;
				}
				return new Uri(overrideUrl);
			}
		}

		#endregion

		#region IHostInstance Implementation

		public override IEnumerable<IAuthenticationScheme> SupportedAuthSchemes => CredentialsAdapter.SupportedAuthorizationSchemes;
		#endregion

		#region Object Overrides

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// Two objects are treated as equal when their hash codes match.
			return GetHashCode().Equals(obj.GetHashCode());
		}

		public override int GetHashCode()
		{
			// The hash combines only the constant name and the built-in address, so it does not
			// change when the override setting changes.
			return (Name + Uri.AbsoluteUri).GetHashCode();
		}

		#endregion

		// HTTPS URL structure: ://github.com/{owner}/{repoName}/compare/{branch}
		public override Uri GetPullRequestUri(string baseUrl, string repoSlug, string ownerOrProject, string remoteBranch, string commitSHA)
		{
			// UrlEncode returns null for a null branch, so the replacements below are skipped and
			// the branch segment of the link is empty.
			var encodedBranchName = System.Web.HttpUtility.UrlEncode(remoteBranch, System.Text.Encoding.UTF8);

			if (encodedBranchName != null)
			{
				encodedBranchName = encodedBranchName.Replace("/", "%2F");
				encodedBranchName = encodedBranchName.Replace("&", "%26");
			}

			// The host part is fixed text; baseUrl and commitSHA are not read.
			var uri = new Uri($"https://github.com/{ownerOrProject}/{repoSlug}/compare/{encodedBranchName}?expand=1");

			return uri;
		}

		public override string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink)
		{
			if (!string.IsNullOrEmpty(projectLink.ProjectUrl)) return projectLink.ProjectUrl;

			// Used only when the link has no ProjectUrl. The base URL comes from the account's
			// host instance, with trailing slashes trimmed, so BaseUrl must be set or this throws.
			return string.Format("{0}/{1}", account.HostInstance.BaseUrl.TrimEnd('/'), projectLink.Identifier);
		}

		internal override async Task<GitHubClient> GetClient(IAccount account, string secret)
		{
			var productHeaderValue = new ProductHeaderValue(WebManager.ApplicationName, WebManager.ApplicationVersion);
			// Make sure the client uses the Core SourceTree proxy settings.
			IWebProxy proxy = WebManager.GetCustomProxy();
			// The handler factory is given the proxy from the web manager for each HTTP handler it
			// creates. No base address is passed, so the connection uses Octokit's default GitHub
			// API address.
			var connection = new Connection(productHeaderValue, new HttpClientAdapter(() => HttpMessageHandlerFactory.CreateDefault(proxy)));
			var client = new GitHubClient(connection);

			// A non-blank secret is handed to the adapter with the account. Otherwise the adapter
			// is called with the account alone.
			if (!string.IsNullOrWhiteSpace(secret))
			{
				client.Credentials = await CredentialsAdapter.GetCredentials(account, secret);
			}
			else
			{
				client.Credentials = await CredentialsAdapter.GetCredentials(account);
			}

			return client;
		}

	}
}
