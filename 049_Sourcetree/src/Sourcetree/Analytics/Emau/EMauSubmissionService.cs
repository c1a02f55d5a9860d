/*
 * Periodically posts a single-event analytics batch identifying this instance and user, at most
 * once per configured submission interval. LaunchMauSubmission creates a shared cancellation token
 * and starts a one-shot timer. Each Elapsed handler compares the time since the stored
 * last-submitted stamp against SubmissionInterval, calls Submit when due, then restarts the timer
 * only while the token is uncancelled. Submit builds the batch in GetAasBatch and posts it through
 * SubmitBatch, which moves the stored timestamp forward only on a successful response. Pause and
 * Stop cancel the token and stop the timer, and an optional log file receives JSON records of
 * successful posts and of non-HTTP failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceTree.Analytics.Emau.Models;
using SourceTree.Api.Analytics;
using SourceTree.Configuration;
using SourceTree.Instances;
using SourceTree.Logging;
using SourceTree.Web;
using Atlassian.AnalyticsService.Client;
using Atlassian.AnalyticsService.Client.Model;
using Atlassian.AnalyticsService.Client.Utils;
using ApiException = global::Refit.ApiException;
using Timer = System.Timers.Timer;
using System.Composition;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;

namespace SourceTree.Analytics.Emau
{
    /// <summary>
    /// Exported for System.Composition under IMauSubmissionService; the ImportingConstructor
    /// receives its managers from the container.
    /// </summary>
    [Export(typeof(IMauSubmissionService))]
    public class EMauSubmissionService : BaseAnalyticsService, IMauSubmissionService
    {
        private readonly IConfigurationManager _configurationManager;
        private readonly IWebManager _webManager;
        private readonly IInstanceManager _instanceManager;
        /// <summary>
        /// Path of an append-only log with one JSON record per line; null when the
        /// "OptionalEMaulLogFile" setting is empty, which turns LogMauSubmission's file output off.
        /// </summary>
        private readonly string _optionalEMauLogFile;

        private ILogger Logger { get; } = ApplicationLogging.CreateLogger<EMauSubmissionService>();

        /// <summary>
        /// Lazily filled from settings on first read; later changes to the settings are not seen by
        /// this instance.
        /// </summary>
        private TimeSpan? _loopInterval;
        private TimeSpan? _submissionInterval;
        private readonly Timer _submissionTimer;

        private readonly Context _context;

        #region Preference names
        private const string EMauLoopIntervalSettingName = "AasLoopIntervalSeconds";
        private const int DefaultEMauLoopInterval = 2;
        /// <summary>
        /// Holds the DateTime of the last successful post; the default DateTime.MinValue means
        /// nothing has been sent, which makes the next check due at once.
        /// </summary>
        private const string EMauLastSubmittedDateTimeSettingName = "AasLastSubmitted";
        private const string EMauSubmissionIntervalSettingName = "AasSubmissionIntervalSeconds";
        private const int DefaultEMauSubmissionInterval = 3600; // one hour
        private static readonly DateTime DefaultEMauLastSubmittedDateTime = DateTime.MinValue;
        #endregion

        [ImportingConstructor]
        public EMauSubmissionService(IConfigurationManager configurationManager,
            IWebManager webManager, 
            IInstanceManager instanceManager,
            IAccountManager accountManager) : base(configurationManager, webManager, instanceManager,  accountManager)
        {
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _webManager = webManager ?? throw new ArgumentNullException(nameof(webManager));
            _instanceManager = instanceManager ?? throw new ArgumentNullException(nameof(instanceManager));

            var logFile = _configurationManager.GetSettingValue("OptionalEMaulLogFile", "");
            _optionalEMauLogFile = String.IsNullOrEmpty(logFile) ? (string) null : logFile;

            _context = new Context
            {
                Library = new Library(),
                UserAgent = HostUserAgent,
            };
           
            // This timer is used to check to see if we need to submit a E-MAU payload. It doesnt necessarily submit.
            _submissionTimer = new Timer(LoopInterval.TotalMilliseconds) { AutoReset = false };
            // AutoReset is false, so the timer fires once per Start and SubmissionTimer_Elapsed
            // restarts it itself, keeping checks from overlapping when a post takes longer than
            // LoopInterval. Reading LoopInterval in the constructor fixes the loop interval for
            // the life of the instance.
            _submissionTimer.Elapsed += SubmissionTimer_Elapsed;
        }

        /// <summary>
        /// Static, so the running state is shared by every instance; a cancelled token stays
        /// cancelled until LaunchMauSubmission creates a new source.
        /// </summary>
        public static CancellationToken? Token { get; private set; }
        public static CancellationTokenSource TokenSource { get; private set; }
        /// <summary>
        /// False before the first launch and after Pause or Stop cancel the token.
        /// </summary>
        public bool IsRunning => Token.HasValue && !Token.Value.IsCancellationRequested;

        private TimeSpan LoopInterval
        {
            get
            {
                if (!_loopInterval.HasValue)
                {
                    // Example: with no stored setting this is 2 seconds, so a check runs about
                    // every 2 s while running.
                    _loopInterval = TimeSpan.FromSeconds(_configurationManager.GetSettingValue(EMauLoopIntervalSettingName, DefaultEMauLoopInterval));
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
                    // With the default of 3600, one successful post blocks further posts for an
                    // hour.
                    _submissionInterval = TimeSpan.FromSeconds(_configurationManager.GetSettingValue(EMauSubmissionIntervalSettingName, DefaultEMauSubmissionInterval));
                }
                return _submissionInterval.Value;
            }
        }

        public async Task LaunchMauSubmission()
        {
            Logger.LogDebug("Launch submission service?");

            // Prevents a second timer start; the previous source is replaced only after it has
            // been cancelled.
            if (IsRunning)
            {
                Logger.LogDebug("Submission service already running");
                return;
            }

            Logger.LogDebug("Launching submission service");

            TokenSource = new CancellationTokenSource();
            Token = TokenSource.Token;
            
            _submissionTimer.Start();
        }

        public void ForceSubmission()
        {
            // Skips both the interval check and the token, and is not awaited. SaveSettings is not
            // called on this path; only the timer handler calls it.
            Task.Run(Submit);
        }

        public async Task PauseMauSubmission()
        {
            Logger.LogDebug("Pause submission");
            CancelSubmission();
            _submissionTimer.Stop();
        }

        /// <summary>
        /// Same steps as PauseMauSubmission; both leave the token cancelled so a later
        /// LaunchMauSubmission starts a fresh one.
        /// </summary>
        public async Task StopMauSubmission()
        {
            Logger.LogDebug("Stop submission");
            CancelSubmission();
            _submissionTimer.Stop();
        }

        private void CancelSubmission()
        {
            // Skips the first-call case, where TokenSource is still null.
            if (Token.HasValue)
            {
                TokenSource.Cancel();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the one-shot timer elapses. The token is checked only
        /// after Submit finishes and is not passed to it, so cancelling does not stop a post
        /// already under way; it only stops rescheduling.
        /// </summary>
        private async void SubmissionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timeSinceLastCheck = GetTimeSinceLastSubmission();

            // Example: a last submission 40 minutes ago against a 60-minute interval skips, and at
            // 60 minutes or more it submits. A failed post leaves the stamp unchanged, so the next
            // tick, LoopInterval later, tries again.
            if (SubmissionInterval > timeSinceLastCheck)
            {
                Logger.LogDebug("Skipping MAU time actual interval = [{0}] against required interval [{0}]",
                    timeSinceLastCheck - SubmissionInterval, SubmissionInterval);
            }
            else
            {
                await Submit();
            }

            if (Token.HasValue && !Token.Value.IsCancellationRequested)
            {
                Logger.LogDebug("Rescheduled MAU submission check for [{0}] from now", LoopInterval);
                _submissionTimer.Start();
            }
            else
            {
                Logger.LogDebug("Submission is no longer running");
            }

            // Saves any last-submitted stamp that SubmitBatch set on success; runs on every tick,
            // whether or not a post was made.
            _configurationManager.SaveSettings();
        }

        private TimeSpan GetTimeSinceLastSubmission()
        {
            // Fallback if reading the setting throws; 24 hours exceeds the default one-hour
            // interval, so a read failure leads to a submission.
            var timeSinceLastCheck = TimeSpan.FromHours(24);
            try
            {
                if (DateTime.Now < _configurationManager.GetSettingValue(EMauLastSubmittedDateTimeSettingName, DefaultEMauLastSubmittedDateTime))
                {
                    // the user had changed thier date/time to before the last run. so reset the last run.
                    _configurationManager.SetSettingValue(EMauLastSubmittedDateTimeSettingName, DefaultEMauLastSubmittedDateTime);
                    // After the reset to DateTime.MinValue, the subtraction below gives a span far
                    // larger than any interval, so a clock set backwards triggers an immediate
                    // submission.
                    _configurationManager.SaveSettings();
                }
                timeSinceLastCheck = DateTime.Now - _configurationManager.GetSettingValue(EMauLastSubmittedDateTimeSettingName, DefaultEMauLastSubmittedDateTime);
            }
            catch (Exception)
            {

            }
            
            return timeSinceLastCheck;
        }

        /// <summary>
        /// Do the submission. 
        /// Return: true a submission has been sent. false no submission was made
        /// </summary>
        /// <returns></returns>
        private async Task<bool> Submit()
        {
            Logger.LogDebug("MAU submission");

            // GetAasBatch returns null on failure and SubmitBatch reports that as success; no
            // timestamp is written, so the next tick builds the batch and tries again.
            var submissionResult = await SubmitBatch(GetAasBatch(), false);

            return submissionResult;
        }

        /// <summary>
        /// Process a batch. If it is has no events, we just call it a success.
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="isCached">true if the batch is from the last unsuccessful batch attempt</param>
        /// <returns></returns>
        private async Task<bool> SubmitBatch(Batch batch, bool isCached)
        {            
            if (batch == null)
            {
                Logger.LogDebug("MAU batch is null, successfully do nothing");
                return true;
            }

            var aasClient = GetAasClient();
            try
            {
                // Set before the debug serialization so the logged JSON matches what is posted.
                batch.SentAt = DateTime.Now;

                if (Logger.IsEnabled(LogLevel.Debug))
                {
                    var batchPacket = JsonConvert.SerializeObject(batch);
                    Logger.LogDebug("POST MAU submission: " + batchPacket);
                }

                var response = await aasClient.Post(batch);

                // A null response and a response with Success false both count as failure and
                // leave the last-submitted stamp untouched.
                if (response?.Success ?? false)
                {
                    Logger.LogDebug("POST MAU submission success");
                    // Only a successful post moves the stamp forward; the timer handler persists
                    // it through SaveSettings.
                    _configurationManager.SetSettingValue(EMauLastSubmittedDateTimeSettingName, DateTime.Now);

                    LogMauSubmission(batch, response);

                    return response.Success;
                }
                else
                {
                    Logger.LogError("POST MAU submission FAILED: " + (response?.Error ?? "null"));
                    return false;
                }
            }
            catch (HttpRequestException ex)
            {
                // webexception
                Logger.LogError(ex, "POST MAU submission FAILED");
                // HttpRequestException failures are only written to the logger, never to the
                // optional log file.
                return false;
            }
            catch (Exception e)
            {
                // Writes the failure to the optional log file and returns the parsed
                // ErrorResponse. If parsing failed it returns null, and the detail block below is
                // skipped.
                var errorResponse = LogMauSubmission(batch, e);

                Logger.LogError(e, "POST MAU submission FAILED");

                // if it is an API exception with context log some details
                if (ErrorResponseHelper.IsApiException(e) && errorResponse != null)
                {
                    Logger.LogError(errorResponse.Reason);
                    Logger.LogError(errorResponse.StatusCode.ToString());
                    Logger.LogError(errorResponse.Response.Message);
                    Logger.LogError(errorResponse.Response.Error);

                    foreach (var key in errorResponse.Response.ValidationErrors.Keys)
                        Logger.LogError(key + "=" + errorResponse.Response.ValidationErrors[key]);
                }

                return false;
            }
        }

        /// <summary>
        /// Get a batch for the current e-mau submission.
        /// </summary>
        /// <returns>A populated analytics batch instance.</returns>
        private Batch GetAasBatch()
        {
            try
            {
                // One TrackUserIdEvent per batch. Guid.Parse throws on an AnonymousId that is not
                // a valid GUID, which lands in the catch and yields null.
                var batch = new Batch
                {
                    Events = new List<Event>
                    {
                        new TrackUserIdEvent(Guid.Parse(_instanceManager.AnonymousId), UserId, HostVersion, Env)
                    },
                    Context = _context
                };
                return batch;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to generate batch, return null");
                return null;
            }
        }
        #region Submission status events

        /// <summary>
        /// Tries to turn the exception into an ErrorResponse and log it. If that throws, it logs a
        /// plain-text summary of both exceptions instead, and if that also throws, it only writes
        /// to the logger. Exceptions from either step never reach SubmitBatch.
        /// </summary>
        private ErrorResponse LogMauSubmission(Batch batch, Exception e)
        {
            try
            {
                var errorResponse = ErrorResponseHelper.GetErrorResponse(e);
                LogMauSubmission(batch, errorResponse);

                return errorResponse;
            }
            catch (Exception e2)
            {
                try
                {
                    LogMauSubmission(batch, string.Join(Environment.NewLine, new string[] {"LogMauSubmission exception:" + e.Message,
                        "ApiException:" + e2.Message, 
                        "ApiException.Context:" + (e as ApiException)?.Content,
                        new string('-', 10)}));
                }
                catch (Exception e3)
                {
                    Logger.LogError(e3, "Unable to write MAU submission log");
                }

                return null;
            }
        }
        /// <summary>
        /// Takes an ErrorResponse, a success response or a summary string as the response. Each
        /// call appends one single-line JSON record holding the title, UserId, batch and response,
        /// so the file can be read line by line. Does nothing when no path is configured.
        /// </summary>
        private void LogMauSubmission(Batch batch, object response)
        {
            if (_optionalEMauLogFile != null)
            {
                var record = JObject.FromObject(new
                {
                    Title = "E-MAU submission",
                    Account = UserId,
                    batch,
                    Response = response,
                });
                Logger.LogDebug("Logging payload to " + _optionalEMauLogFile);
                Logger.LogDebug(record.ToString(Formatting.None)); // Log to config logger
                // File.AppendAllText creates the file if it does not exist and appends otherwise.
                File.AppendAllText(_optionalEMauLogFile, record.ToString(Formatting.None) + Environment.NewLine); // Log to local file
            }
        }

        #endregion
    }
}
