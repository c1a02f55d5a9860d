/*
 * Holds the OAuth 2.0 settings for one GitHub host instance. It is filled once in the constructor
 * and read-only afterwards. The base URI and domain both come from the instance's BaseUrl. The
 * authorize and token endpoints are relative paths. The callback, client id, client secret and
 * scope list are each read from configuration by setting name, with a built-in default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Extensions.Logging;

using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;

namespace SourceTree.Host.GitHub
{
	public class GitHubOAuthTwoZeroConfiguration : IOAuthTwoZeroOAuthConfiguration
	{
		#region Properties

		public const string DefaultConsumerKeySettingName = "GitHubOAuthConsumerKey";
		private const string DefaultConsumerKey = "YOUR_GITHUB_OAUTH_CLIENT_ID";

		public const string DefaultConsumerSecretSettingName = "GitHubOAuthConsumerSecret";
		private const string DefaultConsumerSecret = "YOUR_GITHUB_OAUTH_CLIENT_SECRET";

		public const string DefaultScopesSettingName = "GitHubOAuthScopes";
		private const string DefaultScopes = "user,user:email,user:follow,public_repo,repo,repo_deployment,repo:status,delete_repo,notifications,gist,read:repo_hook,write:repo_hook,admin:repo_hook,admin:org_hook,read:org,write:org,admin:org,read:public_key,write:public_key,admin:public_key,read:gpg_key,write:gpg_key,admin:gpg_key";

		public const string DefaultCallbackUrlSettingName = "GitHubOAuthCallbackUrl";
		private const string DefaultCallbackUrl = "http://localhost:34106/";
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitHubOAuthTwoZeroConfiguration));

		#endregion


		#region Constructors

		public GitHubOAuthTwoZeroConfiguration(IHostInstance hostInstance, IConfigurationManager configurationManager)
		{
			// Both arguments must be non-null, since the instance supplies the base URI and the
			// manager supplies every other value.
			Require.ArgumentNotNull(() => hostInstance);
			Require.ArgumentNotNull(() => configurationManager);

			this.BaseUri = hostInstance.BaseUrl;
			this.Domain = this.BaseUri;
			// Relative paths, resolved against BaseUri by whatever consumes this configuration.
			this.AuthorizeUri = "login/oauth/authorize";
			this.TokenUri = "login/oauth/access_token";

			// Each lambda returns true only when the value is null or whitespace.
			this.CallbackUri = configurationManager.GetSettingValue(DefaultCallbackUrlSettingName, DefaultCallbackUrl, (string v) => { if (string.IsNullOrWhiteSpace(v)) { return true; } return false; });
			this.ConsumerSecret = configurationManager.GetSettingValue(DefaultConsumerSecretSettingName, DefaultConsumerSecret, (string v) => { if (string.IsNullOrWhiteSpace(v)) { return true; } return false; });
			this.ConsumerKey = configurationManager.GetSettingValue(DefaultConsumerKeySettingName, DefaultConsumerKey, (string v) => { if (string.IsNullOrWhiteSpace(v)) { return true; } return false; });
			// Scopes are split on commas without trimming, so a setting of "repo, gist" yields
			// "repo" and " gist".
			this.Scopes = configurationManager.GetSettingValue(DefaultScopesSettingName, DefaultScopes, (string v) => { if (string.IsNullOrWhiteSpace(v)) { return true; } return false; }).Split(',');

			Logger.LogDebug("OAuth configuration [{0}]", ToString());
		}

		#endregion


		#region Public Properties

		public string AuthorizeUri { get; }
		public string TokenUri { get; }
		public string ConsumerKey { get; }
		public string ConsumerSecret { get; }
		public string Domain { get; }
		public IEnumerable<string> Scopes { get; }

		public string BaseUri { get; }

		#endregion

		public string CallbackUri { get; }

		#region Object Overrides

		public sealed override string ToString()
		{
			var sb = new StringBuilder();

			sb.AppendFormat("Domain [{0}] BaseUri [{1}] Callback [{2}] Scopes [{3}]", Domain, BaseUri, CallbackUri, string.Join(",", Scopes));
			// Only whether the key and secret equal the built-in defaults is written, so the debug
			// log in the constructor never contains their values.
			sb.AppendFormat(" ConsumerKey [{0}]", DefaultConsumerKey.Equals(ConsumerKey) ? "Default" : "Custom");
			sb.AppendFormat(" ConsumerSecret [{0}]", DefaultConsumerSecret.Equals(ConsumerSecret) ? "Default" : "Custom");

			return sb.ToString();
		}

		#endregion
	}
}
