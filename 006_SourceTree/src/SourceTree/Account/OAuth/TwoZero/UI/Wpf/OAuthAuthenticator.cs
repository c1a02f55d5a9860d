/*
 * Both entry points build a token form and hand it to RequestTokenAsync: GetAuthAsync first gets
 * an authorisation code through the browser and a local listener, while RefreshAuthAsync sends the
 * stored refresh token directly. RequestTokenAsync adds the client credentials, posts the form to
 * the token URI resolved against BaseUri, and returns the deserialised AccessToken. A refused
 * request or a response without an access token raises OAuthException. The instance keeps only the
 * configuration and the web manager, and each call creates and disposes its own listener and HTTP
 * client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Exceptions;
using SourceTree.Web;

namespace SourceTree.Account.OAuth.TwoZero.UI.Wpf {
	/// <summary>
	/// OAuth 2.0 authorisation-code flow: the browser asks the user, the code comes back to a
	/// listener on the callback URI and is exchanged at the token URI; a refresh token is
	/// exchanged the same way.
	/// </summary>
	public class OAuthAuthenticator {
		private readonly IOAuthTwoZeroOAuthConfiguration _configuration;
		private readonly IWebManager _webManager;

		public OAuthAuthenticator(IOAuthTwoZeroOAuthConfiguration configuration, IWebManager webManager) {
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			_webManager = webManager;
		}

		private Uri ServerUri(string relative) => new Uri(new Uri(_configuration.BaseUri.TrimEnd('/') + "/"), relative);

		public async Task<AccessToken> GetAuthAsync(CancellationToken cancellationToken) {
			// A fresh 32-character hex value per attempt, checked against the callback's state so
			// the answer belongs to this request; it is hex only, so it needs no escaping.
			var state = Guid.NewGuid().ToString("N");
			// A null scope list counts as none and blank entries are dropped; when nothing is
			// left, the scope parameter is omitted altogether.
			var scopes = string.Join(" ", (_configuration.Scopes ?? Enumerable.Empty<string>()).Where(s => !string.IsNullOrWhiteSpace(s)));
			var authorizeUri = $"{ServerUri(_configuration.AuthorizeUri)}?client_id={Uri.EscapeDataString(_configuration.ConsumerKey)}&response_type=code&state={state}&redirect_uri={Uri.EscapeDataString(_configuration.CallbackUri)}"
				+ (scopes.Length > 0 ? "&scope=" + Uri.EscapeDataString(scopes) : string.Empty);

			string code;
			// The listener must be started before the browser opens so the redirect has somewhere
			// to land; it is disposed when the block ends, after the first callback is handled.
			using (var listener = new HttpListener()) {
				listener.Prefixes.Add(_configuration.CallbackUri);
				listener.Start();
				// With UseShellExecute, the URI opens in the user's default browser rather than
				// being treated as a program.
				Process.Start(new ProcessStartInfo(authorizeUri) { UseShellExecute = true });

				HttpListenerContext context;
				// Cancelling stops the listener, which makes GetContextAsync fail; the filter
				// turns only that failure into OperationCanceledException, and any other error
				// propagates unchanged.
				using (cancellationToken.Register(() => listener.Stop())) {
					try {
						context = await listener.GetContextAsync();
					} catch (Exception) when (cancellationToken.IsCancellationRequested) {
						throw new OperationCanceledException(cancellationToken);
					}
				}

				var query = context.Request.QueryString;
				code = query["code"];
				// The closing page is sent before the code and state are checked, so the browser
				// tab gets an answer even when authorisation failed.
				var page = Encoding.UTF8.GetBytes("<html><body>Sourcetree: you can close this window.</body></html>");
				context.Response.ContentType = "text/html";
				await context.Response.OutputStream.WriteAsync(page, 0, page.Length);
				context.Response.Close();

				// A missing code or a state mismatch both fail; the detail is error_description,
				// else error, else null.
				if (string.IsNullOrEmpty(code) || query["state"] != state) {
					throw new OAuthException("Authorisation was not granted", query["error_description"] ?? query["error"], HttpStatusCode.Unauthorized);
				}
			}

			// redirect_uri must match the value sent in the authorise request.
			return await RequestTokenAsync(new Dictionary<string, string> {
				{ "grant_type", "authorization_code" },
				{ "code", code },
				{ "redirect_uri", _configuration.CallbackUri },
			});
		}

		/// <summary>
		/// No browser and no listener are involved here: the refresh token is exchanged at the
		/// token URI at once.
		/// </summary>
		public Task<AccessToken> RefreshAuthAsync(string refreshToken) {
			return RequestTokenAsync(new Dictionary<string, string> {
				{ "grant_type", "refresh_token" },
				{ "refresh_token", refreshToken },
			});
		}

		/// <summary>
		/// The client identifies itself both by basic authentication and in the form, as the
		/// hosts differ in which they read.
		/// </summary>
		private async Task<AccessToken> RequestTokenAsync(Dictionary<string, string> form) {
			// Indexer assignment overwrites any client_id or client_secret already in the form.
			form["client_id"] = _configuration.ConsumerKey;
			form["client_secret"] = _configuration.ConsumerSecret;

			// The proxy comes from the web manager when there is one; a new handler and client are
			// made and disposed for every token request.
			using (var handler = new HttpClientHandler { Proxy = _webManager?.GetCustomProxy() })
			using (var client = new HttpClient(handler)) {
				var request = new HttpRequestMessage(HttpMethod.Post, ServerUri(_configuration.TokenUri)) { Content = new FormUrlEncodedContent(form) };
				request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				// Basic credentials are the UTF-8 bytes of "key:secret" in base64.
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
					Convert.ToBase64String(Encoding.UTF8.GetBytes(_configuration.ConsumerKey + ":" + _configuration.ConsumerSecret)));
				// TryParseAdd skips a user agent that does not parse instead of throwing.
				request.Headers.UserAgent.TryParseAdd(_webManager?.HostUserAgent);

				var response = await client.SendAsync(request);
				var body = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode) {
					// The raw response body travels in the exception, since the host's error text
					// is only there.
					throw new OAuthException("The token request was refused", body, response.StatusCode);
				}

				// A 2xx body that deserialises to null, or has an empty access_token, is still
				// treated as failure.
				var token = JsonConvert.DeserializeObject<AccessToken>(body);
				if (string.IsNullOrEmpty(token?.Secret)) {
					throw new OAuthException("The token response holds no access token", body, response.StatusCode);
				}
				return token;
			}
		}
	}
}
