/*
 * Periodically sends an email-hash based monthly-active-user event to the analytics service.
 * LaunchMauSubmission creates a static cancellation source and starts a one-shot timer. Each tick
 * checks that onboarding is complete and that the configured interval has passed since the last
 * successful post; it submits if so, then restarts the timer unless the token was cancelled. A
 * submission first retries any batch that EMauStorageService cached after an earlier failure,
 * clears that cache, then posts a fresh batch, caching it if the post fails in a retryable way.
 * Stop also persists the cache to disk.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Atlassian.AnalyticsService.Client;
using Atlassian.AnalyticsService.Client.Model;
using Atlassian.AnalyticsService.Client.Utils;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceTree.Analytics;
using SourceTree.Configuration;
using SourceTree.Instances;
using SourceTree.Logging;
using SourceTree.Onboarding;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.Web;
using Sourcetree.Analytics.Emau.Model;
using Timer = System.Timers.Timer;
using Event = Atlassian.AnalyticsService.Client.Model.Event;
namespace Sourcetree.Analytics.Emau
{
    /// <summary>
    /// Exported both by contract alone and under the name that EMauInFocusProcess imports.
    /// </summary>
    [Export(typeof(IMauSubmissionService))]
    [Export("EMauSubmissionService", typeof(IMauSubmissionService))]
    public class EMauSubmissionService : IMauSubmissionService
    {
        /// <summary>
        /// Serves as the default last-submitted time, so a missing setting yields a very large
        /// elapsed time and the first eligible tick submits.
        /// </summary>
        private static readonly DateTime DefaultEMauLastSubmittedDateTime = DateTime.MinValue;

        private Atlassian.AnalyticsService.Client.Model.Context _context;
        private const string BaseUrlSettingName = "AasBaseUrl";
        private const string DefaultBaseUrl = "https://analytics-service.example/";
        private const string BaseEnvTypeNameSettingName = "AasEnvTypeName";
        private const string DefaultEnvTypeName = "Prod";
        private const string EMauLoopIntervalSettingName = "AasLoopIntervalSeconds";
        /// <summary>
        /// Seconds between timer ticks; a tick only checks whether a submission is due.
        /// </summary>
        private const int DefaultEMauLoopInterval = 2;
        private const string EMauSubmissionIntervalSettingName = "AasSubmissionIntervalSeconds";
        private const int DefaultEMauSubmissionInterval = 3600;
        private const string EMauLastSubmittedDateTimeSettingName = "AasLastSubmitted";

        private readonly Lazy<IAnalyticsDataManager> _analyticsDataManager;
        private string _ApplicationUserAgent;
        private Uri _baseUri;

        private readonly EMauStorageService _cache;
        private readonly IConfigurationManager _configurationManager;
        private readonly IDispatcher _dispatcher;
        private readonly IInstanceManager _instanceManager;
        /// <summary>
        /// Nullable caches: null means the setting has not been read yet. Env stays null when
        /// parsing fails, so the setting is parsed again on the next access.
        /// </summary>
        private EnvType? _env;
        private string _HostUserAgent;
        private Version _HostVersion;
        private TimeSpan? _loopInterval;
        private readonly Lazy<IOnboardingManager> _onboardingManager;
        private TimeSpan? _submissionInterval;
        private readonly Timer _submissionTimer;

        private string _userId;
        private readonly IWebManager _webManager;
        /// <summary>
        /// Null unless the OptionalEMaulLogFile setting is non-empty; when set, each submission and
        /// its response are appended there as one JSON line.
        /// </summary>
        private string _optionalEMauLogFile;
        private ILogger Logger { get; } = ApplicationLogging.CreateLogger<EMauSubmissionService>();

        [ImportingConstructor]
        public EMauSubmissionService(IConfigurationManager configurationManager, IWebManager webManager,
            Lazy<IAnalyticsDataManager> analyticsDataManager, IDispatcher dispatcher,
            Lazy<IOnboardingManager> onboardingManager, IInstanceManager instanceManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            _configurationManager = configurationManager;

            if (webManager == null)
            {
                throw new ArgumentNullException(nameof(webManager));
            }

            _webManager = webManager;

            if (analyticsDataManager == null)
            {
                throw new ArgumentNullException(nameof(analyticsDataManager));
            }

            _analyticsDataManager = analyticsDataManager;

            if (dispatcher == null)
            {
                throw new ArgumentNullException(nameof(dispatcher));
            }

            _dispatcher = dispatcher;

            if (onboardingManager == null)
            {
                throw new ArgumentNullException(nameof(onboardingManager));
            }

            _onboardingManager = onboardingManager;

            if (instanceManager == null)
            {
                throw new ArgumentNullException(nameof(instanceManager));
            }

            _instanceManager = instanceManager;

            _cache = new EMauStorageService(_configurationManager);

            string optionalEMauLogFile =
                _configurationManager.GetSettingValue("OptionalEMaulLogFile", "");

            _optionalEMauLogFile = string.IsNullOrEmpty(optionalEMauLogFile) ? null : optionalEMauLogFile;

            // Built once and shared by every batch from GetAasBatch, so the host user agent is
            // read only here.
            _context = new Context()
            {
                Library = new Library(),
                UserAgent = HostUserAgent
            };

            // LoopInterval is read once, here. With AutoReset false the timer fires once per Start
            // and the Elapsed handler restarts it, so checks never overlap, even when a post is
            // slow.
            _submissionTimer = new Timer(LoopInterval.TotalMilliseconds) { AutoReset = false };
            _submissionTimer.Elapsed += _submissionTimer_Elapsed;
        }

        private Uri BaseUri
        {
            get
            {
                // Caches only a successfully parsed absolute URL. An invalid setting leaves the
                // field null, so the setting is re-read on every call and the client gets a null
                // base address.
                if (_baseUri == null)
                {
                    string url =
                        _configurationManager.GetSettingValue(BaseUrlSettingName, DefaultBaseUrl);

                    Uri baseUrl = null;
                    if (Uri.TryCreate(url, UriKind.Absolute, out baseUrl))
                    {
                        _baseUri = baseUrl;
                    }
                }

                return _baseUri;
            }
        }

        private string ApplicationUserAgent
        {
            get
            {
                if (_ApplicationUserAgent == null)
                {
                    _ApplicationUserAgent = _webManager.ApplicationUserAgent.ToString();
                }

                return _ApplicationUserAgent;
            }
        }

        private string HostUserAgent
        {
            get
            {
                if (_HostUserAgent == null)
                {
                    _HostUserAgent = _webManager.HostUserAgent;
                }

                return _HostUserAgent;
            }
        }

        private Version HostVersion
        {
            get
            {
                if (_HostVersion == null)
                {
                    _HostVersion = _configurationManager.HostVersion;
                }

                return _HostVersion;
            }
        }

        /// <summary>
        /// Token is static, so the running state is shared by every instance of this class and
        /// stays true until some instance cancels the source.
        /// </summary>
        public bool IsRunning => Token != null && !Token.Value.IsCancellationRequested;

        private EnvType Env
        {
            get
            {
                EnvType env;
                if (!_env.HasValue && Enum.TryParse(
                    _configurationManager.GetSettingValue(BaseEnvTypeNameSettingName, DefaultEnvTypeName), out env))
                {
                    _env = env;
                }

                // Falls back to Prod when the setting text names no EnvType member.
                return _env.GetValueOrDefault(EnvType.Prod);
            }
        }

        private string UserId
        {
            get
            {
                // The identity is re-read while it is null or whitespace, so a value that becomes
                // available later is picked up.
                if (string.IsNullOrWhiteSpace(_userId))
                {
                    _userId = _analyticsDataManager.Value.AnonymousEmailIdentity;
                }

                return _userId;
            }
        }

        private TimeSpan LoopInterval
        {
            get
            {
                if (!_loopInterval.HasValue)
                {
                    _loopInterval =
                        TimeSpan.FromSeconds(
                            _configurationManager.GetSettingValue(EMauLoopIntervalSettingName, DefaultEMauLoopInterval));
                }

                return _loopInterval.Value;
            }
        }

        private TimeSpan SubmissionInterval
        {
            get
            {
                if (!_submissionInterval.HasValue)
                {
                    _submissionInterval =
                        TimeSpan.FromSeconds(
                            _configurationManager.GetSettingValue(EMauSubmissionIntervalSettingName,
                                DefaultEMauSubmissionInterval));
                }

                return _submissionInterval.Value;
            }
        }

        /// <summary>
        /// Static and shared across instances; replaced on each launch and cancelled by Pause or
        /// Stop.
        /// </summary>
        public static CancellationToken? Token { get; private set; }
        public static CancellationTokenSource TokenSource { get; private set; }

        /// <summary>
        /// The task and its bool result are discarded, and the submission runs regardless of
        /// IsRunning or the submission interval.
        /// </summary>
        public void ForceSubmission() => Task.Run(Submit);

        /// <summary>
        /// Does nothing while an uncancelled token exists; otherwise it replaces the static source
        /// and token and starts the timer. It completes synchronously because nothing is awaited.
        /// </summary>
        public async Task LaunchMauSubmission()
        {
            if (IsRunning)
            {
                return;
            }

            TokenSource = new CancellationTokenSource();
            Token = TokenSource.Token;
            _submissionTimer.Start();
        }

        /// <summary>
        /// Each tick reads the elapsed time first, then either skips or submits, then restarts the
        /// timer only while the token is uncancelled. Finally it saves settings, so a
        /// last-submitted time written during the post is stored.
        /// </summary>
        private async void _submissionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TimeSpan _timeSinceLastSubmission = GetTimeSinceLastSubmission();
            if (!_onboardingManager.Value.Completed)
            {
                Logger.LogDebug("Skipping MAU Submission. Onboarding is incomplete");
            }
            else if (SubmissionInterval > _timeSinceLastSubmission)
            {
                // Example with the default one-hour interval: a post 20 minutes ago gives an
                // elapsed time of 00:20:00, which is less than 01:00:00, so this tick is skipped
                // and the check repeats after LoopInterval.
                Logger.LogDebug("Skipping MAU time actual interval = [{0}] against required interval [{0}]",
                    _timeSinceLastSubmission - SubmissionInterval, SubmissionInterval);
            }
            else
            {
                await Submit();
            }

            // Pause and Stop cancel the token, so a tick already in progress finishes but does not
            // reschedule.
            if (Token != null && !Token.Value.IsCancellationRequested)
            {
                Logger.LogDebug("Rescheduled MAU submission check for [{0}] from now", LoopInterval);
                _submissionTimer.Start();
            }
            else
            {
                Logger.LogDebug("Submission is no longer running");
            }

            _configurationManager.SaveSettings();
        }

        /// <summary>
        /// Returns true only when both the cached retry and the fresh post succeed or have nothing
        /// to send. The cache is cleared even when the retry fails, because SubmitBatch never
        /// re-adds a cached batch; a failing fresh batch is then added again.
        /// </summary>
        private async Task<bool> Submit()
        {
            // Try to submit the cached batch before sending a new one.
            Logger.LogDebug("Cached MAU submission");
            bool cachedSubmissionResult = await SubmitBatch(_cache.Read(), true);
            _cache.Clear();

            Logger.LogDebug("MAU submission");
            bool submissionResult = await SubmitBatch(GetAasBatch(), false);
            return cachedSubmissionResult && submissionResult;
        }

        private async Task<bool> SubmitBatch(Batch batch, bool isCached)
        {
            // A null batch means an empty cache or a batch GetAasBatch could not build; it counts
            // as success so that Submit's combined result is unaffected.
            if (batch == null)
            {
                Logger.LogDebug("MAU batch is null, successfully do nothing");
                return true;
            }

            // A new HttpClient is built for each batch, picking up the proxy that IWebManager
            // returns at that moment.
            AnalyticsServiceClient client = GetAasClient();

            try
            {
                // Overwritten on every attempt, so a cached batch carries the time of its retry,
                // not of its first try.
                batch.SentAt = DateTime.Now;
                if (Logger.IsEnabled(LogLevel.Debug))
                {
                    string payload = JsonConvert.SerializeObject(batch);
                    Logger.LogDebug($"POST MAU submission: {payload}");
                }

                BatchResponse response = await client.Post(batch);
                if (response.Success)
                {
                    Logger.LogDebug("POST MAU submission success");
                    // Only a successful post moves the last-submitted time that the timer
                    // handler's interval check uses; this includes a successful cached retry.
                    _configurationManager.SetSettingValue(EMauLastSubmittedDateTimeSettingName, DateTime.Now);
                }

                LogMauSubmission(batch, response);

                // A non-success response without an exception is not cached, so that batch is not
                // retried.
                return response.Success;
            }
            catch (HttpRequestException err)
            {
                Logger.LogError(err, "POST MAU submission FAILED");
                // A network-level failure keeps a fresh batch for retry; a cached batch that fails
                // again is not re-added, and Submit clears it.
                if (!isCached)
                {
                    _cache.Add(batch);
                }

                return false;
            }
            catch (Exception e)
            {
                ErrorResponse errorResponse = LogMauSubmission(batch, e);
                Logger.LogError(e, "POST MAU submission FAILED");
                if (ErrorResponseHelper.IsApiException(e) && errorResponse != null)
                {
                    Logger.LogError(errorResponse.Reason);
                    Logger.LogError(errorResponse.StatusCode.ToString());
                    Logger.LogError(errorResponse.Response.Message);
                    Logger.LogError(errorResponse.Response.Error);
                    foreach (string key in errorResponse.Response.ValidationErrors.Keys)
                    {
                        Logger.LogError(key + "=" + errorResponse.Response.ValidationErrors[key]);
                    }

                    // Among API errors, only statuses 500 to 599 cache a fresh batch: a 503 keeps
                    // it for the next submission, while a 400 validation error drops it.
                    if (errorResponse.StatusCode >= 500 && errorResponse.StatusCode <= 599 && !isCached)
                    {
                        _cache.Add(batch);
                    }
                }
                else if (!isCached)
                {
                    // Exceptions that are not API errors, or whose error response could not be
                    // parsed, cache a fresh batch.
                    _cache.Add(batch);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns null when the batch cannot be built, for instance when the instance manager's
        /// AnonymousId is not a GUID; SubmitBatch then treats that as nothing to send.
        /// </summary>
        private Batch GetAasBatch()
        {
            try
            {
                return new Batch
                {
                    Events = new List<Event>
                    {
                        new TrackEmailHashEvent(Guid.Parse(_instanceManager.AnonymousId), UserId, HostVersion, Env)
                    },
                    Context = _context
                };
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to generate batch, return null");
                return null;
            }
        }

        private AnalyticsServiceClient GetAasClient()
        {
            HttpClient httpClient = new HttpClient(new HttpClientHandler
                {Proxy = _webManager.GetCustomProxy()});
            httpClient.BaseAddress = BaseUri;
            return new AnalyticsServiceClient(httpClient, ApplicationUserAgent,
                AnalyticsServiceClient.DefaultSerializerSettings);
        }

        /// <summary>
        /// Returns 24 hours if reading the setting throws; that exceeds the default one-hour
        /// interval, so a submission is attempted.
        /// </summary>
        private TimeSpan GetTimeSinceLastSubmission()
        {
            TimeSpan span = TimeSpan.FromHours(24);
            try
            {
                //ensure correct timespan value
                if (DateTime.Now <
                    _configurationManager.GetSettingValue(EMauLastSubmittedDateTimeSettingName,
                        DefaultEMauLastSubmittedDateTime))
                {
                    // A last-submitted time in the future, for example after the clock was set
                    // back, is reset to DateTime.MinValue so that the elapsed time becomes huge
                    // and the next check submits instead of waiting indefinitely.
                    _configurationManager.SetSettingValue(EMauLastSubmittedDateTimeSettingName,
                        DefaultEMauLastSubmittedDateTime);
                    _configurationManager.SaveSettings();
                }

                span = DateTime.Now - _configurationManager.GetSettingValue(EMauLastSubmittedDateTimeSettingName,
                    DefaultEMauLastSubmittedDateTime);
            }
            catch (Exception)
            {
                // ignored
            }

            return span;
        }

        /// <summary>
        /// Keeps the in-memory cache, so a later launch, which sees IsRunning false and creates a
        /// new token, still retries it.
        /// </summary>
        public async Task PauseMauSubmission()
        {
            CancelSubmission();
            _submissionTimer.Stop();
        }

        public async Task StopMauSubmission()
        {
            CancelSubmission();
            _submissionTimer.Stop();
            // Writes any pending failed batch to disk so it can be retried after a restart.
            _cache.Persist();
        }

        private void CancelSubmission()
        {
            // Checks Token but cancels TokenSource; LaunchMauSubmission sets both together, so
            // they are either both null or both set.
            if (Token != null)
            {
                TokenSource.Cancel();
            }
        }

        /// <summary>
        /// Returns the parsed error response to SubmitBatch. If parsing throws, it logs a text
        /// summary of both exceptions instead and returns null, which sends SubmitBatch to its
        /// non-API branch.
        /// </summary>
        private ErrorResponse LogMauSubmission(Batch batch, Exception e)
        {
            try
            {
                ErrorResponse errorResponse = ErrorResponseHelper.GetErrorResponse(e);
                LogMauSubmission(batch, errorResponse);
                return errorResponse;
            }
            catch (Exception ex)
            {
                string messageInfo = string.Join(Environment.NewLine,
                    "LogMauSubmission exception:" + e.Message,
                    "ApiException:" + ex.Message,
                    "ApiException.Context:" + (e as Refit.ApiException)?.Content,
                    new string('-', 10));
                LogMauSubmission(batch, messageInfo);
                return null;
            }
        }

        /// <summary>
        /// Appends one JSON object per line; a file write error is logged, not thrown.
        /// </summary>
        private void LogMauSubmission(Batch batch, object response)
        {
            //debug
            if (_optionalEMauLogFile != null)
            {
                // Serializes an anonymous object, so its property names, including the upper-case
                // USERID, become the JSON keys on each line.
                JObject jsonObject = JObject.FromObject(new
                {
                    description = "E-MAU submission",
                    USERID = UserId,
                    Batch = batch,
                    Response = response
                });

                Logger.LogDebug($"Logging payload to {_optionalEMauLogFile}");
                Logger.LogDebug(jsonObject.ToString(Formatting.None));
                try
                {
                    File.AppendAllText(_optionalEMauLogFile, jsonObject.ToString(Formatting.None) + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Unable to write MAU submission log");
                }
            }
        }
    }
}
