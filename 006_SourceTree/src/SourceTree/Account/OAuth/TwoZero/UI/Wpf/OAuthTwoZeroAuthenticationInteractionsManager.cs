/*
 * Gets and refreshes OAuth 2.0 security tokens, and is exported through MEF as an authentication
 * interactions manager. Each call first checks the configuration. It then builds a new
 * OAuthAuthenticator from that configuration and the injected web manager, and awaits either the
 * first-time flow or the refresh flow. An OAuthException from either flow is rethrown with a fixed
 * message.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SourceTree.Account.OAuth.TwoZero.UI.Wpf;
using SourceTree.Accounts;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Exceptions;
using SourceTree.Logging;
using SourceTree.Web;

namespace SourceTree.Account.OAuth.TwoZero.UI.Wpf {
	/// <summary>
	/// Two exports let importers resolve this manager either by the contract type alone or by that
	/// type plus the "oauth2.0" contract name.
	/// </summary>
	[Export(typeof(IRemoteHostAuthenticationInteractionsManager<IOAuthTwoZeroOAuthConfiguration>))]
	[Export("oauth2.0", typeof(IRemoteHostAuthenticationInteractionsManager<IOAuthTwoZeroOAuthConfiguration>))]
	public class OAuthTwoZeroAuthenticationInteractionsManager : IRemoteHostAuthenticationInteractionsManager<IOAuthTwoZeroOAuthConfiguration> {

		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(OAuthTwoZeroAuthenticationInteractionsManager));

		private readonly IWebManager _webManager;

		/// <summary>
		/// MEF supplies the web manager, and it is passed to every authenticator this class
		/// creates.
		/// </summary>
		[ImportingConstructor]
		public OAuthTwoZeroAuthenticationInteractionsManager(IWebManager webManager) {
			_webManager = webManager;
		}

		public async Task<ISecurityToken> GetSecret(IOAuthTwoZeroOAuthConfiguration credentialsServerConfiguration, CancellationToken cancellationToken) {
			// A missing configuration is logged at debug level and gives a null token, not an
			// exception.
			if (credentialsServerConfiguration == null) {
				Logger.LogDebug("No configuration");
				return null;
			}
			// Each call builds its own authenticator, so nothing carries over between requests.
			var oAuthAuthenticator = new OAuthAuthenticator(credentialsServerConfiguration, _webManager);

			var token = new AccessToken();
			try {
				token = await oAuthAuthenticator.GetAuthAsync(cancellationToken);
			} catch (OAuthException e) {
				throw new OAuthException("Unable to get user secret", e);
			}

			return token;
		}

		/// <summary>
		/// Unlike GetSecret, this takes no cancellation token, so a refresh cannot be cancelled
		/// through this method.
		/// </summary>
		public async Task<ISecurityToken> RefreshSecret(string refreshSecret, IOAuthTwoZeroOAuthConfiguration credentialsServerConfiguration) {
			if (credentialsServerConfiguration == null) {
				Logger.LogDebug("No configuration");
				return null;
			}
			var oAuthAuthenticator = new OAuthAuthenticator(credentialsServerConfiguration, _webManager);

			var token = new AccessToken();
			try {
				token = await oAuthAuthenticator.RefreshAuthAsync(refreshSecret);
			} catch (OAuthException e) {
				throw new OAuthException("Unable to get user secret", e);
			}

			return token;
		}
	}
}
