/*
 * Defines the GitHub Enterprise host, an SCM host that can have several instances, each rooted at
 * a user-supplied base URL. MEF builds it with the named GitHubEnterpriseCredentialsAdapter.
 * CreateScmInstance wraps a base URL in a GitHubEnterpriseInstance. GetClient turns an account's
 * base URL into the REST API root with GetBaseUri, then builds an Octokit GitHubClient and
 * attaches credentials from the adapter. Two other helpers build browser links: one for a project
 * page and one for a compare page that opens a pull request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Octokit;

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
	[Export(typeof(IScmHost))]
	[Export(Name, typeof(IScmHost))]
	public class GitHubEnterpriseHost : AbstractGitHubHost
	{
		public const string Name = "github_enterprise";
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitHubEnterpriseHost));

		public GitHubEnterpriseHost()
		{
		}

		[ImportingConstructor]
		public GitHubEnterpriseHost(
			IWebManager webManager,
			IConfigurationManager configurationManager,
			[Import("GitHubEnterpriseCredentialsAdapter", typeof(ICredentialsAdapter<Credentials>))] ICredentialsAdapter<Credentials> credentialsAdapter)
			: base(webManager, configurationManager, credentialsAdapter)
		{
		}

		public override IScmHostInstance CreateScmInstance(Uri baseUri, Protocol protocol)
		{
			return new GitHubEnterpriseInstance(this, baseUri, protocol);
		}

		public override string Id => Name;

		public override string DisplayName => Labels.HostGitHubEnterpriseName;

		public override string IconName => Name;

		public override IEnumerable<IAuthenticationScheme> SupportedAuthSchemes => CredentialsAdapter.SupportedAuthorizationSchemes;

		public override IScmHostInstance CreateScmInstance(string baseUrl, Protocol protocol)
		{
			return new GitHubEnterpriseInstance(this, baseUrl, protocol);
		}

		/// <summary>
		/// Returns null, with a debug log, if the account, its host instance or a non-blank BaseUrl
		/// is missing. Otherwise it appends api/v3/ to the path. With path /git and an explicit
		/// :8443, the result keeps port 8443 and has path /git/api/v3/. With path / and no port
		/// written, Port holds the scheme default, so ":443" is not found, port becomes -1 and
		/// UriBuilder leaves it out.
		/// </summary>
		public static Uri GetBaseUri(IAccount account)
		{
			if( account == null )
			{
				Logger.LogDebug("Account is null returning null");
				return null;
			}
			if( account.HostInstance == null )
			{
				Logger.LogDebug("HostInstance is null returning null");
				return null;
			}

			if( string.IsNullOrWhiteSpace(account.HostInstance.BaseUrl) )
			{
				Logger.LogDebug("BaseUrl is null returning null");
				return null;
			}

			var baseUrl = account.HostInstance.BaseUrl;

			var baseUri = new Uri(baseUrl);
			var path = baseUri.AbsolutePath.EndsWith("/") ? baseUri.AbsolutePath + "api/v3/" : baseUri.AbsolutePath + "/api/v3/";
			// The port is kept only when the literal ":port" text appears in the configured
			// string, so a default port never written by the user stays implicit.
			var port = baseUrl.Contains(":" + baseUri.Port) ? baseUri.Port : -1;
			var builder = new UriBuilder(baseUri.Scheme, baseUri.Host, port, path);

			return builder.Uri;
		}

		internal override async Task<GitHubClient> GetClient(IAccount account, string secret)
		{
			var productHeaderValue = new ProductHeaderValue(WebManager.ApplicationName, WebManager.ApplicationVersion);
			// GetBaseUri can return null here when the account lacks a usable base URL, and that
			// null goes straight into the Octokit connection.
			var connection = new Connection(productHeaderValue, GetBaseUri(account));
			var client = new GitHubClient(connection);

			// A non-blank secret is passed to the adapter together with the account. With a blank
			// or null secret, the adapter is asked with the account alone.
			if( !string.IsNullOrWhiteSpace(secret) )
			{
				client.Credentials = await CredentialsAdapter.GetCredentials(account, secret);
			}
			else
			{
				client.Credentials = await CredentialsAdapter.GetCredentials(account);
			}

			return client;
		}

		public override string GetProjectWebUrl(IAccount account, RepositoryRemoteProjectLink projectLink)
		{
			// An explicit ProjectUrl wins. Otherwise the link is the instance base URL, with
			// trailing slashes trimmed, joined to the project identifier by one slash.
			if( !string.IsNullOrEmpty(projectLink.ProjectUrl) ) return projectLink.ProjectUrl;
			return string.Format("{0}/{1}", account.HostInstance.BaseUrl.TrimEnd('/'), projectLink.Identifier);
		}

		public override Uri GetPullRequestUri(string baseUrl, string repoSlug, string ownerOrProject, string remoteBranch, string commitSHA)
		{
			// HttpUtility.UrlEncode returns null for a null branch, and the check below skips the
			// replacements in that case. The compare path then ends in an empty segment.
			var encodedBranchName = System.Web.HttpUtility.UrlEncode(remoteBranch, System.Text.Encoding.UTF8);

			if(encodedBranchName != null)
			{
				encodedBranchName = encodedBranchName.Replace("/", "%2F");
				encodedBranchName = encodedBranchName.Replace("&", "%26");
			}

			// Builds a compare link of the form base/owner/repo/compare/branch with expand=1;
			// commitSHA is not used.
			var uri = new Uri(string.Format("{0}/{1}/{2}/compare/{3}?expand=1",
				baseUrl, ownerOrProject, repoSlug, encodedBranchName));

			return uri;
		}
	}
}
