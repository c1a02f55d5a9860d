/*
 * Exported by MEF under both the plain contract and the "oauth2.0" name. Prompting and refreshing
 * each read the host's OAuth 2.0 configuration for the bearer scheme, get a token from the
 * interactions manager and pass it to Save. Save writes the token only when it carries a secret,
 * and its result is what both paths return.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using SourceTree.Accounts;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Api.Host;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;

namespace SourceTree.Account.OAuth.TwoZero.UI.Wpf {
	/// <summary>
	/// Gets and renews OAuth 2.0 tokens through the "oauth2.0" interactions manager and stores
	/// them: the access token under the account id (where the hosts read it) and under the
	/// account's secret keys, the refresh token under the id plus "/refresh_token".
	/// </summary>
	[Export(typeof(IRemoteHostAuthenticationManager))]
	[Export("oauth2.0", typeof(IRemoteHostAuthenticationManager))]
	public class OAuthTwoZeroAuthenticationManager : AbstractRemoteHostAuthenticationManager {
		private readonly IRemoteHostAuthenticationInteractionsManager<IOAuthTwoZeroOAuthConfiguration> _interactionsManager;
		private readonly ISecretManager _secretManager;

		[ImportingConstructor]
		public OAuthTwoZeroAuthenticationManager(
			[Import("oauth2.0", typeof(IRemoteHostAuthenticationInteractionsManager<IOAuthTwoZeroOAuthConfiguration>))] IRemoteHostAuthenticationInteractionsManager<IOAuthTwoZeroOAuthConfiguration> interactionsManager,
			[Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager)
			: base(secretManager, new OAuthTwoZeroBearerAuthenticationScheme()) {
			// Only the interactions manager is checked here; the secret manager goes to the base
			// class as well as into the field.
			Require.ArgumentNotNull(() => interactionsManager);
			_interactionsManager = interactionsManager;
			_secretManager = secretManager;
		}

		public override async Task<bool> PromptToRefreshSecretAsync(IAccount account, IHostInstance hostInstance, CancellationToken cancellationToken) {
			// Without a host instance there is no configuration to prompt against, so the call
			// reports failure.
			if (hostInstance == null) {
				return false;
			}
			// The as cast gives null when the host's configuration for this scheme is not OAuth
			// 2.0, and that null is passed on to the interactions manager.
			var configuration = hostInstance.GetCredentialsServerConfiguration(AuthenticationScheme) as IOAuthTwoZeroOAuthConfiguration;
			return Save(account, await _interactionsManager.GetSecret(configuration, cancellationToken));
		}

		/// <summary>
		/// This overload uses the account's own host; a null host ends in false through the
		/// overload above.
		/// </summary>
		public override Task<bool> PromptToRefreshSecretAsync(IAccount account, CancellationToken token) {
			return PromptToRefreshSecretAsync(account, account.HostInstance, token);
		}

		public override async Task<bool> RefreshSecretAsync(IAccount account, string refreshSecret, CancellationToken cancellationToken) {
			var configuration = account.HostInstance.GetCredentialsServerConfiguration(AuthenticationScheme) as IOAuthTwoZeroOAuthConfiguration;
			// Renews from the stored refresh secret instead of prompting the user.
			return Save(account, await _interactionsManager.RefreshSecret(refreshSecret, configuration));
		}

		private bool Save(IAccount account, ISecurityToken token) {
			// A null token or an empty secret writes nothing and returns false.
			if (string.IsNullOrEmpty(token?.Secret)) {
				return false;
			}
			var category = account.HostInstance.RestCredentialsCategory;
			var username = account.Credentials.Username;
			// The base class receives the secret as a SecureString, and the secret manager also
			// gets it as plain text under the REST category.
			SaveSecret(account, token.Secret.ToSecureString());
			_secretManager.SaveSecretByCategory(category, account.Id, username, token.Secret);
			// A refresh token is stored only for an AccessToken that has one; otherwise this
			// method leaves any earlier refresh entry as it is.
			if (token is AccessToken accessToken && !string.IsNullOrEmpty(accessToken.RefreshToken)) {
				_secretManager.SaveSecretByCategory(category, account.Id + "/refresh_token", username, accessToken.RefreshToken);
			}
			return true;
		}
	}
}
