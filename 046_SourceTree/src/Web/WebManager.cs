/*
 * Builds the outbound proxy for RestSharp, HttpClient and WebClient traffic from stored settings,
 * and manages the basic-auth credentials for that proxy. Credentials are cached in one field. When
 * the cache is empty they are rebuilt from the user name setting plus a password read from the
 * secret store, or obtained by prompting the user. When a proxy answers 407, the cache is cleared
 * if it still holds the rejected credentials, and then replacement credentials are fetched.
 * GetFileAsync downloads bytes through the same proxy setup with a composed user-agent header.
 */
using RestSharp;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Security;
using slf4net;
using SourceTree.Shared;
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Http;
using System.Security;

namespace SourceTree.Web
{
    [Export(typeof(IWebManager))]
    public  class WebManager : IWebManager
    {
        #region Fields
        /// <summary>
        /// Null means the credentials are not loaded yet or were invalidated. It is filled by
        /// GetProxyCredentials or PromptForProxyCredentials and cleared by
        /// MarkProxyCredentialsInvalid.
        /// </summary>
        private NetworkCredential _proxyCredentials;
        #endregion
        #region Properties
        public IInteractionsManager InteractionsManager { get; }
        public ISecretManager SecretManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        #endregion

        /// <summary>
        /// The secret manager is imported by the contract name "windowscredentialmanager". Each
        /// dependency is null-checked before it is assigned.
        /// </summary>
        [ImportingConstructor]
        public WebManager(
            IInteractionsManager interactionsManager,
            IConfigurationManager configurationManager,
            [Import("windowscredentialmanager", typeof(ISecretManager))]ISecretManager secretManager
        )
        {
            System.Require.ArgumentNotNull(() => interactionsManager);
            InteractionsManager = interactionsManager;
            System.Require.ArgumentNotNull(() => secretManager);
            SecretManager = secretManager;
            System.Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
        }
        public void ConfigureCustomProxy(RestClient restclient)
        {
            restclient.Proxy = GetCustomProxy();
        }

        public void ConfigureCustomProxy(HttpClientHandler clientHandler)
        {
            clientHandler.Proxy = GetCustomProxy();
        }

        /// <summary>
        /// Returns true only for a 407 response to a request that went through a proxy, when
        /// replacement credentials were found. Those credentials are set on the request's proxy so
        /// the caller can retry.
        /// </summary>
        public bool CheckRestProxyAuthentication(IRestResponse resp, HttpWebRequest request, bool promptUser)
        {
            if (request != null && resp != null && request.Proxy != null && resp.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // The credentials the request actually sent are looked up for the proxy address
                // resolved from a fixed sample URI, with the Basic scheme.
                var usedCredentials = request.Proxy.Credentials == null ? null : request.Proxy.Credentials.GetCredential(request.Proxy.GetProxy(new Uri("http://www.google.com")), "Basic");
                if (usedCredentials != null)
                {
                    MarkProxyCredentialsInvalid(usedCredentials);
                }

                // If the cache was cleared, this reloads from storage or prompts when promptUser
                // is true. Otherwise it returns the still-cached credentials.
                var credentials = GetProxyCredentials(promptUser);
                if (credentials != null)
                {
                    // Proxy authentication required, supply the proxy credentials now.
                    var proxy = request.Proxy;
                    proxy.Credentials = credentials;
                    return true;
                }
            }

            return false;
        }

        public void MarkProxyCredentialsInvalid(NetworkCredential cred)
        {
            // A match needs the same user name and the same plaintext password. Both SecureStrings
            // are converted to strings for the comparison.
            if (_proxyCredentials != null && cred != null && cred.UserName.Equals(_proxyCredentials.UserName) && AuthenticationHelper.SecureStringToString(cred.SecurePassword).Equals(AuthenticationHelper.SecureStringToString(_proxyCredentials.SecurePassword)))
            {
                _proxyCredentials = null;

                string username;
                SecureString pwd;
                GetSavedProxyAuthentication(out username, out pwd);
                if (!string.IsNullOrEmpty(username) && pwd != null)
                {
                    // The secret is deleted only when both a saved user name and a saved password
                    // exist.
                    SecretManager.DeleteSecretByCategory(WebManager.SecretGroupName, MakeSecretKey(null, null));
                }

                // A new WebClient reports the process default proxy here, so this clears
                // credentials on that shared default.
                var client = new WebClient();
                if (client.Proxy != null)
                {
                    client.Proxy.Credentials = null;
                }
            }
        }

        /// <summary>
        /// Lookup order is cache, then storage, then an optional prompt. A successful prompt fills
        /// the cache, which is returned. Null is returned when nothing is stored and prompting is
        /// off or cancelled.
        /// </summary>
        public NetworkCredential GetProxyCredentials(bool promptIfBlank)
        {
            if (_proxyCredentials == null)
            {
                string username;
                SecureString pwd;
                GetSavedProxyAuthentication(out username, out pwd);

                if (!string.IsNullOrEmpty(username) && pwd != null)
                {
                    _proxyCredentials = new NetworkCredential(username, pwd);
                }
                else if (promptIfBlank)
                {
                    PromptForProxyCredentials();
                }
            }

            return _proxyCredentials;
        }

        public void PromptForProxyCredentials()
        {
            var details = InteractionsManager.PromptForUsernameAndSecret(Labels.ProxyServerHostName, string.Empty);
            // On cancel, no setting, secret or cache is changed.
            if (!details.Success)
            {
                return;
            }

            // The user name and password are saved before the read-back below, because the
            // read-back takes the user name from settings and the password from the secret store.
            ConfigurationManager.SetSettingValue("ProxyBasicAuthUserName", details.User);
            ConfigurationManager.SaveSettings();
            // MakeSecretKey is passed as the key builder, so the secret is stored under the
            // ProxyServer setting value.
            InteractionsManager.SaveSecret(Labels.ProxyServerHostName, SecretGroupName, MakeSecretKey, details);

            string username;
            SecureString pwd;
            GetSavedProxyAuthentication(out username, out pwd);
            if (!string.IsNullOrEmpty(username) && pwd != null)
            {
                // Basic auth is enabled only after the read-back succeeds; from then on,
                // GetCustomProxy attaches credentials.
                ConfigurationManager.SetSettingValue("ProxyBasicAuth", true);
                ConfigurationManager.SaveSettings();

                _proxyCredentials = new NetworkCredential(username, pwd);
            }
        }

        /// <summary>
        /// Both arguments are ignored, so every proxy secret shares one key: the current
        /// ProxyServer setting, or null if it is unset. After that setting changes, reads use the
        /// new key and no longer find the earlier secret.
        /// </summary>
        private string MakeSecretKey(string host, string username)
        {
            var url = ConfigurationManager.GetSettingValue<string>("ProxyServer", null);
            return url; // store one set of credentials/url
        }

        public void ConfigureCustomProxy(WebClient webclient)
        {
            webclient.Proxy = GetCustomProxy();
        }

        public void GetSavedProxyAuthentication(out string username, out SecureString password)
        {
            username = ConfigurationManager.GetSettingValue<string>("ProxyBasicAuthUserName", null);
            password = SecretManager.ReadSecretByCategory(WebManager.SecretGroupName, MakeSecretKey(null, null));
        }

        public IWebProxy GetCustomProxy()
        {
            ProxyMode mode = ConfigurationManager.GetSettingValue<ProxyMode>("ProxyServerMode", default(ProxyMode));
            if (mode != ProxyMode.Custom)
            {
                return null;
            }

            string proxyServer = ConfigurationManager.GetSettingValue<string>("ProxyServer", null);
            int proxyPort = ConfigurationManager.GetSettingValue<int>("ProxyPort", 0);
            bool checkBasic = ConfigurationManager.GetSettingValue<bool>("ProxyBasicAuth", false);

            try
            {
                // give the credentials to authenticate to the proxy server
                WebProxy proxy = new WebProxy(proxyServer, proxyPort);
                if (!checkBasic)
                {
                    return proxy;
                }

                // Passing false means building a proxy never opens a prompt. With nothing stored,
                // the proxy is returned without credentials.
                var proxyCredentials = GetProxyCredentials(false);
                if (proxyCredentials != null)
                {
                    proxy.Credentials = proxyCredentials;
                }
                return proxy;
            }
            catch (Exception e)
            {
                logger.Debug(e, "Unable to configure custom proxy {0}:{1}", proxyServer, proxyPort);
            }

            return null;
        }
        #region Constants

        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(WebManager));
        /// <summary>
        /// Evaluates to "sourcetree-proxy".
        /// </summary>
        public static readonly string SecretGroupName = string.Format("{0}-proxy", "sourcetree");
        #endregion
    

        /// <summary>
        /// GetEntryAssembly can return null, for example when hosted from unmanaged code, so fixed
        /// fallbacks are used.
        /// </summary>
        public string ApplicationName => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "SourceTree";

        public string ApplicationVersion => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0.0";

        public string ApplicationUserAgent => $"{ApplicationName}/{ApplicationVersion}";

        public string HostUserAgent => $"{ApplicationUserAgent} ({Environment.OSVersion.VersionString})";

        /// <summary>
        /// The handler and client are disposed after the download completes. A non-success status
        /// makes GetByteArrayAsync throw HttpRequestException.
        /// </summary>
        public async System.Threading.Tasks.Task<byte[]> GetFileAsync(Uri requestUri, string authenticationHeaderValue)
        {
            using (var handler = new HttpClientHandler())
            {
                ConfigureCustomProxy(handler);
                using (var client = new HttpClient(handler))
                {
                    // TryParseAdd skips the value without throwing if it cannot be parsed as a
                    // product token.
                    client.DefaultRequestHeaders.UserAgent.TryParseAdd(HostUserAgent);
                    if (authenticationHeaderValue != null)
                        client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", authenticationHeaderValue);
                    return await client.GetByteArrayAsync(requestUri);
                }
            }
        }
    }
}
