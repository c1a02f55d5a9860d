/*
 * Wraps the survey server's Refit client, attaching an anonymous per-installation ID to each call
 * and turning exceptions into logged failures. The main constructor builds an HttpClient whose
 * AuthHttpClientHandler calls ConstructJwtToken for every request carrying an Authorization
 * header, so each token is signed over that request's path and body. The anonymous ID is read from
 * settings, or created and saved on first use. Submitting a survey and recording a shown prompt
 * report success as a bool; the other calls return normally even when they fail.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using SourceTree.Configuration;
using SourceTree.Utils;
using SourceTree.Web;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Refit;
using SourceTree.Analytics.NPS.Transport;
using SourceTree.Logging;

namespace SourceTree.Analytics.NPS.Service
{
    sealed class NPSFeedbackService {

		private const string NPS_AUDIENCE = "sourcetree-nps-bridge";
		private const string NPS_ISSUER = "sourcetree-win";
		private const string NPS_OS = "windows";
		private const string NPS_CLIENT = "windows";

		/// <summary>
		/// Number of characters ReadKeyData reads from the key image.
		/// </summary>
		private const int KEY_SIZE = 1636;

		public static readonly string AppVersionSettingName = "ApplicationVersion";
		public static readonly string NPSAnonUserUidSettingName = "NPSAnonUId";
        public static readonly string NPSSecretSettingName = "NPSSecret";
        public static readonly string NPSURLSettingName = "NPSUrl";
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(NPSFeedbackService));

        INPSService _npsService;
        IConfigurationManager _configurationManager;
        IWebManager _webManager;
        readonly Guid _anonUserUId;

		public NPSFeedbackService(IConfigurationManager configurationManager, IWebManager webManager) {
			_configurationManager = configurationManager;
            _webManager = webManager;

            // The handler's proxy comes from the web manager.
            AuthHttpClientHandler authHandler = new AuthHttpClientHandler(ConstructJwtToken) {
                Proxy = _webManager.GetCustomProxy()
            };

            var client = new HttpClient(authHandler) {
                BaseAddress = new Uri(configurationManager.GetSettingValue(NPSURLSettingName, "https://survey-bridge.example"))
			};

			// Refit generates the INPSService implementation over this client and serializes
			// bodies with Newtonsoft.Json, so the JsonProperty names on the transport types are
			// used.
			_npsService = RestService.For<INPSService>(client, new RefitSettings(new NewtonsoftJsonContentSerializer()));

            // A missing or unparsable stored ID is replaced with a new GUID and saved, so later
            // runs reuse the same ID.
            var anonUserUIdString = configurationManager.GetSettingValue(NPSAnonUserUidSettingName, "");
            if (string.IsNullOrEmpty(anonUserUIdString) || !Guid.TryParse(anonUserUIdString, out _anonUserUId)) {
                _anonUserUId = Guid.NewGuid();
                _configurationManager.SetSettingValue(NPSAnonUserUidSettingName, _anonUserUId.ToString());
                _configurationManager.SaveSettings();
			}
        }

        /// <summary>
        /// Uses the supplied INPSService as it is, with no HTTP client or token handler of its own.
        /// </summary>
        public NPSFeedbackService(IConfigurationManager configurationManager, INPSService npsService) {
            _configurationManager = configurationManager;
            _npsService = npsService;
        }

		/// <summary>
		/// Fills in the OS, OS version, client and app version here, so callers pass only the
		/// answers; the version falls back to "0.0.0" when unset. Any exception from the call is
		/// logged and returns false.
		/// </summary>
		public async Task<bool> SendFeedbackAsync(int rating, string feedback, bool okayToContact, string role, bool completed = true) {
			Logger.LogDebug("NPS: Submitting feedback");
			var appVersion = _configurationManager.GetSettingValue(AppVersionSettingName, "0.0.0");

			var npsSurvey = new NPSSurvey() {
                Completed = completed,
				Rating = rating,
				Attributes = new NPSSurveyAttributes() {
					Comment = feedback,
					OS = NPS_OS,
					OSVersion = WindowsOSHelper.GetWindowsVersionNumber(),
					Client = NPS_CLIENT,
					AllowContact = okayToContact,
                    Version = appVersion,
                    Role = role
				}
			};

			try {
				await _npsService.SubmitSurveyAsync(_anonUserUId.ToString(), npsSurvey).ConfigureAwait(false);

				return true;
			} catch (Exception exc) {
				Logger.LogError(exc, $"NPS: Couldn't submit survey: {exc.Message}");
				return false;
			}
		}

        /// <summary>
        /// Errors are logged and swallowed, so the caller cannot tell whether the server recorded
        /// the dismissal.
        /// </summary>
        public async Task RecordIgnorePromptAsync(int displayCount) {
            Logger.LogDebug($"NPS: prompt ignored, notifying service.");

            try {
                await _npsService.RecordIgnoredPromptAsync(_anonUserUId.ToString(), displayCount).ConfigureAwait(false);
            } catch (Exception exc) {
                Logger.LogError(exc, "NPS: Couldn't record ignore");
            }
        }

        /// <summary>
        /// Returns true only when the server call completes without throwing; the data manager
        /// shows the prompt only in that case.
        /// </summary>
        public async Task<bool> RecordShownPromptAsync(int promptCount) {
            Logger.LogDebug("NPS: prompt shown, notifying service.");

            try {
                await _npsService.RecordShownPromptAsync(_anonUserUId.ToString(), promptCount).ConfigureAwait(false);
                return true;
            } catch (Exception exc) {
                Logger.LogError(exc, "NPS: Couldn't record shown prompt");
            }

            return false;
        }

        public async Task OptInAsync() {
            Logger.LogDebug("NPS: user has opted-in.");

            try {
                await _npsService.OptInAsync(_anonUserUId.ToString()).ConfigureAwait(false);
            } catch (Exception exc) {
                Logger.LogError(exc, "NPS: Couldn't opt-in of survey");
            }
        }

        public async Task OptOutAsync() {
            Logger.LogDebug("NPS: user has opted-out.");

            try {
                await _npsService.OptOutAsync(_anonUserUId.ToString()).ConfigureAwait(false);
            } catch (Exception exc) {
                Logger.LogError(exc, "NPS: Couldn't opt-out of survey");
            }
        }

        public async Task LaunchHeartbeatAsync() {
            try {
                await _npsService.HeartbeatAsync().ConfigureAwait(false);
            } catch (Exception ex) {
                Logger.LogError(ex,"NPS: Couldn't contact server for heartbeat");
            }
        }

        private string KId
		{
			get
			{
				return $"{NPS_ISSUER}/prod";
			}
		}

		/// <summary>
		/// Builds an RS256 JWT for one request. The key string is read from the image named by the
		/// NPSSecret setting, then Base64-decoded into DER bytes and turned into an RSA key. The
		/// payload carries the audience, the issuer, a random jti, issued-at and a one-hour expiry
		/// in Unix seconds, plus a sha256 claim over the request path followed by the body, which
		/// ties the token to that exact request.
		/// </summary>
		private Task<string> ConstructJwtToken(string endPoint, string contentBody = "")
		{
			try
			{
				SecureString key = RSAExtensions.ReadKeyData(KEY_SIZE, _configurationManager.GetSettingValue(NPSSecretSettingName, ""));

				var header = new JwtHeader(
					new SigningCredentials(
						new RsaSecurityKey(RSAExtensions.DecodeRsaPrivateKey(Convert.FromBase64String(new NetworkCredential(string.Empty, key).Password))),
						SecurityAlgorithms.RsaSha256
					)
				);
				// The kid header value is the issuer followed by "/prod".
				header.Add("kid", KId);

				// Make a Unix timestamp:
				double iat = RSAExtensions.DateTimeToUnixTimestamp(DateTime.Now);
				double exp = iat + (3600); // Adding one hour

				var payload = new JwtPayload();
				payload.AddClaim(new Claim("aud", NPS_AUDIENCE));
				payload.AddClaim(new Claim("iss", NPS_ISSUER));
				payload.AddClaim(new Claim("jti", Guid.NewGuid().ToString()));
				// Casting to int drops the fraction, so both claims are whole seconds; for example
				// an iat of 1000.7 is written as 1000 and exp as 4600.
				payload.AddClaim(new Claim("iat", ((int)iat).ToString(), ClaimValueTypes.Integer));
				payload.AddClaim(new Claim("exp", ((int)exp).ToString(), ClaimValueTypes.Integer));
				payload.AddClaim(new Claim("sha256", RSAExtensions.HashSha256(endPoint + contentBody)));

				var token = new JwtSecurityToken(header, payload);
				var handler = new JwtSecurityTokenHandler();

				String tokenString = handler.WriteToken(token);
				key.Dispose();

				return Task.FromResult(tokenString);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
