/*
 * Converts a Sourcetree account's stored credential type into Octokit Credentials for GitHub API
 * calls, and picks the server configuration that matches an authentication scheme. One
 * GetCredentials overload reads the secret from the injected secret manager under the host's REST
 * credentials category; the other takes the secret from its caller. Both return anonymous
 * credentials when the account, its credentials or the credential type is absent or not handled.
 * Both throw a type-specific authentication exception when a needed secret is empty or whitespace.
 * Subclasses must supply the supported schemes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Octokit;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Configuration;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;
using Sourcetree.Api.Account.Pat;

namespace SourceTree.Host.GitHub
{
	public abstract class AbstractGitHubCredentialsAdapter : ICredentialsAdapter<Credentials>
	{
		public abstract IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes { get; }

		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractGitHubCredentialsAdapter));

		private ISecretManager SecretManager { get; }

		private IConfigurationManager ConfigurationManager { get; }

		/// <summary>
		/// MEF builds instances through this constructor, and the secret manager is imported by the
		/// contract name shown so that one specific ISecretManager export is chosen.
		/// </summary>
		[ImportingConstructor]
		protected AbstractGitHubCredentialsAdapter
		(
			[Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager,
			IConfigurationManager configurationManager
		)
		{
			Require.ArgumentNotNull(() => secretManager);
			SecretManager = secretManager;

			Require.ArgumentNotNull(() => configurationManager);
			ConfigurationManager = configurationManager;
		}

		public Task<Credentials> GetCredentials(IAccount account)
		{
			// The checks run in a fixed order: null account, then null credentials, then type
			// matches. This order keeps account.Credentials.GetType() in the final log line from
			// being reached with null credentials.
			if (account == null)
			{
				Logger.LogDebug("Account is null. Defaulting to anonymous.");
				return Task.FromResult(Credentials.Anonymous);
			}

			if (account.Credentials == null)
			{
				Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
				return Task.FromResult(Credentials.Anonymous);
			}

			if (account.Credentials is BasicAuthCredentials basic)
			{
				// Basic-auth secrets are keyed by username plus host base URL, so one user on two
				// hosts has two separate entries. Personal access tokens and OAuth secrets are
				// keyed by account id instead.
				string secret = SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey(basic.Username, account.HostInstance.BaseUrl)).ToUnsecureString();
				// A whitespace-only secret counts as missing, so an entry holding only spaces
				// raises the exception rather than sending a blank password.
				if (string.IsNullOrWhiteSpace(secret))
				{
					throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret, string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat, basic.Username, account.HostInstance.Domain), Messages.BasicAuthUnableToFindSecretAdvice);
				}
				// Basic auth is the only branch that passes a username. The token branches use
				// Octokit's single-argument token constructor.
				return Task.FromResult(new Credentials(basic.Username, secret));
			}

			if (account.Credentials is PersonalAccessTokenCredentials pat)
			{
				string secret = SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, account.Id).ToUnsecureString();
				if (string.IsNullOrWhiteSpace(secret))
				{
					throw new PATAuthAuthenticationException(Labels.PATUnableToFindSecret, string.Format(Messages.PATUnableToFindSecretDetailsFormat, pat.Username, account.HostInstance.Domain), Messages.PATUnableToFindSecretAdvice);
				}
				return Task.FromResult(new Credentials(secret));
			}

			if (account.Credentials is OAuthTwoZeroCredentials oauth)
			{
				// The OAuth access token is looked up exactly as a personal access token is, and
				// it is sent the same way.
				string secret = SecretManager.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, account.Id).ToUnsecureString();
				if (string.IsNullOrWhiteSpace(secret))
				{
					throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret, string.Format(Messages.OAuthUnableToFindSecretDetailsFormat, oauth.Username, account.HostInstance.Domain), Messages.OAuthUnableToFindSecretAdvice);
				}

				return Task.FromResult(new Credentials(secret));
			}

			// Unrecognized credential types fall back to anonymous instead of failing, so calls
			// still go out but without authentication.
			Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
			return Task.FromResult(Credentials.Anonymous);
		}

		/// <summary>
		/// Same branching as the overload above, but without reading the secret manager. This suits
		/// a secret the caller already holds.
		/// </summary>
		public Task<Credentials> GetCredentials(IAccount account, string secret)
		{
			if (account == null)
			{
				Logger.LogDebug("Account is null. Defaulting to anonymous.");
				return Task.FromResult(Credentials.Anonymous);
			}

			if (account.Credentials == null)
			{
				Logger.LogDebug("Account.Credentials is null. Defaulting to anonymous.");
				return Task.FromResult(Credentials.Anonymous);
			}

			if (account.Credentials is BasicAuthCredentials basic)
			{
				if (string.IsNullOrWhiteSpace(secret))
				{
					// The missing-secret exceptions match those thrown by the stored-secret
					// overload, so callers handle both overloads alike.
					throw new BasicAuthAuthenticationException(Labels.BasicAuthUnableToFindSecret, string.Format(Messages.BasicAuthUnableToFindSecretDetailsFormat, basic.Username, account.HostInstance.Domain), Messages.BasicAuthUnableToFindSecretAdvice);
				}
				return Task.FromResult(new Credentials(basic.Username, secret));
			}

			if (account.Credentials is PersonalAccessTokenCredentials pat)
			{
				if (string.IsNullOrWhiteSpace(secret))
				{
					throw new PATAuthAuthenticationException(Labels.PATUnableToFindSecret, string.Format(Messages.PATUnableToFindSecretDetailsFormat, pat.Username, account.HostInstance.Domain), Messages.PATUnableToFindSecretAdvice);
				}
				return Task.FromResult(new Credentials(secret));
			}

			if (account.Credentials is OAuthTwoZeroCredentials oauth)
			{
				if (string.IsNullOrWhiteSpace(secret))
				{
					throw new OAuthAuthenticationException(Labels.OAuthUnableToFindSecret, string.Format(Messages.OAuthUnableToFindSecretDetailsFormat, oauth.Username, account.HostInstance.Domain), Messages.OAuthUnableToFindSecretAdvice);
				}

				return Task.FromResult(new Credentials(secret));
			}

			Logger.LogDebug("Credentials type [{0}] is not supported. Defaulting to anonymous", account.Credentials.GetType());
			return Task.FromResult(Credentials.Anonymous);
		}

		/// <summary>
		/// An OAuth bearer scheme gets a GitHub OAuth configuration built with the configuration
		/// manager. A personal access token scheme gets a basic-auth server configuration for the
		/// host.
		/// </summary>
		public ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme, IHostInstance hostInstance)
		{
			if (authenticationScheme is OAuthTwoZeroBearerAuthenticationScheme)
			{
				return new GitHubOAuthTwoZeroConfiguration(hostInstance, ConfigurationManager);
			}

			if (authenticationScheme is PersonalAccessTokenAuthenticationScheme)
			{
				return new BasicAuthServerConfiguration(hostInstance);
			}

			// Any other scheme, including null, ends here with a null result that callers must
			// handle.
			Logger.LogDebug("Unable to idenfity [{0}] returning null", authenticationScheme);
			return null;
		}
	}
}
