/*
 * Sends a periodic user-activity heartbeat to an analytics gateway and reschedules itself.
 * LaunchMauSubmission runs on a task and compares the time since the last recorded success with
 * the configured interval. It submits when that time is due, then asks the dispatcher to call it
 * again after the full interval or after what remains of it. Submit builds a
 * WindowsUserActivityEvent and posts it through a GasClient made for each call. A matching
 * response stores the current time in the setting that the next launch reads, and
 * OnImportsSatisfied must run first or the loop never starts.
 */
using System;
using System.ComponentModel.Composition;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

using GasKit;
using GasKit.Model.Request;
using Microsoft.Extensions.Logging;

using SourceTree.Analytics;
using SourceTree.Configuration;
using SourceTree.Instances;
using SourceTree.Scheduler;
using SourceTree.Web;

namespace SourceTree.Mau.Submission.Gas
{
    [Export(typeof(IMauSubmissionService))]
    public partial class GasMauSubmissionService : IMauSubmissionService, IPartImportsSatisfiedNotification 
    {
        #region Fields

        static readonly ILogger Logger = Logging.ApplicationLogging.GetLogger(typeof(GasMauSubmissionService)); 

        /// <summary>
        /// The time of the last successful submission is stored under LastSubmitted_Setting and
        /// read back by GetTimeSinceLastSubmission.
        /// </summary>
        private const string GasUrl_Setting = "AnalyticsGatewayAnalyticsServerUrl";
        private const string Interval_Setting = "AnalyticsHeartBeatIntervalMinutes";
        private const string LastSubmitted_Setting = "LastCheckedNews";

        /// <summary>
        /// Set only by OnImportsSatisfied; LaunchMauSubmission does nothing while it is false.
        /// </summary>
        private bool isInitialized;
        public const string DefaultGasUrl = "https://analytics.atlassian.com/";

        #endregion

        #region Constructors

        /// <summary>
        /// Used by MEF composition, which fills the [Import] properties and then calls
        /// OnImportsSatisfied.
        /// </summary>
        public GasMauSubmissionService()
        {
        }

        /// <summary>
        /// For use without a container: each dependency is null-checked and assigned, then
        /// OnImportsSatisfied is called directly so the service is ready to launch.
        /// </summary>
        public GasMauSubmissionService(IDispatcher dispatcher,
            IConfigurationManager configurationManager,
            IInstanceManager instanceManager,
            IAnalyticsDataManager analyticsDataManager,
            IWebManager webManager) : this()
        {
            Require.ArgumentNotNull(() => dispatcher);
            Dispatcher = dispatcher;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => instanceManager);
            InstanceManager = instanceManager;
            Require.ArgumentNotNull(() => analyticsDataManager);
            AnalyticsDataManager = analyticsDataManager;
            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;

            OnImportsSatisfied();
        }

        #endregion

        #region Properties

        public string GasUrl
        {
            get
            {
                var ret = ConfigurationManager.GetSettingValue(GasUrl_Setting, DefaultGasUrl);
                // Any configured value not ending in '/', an empty one included, is replaced by
                // DefaultGasUrl; the trailing slash makes relative request paths append to the
                // base address instead of replacing its last segment.
                if (!ret.EndsWith("/"))
                {
                    Logger.LogError("Setting [GatewayAnalyticsServerUrl] is blank using default.");
                    return DefaultGasUrl;
                }
                
                Logger.LogDebug("Using URL [{0}]", ret);
                return ret;
            }
        }

        private TimeSpan Interval
        {
            // Read from configuration on every access with a default of 12 * 60 = 720 minutes, so
            // a changed setting applies from the next launch.
            get{ return TimeSpan.FromMinutes(ConfigurationManager.GetSettingValue(Interval_Setting, 12 * 60));}
        }
        #endregion

        #region IMauSubmissionService Members

        public Task LaunchMauSubmission()
        {
            return Task.Factory.StartNew(() =>
            {
                // Returning here also skips the rescheduling below, so no further launch is
                // queued.
                if (isInitialized == false)
                {
                    Logger.LogError("Skipping submitting Events, GasClient is not initialized.");
                    return;
                }

                Logger.LogDebug("Start MAU submission");
                var rescheduleTime = Interval;

                var elapsedTime = GetTimeSinceLastSubmission();
                if (elapsedTime >= Interval)
                {
                    // A failure is only logged and still reschedules for the full interval, so a
                    // retry happens one interval later, not immediately.
                    try
                    {
                        Submit();
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError(exception, "MAU submission failed.");
                    }
                }
                else
                {
                    // With the default 720 minutes and a last success 300 minutes ago, the next
                    // launch runs in 420 minutes; a success 800 minutes ago submits now and waits
                    // the full 720.
                    rescheduleTime = rescheduleTime - elapsedTime;
                    Logger.LogDebug("Rescheduled MAU time [{0}]", rescheduleTime);
                }

                // The delayed action calls LaunchMauSubmission again, which keeps the heartbeat
                // running until a launch finds the service uninitialized.
                Dispatcher.Invoke(() =>
                {                   
                    Logger.LogDebug("Rescheduled MAU submission for [{0}] from now", rescheduleTime);
                    Dispatcher.InvokeDelayedAction(rescheduleTime, () =>
                    {
                        LaunchMauSubmission();
                        return;
                    });

                    ConfigurationManager.SaveSettings();
                });
            });
        }

        /// <summary>
        /// Submits at once without checking the interval or rescheduling; exceptions from the post
        /// reach the caller here, unlike in LaunchMauSubmission.
        /// </summary>
        public void ForceSubmission()
        {
            Submit();
        }

        // The heartbeat reschedules itself through the dispatcher and has no running state to pause or stop.
        public Task PauseMauSubmission()
        {
            return Task.CompletedTask;
        }

        public Task StopMauSubmission()
        {
            return Task.CompletedTask;
        }

        #endregion
        
        #region Other Methods
        
        public void Submit()
        { 
            var evt = CreateUserActivityEvent();
            Submit(evt);
        }
        
        /// <summary>
        /// Blocks on the post result. Only a response message starting with "Processed 1 event"
        /// counts as success; the current local time is then saved as the last submission,
        /// restarting the interval. Any other message returns false and leaves the timestamp alone,
        /// so the next launch submits again.
        /// </summary>
        public bool Submit(GasEvent userActivityEvent)
        {
            Logger.LogDebug("Submit MAU");
            var response = GetClient().Event.Post(UserAgent.ToString(), userActivityEvent).Result;

            if (response.ResponseMessage.StartsWith("Processed 1 event"))
            {
                var now = DateTime.Now;
                Logger.LogDebug("MAU Event created. Response [{0}]", response.ResponseMessage);
                Logger.LogDebug("Record last MAU submission as [LastCheckedNews={0}]", now);
                ConfigurationManager.SetSettingValue(LastSubmitted_Setting, now);
                ConfigurationManager.SaveSettings();
                return true;
            }

            Logger.LogDebug("MAU Event creation failed. Response [{0}]", response.ResponseMessage);
            return false;
        }

        /// <summary>
        /// A new HttpClient is built on every call, using the proxy WebManager reports now and
        /// GasUrl as base, so setting changes apply to the next submission.
        /// </summary>
        public GasClient GetClient()
        {
            var httpHandler = new HttpClientHandler() {Proxy = WebManager.GetCustomProxy()};
            var httpClient = new HttpClient(httpHandler) { BaseAddress = new Uri(GasUrl) };
            return new GasClient(httpClient);
        }
        #endregion
        #region Import Methods
        public void OnImportsSatisfied()
        {
            Logger.LogDebug("MEF imports satisfied. initialize components.");
            // The user agent is captured once here and sent with every post in Submit.
            UserAgent = WebManager.ApplicationUserAgent;

            isInitialized = true;
        }
        #endregion
        #region Import Properties

        [Import]
        public IDispatcher Dispatcher
        {
            get;
            private set;
        }

        [Import]
        public IConfigurationManager ConfigurationManager
        {
            get;
            private set;
        }

        [Import]
        public IInstanceManager InstanceManager
        {
            get;
            private set;
        }

        [Import]
        public IAnalyticsDataManager AnalyticsDataManager
        {
            get;
            private set;
        }

        [Import]
        public IWebManager WebManager
        {
            get;
            private set;
        }
        string UserAgent
        {
            get;
            set;
        }
        #endregion
        #region Private Methods
        private GasEvent CreateUserActivityEvent()
        {
            var appVersion = new Version(GetAppVersion().ToString());
            // Active means any interaction was recorded within the last interval, for example the
            // past 720 minutes by default.
            var hasUserActivity = AnalyticsDataManager.HaveBeenInteractionsSince(DateTime.Now.Subtract(Interval));
            var anonymousId = InstanceManager.AnonymousId;
            var emailId = AnalyticsDataManager.AnonymousEmailIdentity;
            // The event constructor lowercases the anonymous id, so a null id throws there; any
            // such failure yields null here.
            try
            {
                return new WindowsUserActivityEvent(anonymousId, hasUserActivity, appVersion, emailId);
            }
            catch (Exception exception)
            {
                return null;
            }
        }
        private Version GetAppVersion()
        {
            // Prefers the entry assembly's version; when there is no entry assembly, the version
            // of the assembly holding this class is used.
            if (Assembly.GetEntryAssembly() != null)
            {
                return Assembly.GetEntryAssembly().GetName().Version;
            }
            return this.GetType().Assembly.GetName().Version;
        }
        private TimeSpan GetTimeSinceLastSubmission()
        {
            // Starts at 24 hours so that an error reading the setting gives a span longer than the
            // default 720-minute interval, which makes the caller submit.
            var ret = TimeSpan.FromHours(24);
            try
            {
                // A stored time later than now, as after the clock is set back, is reset to now,
                // giving a span near zero and a full-interval wait instead of a negative span.
                // With nothing stored, DateTime.MinValue makes the span huge, so the first launch
                // submits.
                if (DateTime.Now < ConfigurationManager.GetSettingValue(LastSubmitted_Setting, DateTime.MinValue))
                {
                    ConfigurationManager.SetSettingValue(LastSubmitted_Setting, DateTime.Now);
                    ConfigurationManager.SaveSettings();
                }
                ret = DateTime.Now - ConfigurationManager.GetSettingValue(LastSubmitted_Setting, DateTime.MinValue);
            }
            catch (Exception e)
            {
                // ignored
            }
            return ret;
        }
        #endregion
        #region Object Overrides

        public override string ToString()
        {
            // Includes the current interval, read from configuration at call time.
            return GetType() + "{interval:" + Interval + "}";
        }
        #endregion
    }
}
