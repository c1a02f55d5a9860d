/*
 * Decides when to show the user a feedback survey prompt and submits the answers; the class is
 * exported through MEF as IAnalyticsNPSService. Opt-out, the next prompt date, the dismissal count
 * and a retry time are kept as settings, and each change is followed by SaveSettings. Initialize
 * should run first, to load the dismissal count and set a first prompt date. When usage is
 * reported, PromptOrSendExistingNPSAsync either resends a survey left on disk after a failed
 * submission or, when the checks pass, pushes a prompt notification. Submitting or dismissing that
 * prompt then reschedules the next one, and all network work goes through NPSFeedbackService.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SourceTree.Analytics.NPS.Service;
using SourceTree.Logging;
using SourceTree.Scheduler;
using SourceTree.Notifications;
using SourceTree.Configuration;
using SourceTree.Analytics.NPS.Transport;
using SourceTree.ViewModel.Dialogs;
using SourceTree.Web;

namespace SourceTree.Analytics.NPS
{
    [Export(typeof(IAnalyticsNPSService))]
    public class NPSDataManager : IAnalyticsNPSService
    {
        private IConfigurationManager _configurationManager;
        private IDispatcher _dispatcher;
        private INotificationsManager _notificationsManager;
        private IWebManager _webManager;

        private NPSFeedbackService _npsService;

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(NPSDataManager));

        public static readonly string NPSOptOutSettingName = "NPSOptOut";
        public static readonly string NPSNextPromptSettingName = "NextNPSPrompt";
        public static readonly string NPSCancelCountSettingName = "NPSCancelCount";
        public static readonly string NPSNextRetrySubmitAttemptSettingName = "NPSNextRetrySubmitAttempt";

        /// <summary>
        /// Set when a prompt notification is pushed and cleared on submit or dismiss. It is held
        /// only in memory, so a restart allows prompting again.
        /// </summary>
        private bool _isNPSPromptPending = false;
        private int _npsCancelCount = 0;
        /// <summary>
        /// The setter saves the value to settings on every assignment, so the stored setting always
        /// matches this field after a change.
        /// </summary>
        public int NPSCancelCount {
            get { return _npsCancelCount; }
            private set {
                _npsCancelCount = value;
                _configurationManager.SetSettingValue(NPSCancelCountSettingName, _npsCancelCount);
                _configurationManager.SaveSettings();
            }
        }

        /// <summary>
        /// When this file exists, an earlier submission failed and is waiting to be retried, and no
        /// new prompt is shown until the file is removed.
        /// </summary>
        string SavedNPSFilePath { get { return Path.Combine(_configurationManager.ApplicationDataFolder, "nps_survey.json"); } }

        /// <summary>
        /// Used by MEF composition. All four dependencies must be non-null, and the feedback
        /// service builds its own HTTP client from the web manager.
        /// </summary>
        [ImportingConstructor]
        public NPSDataManager(IConfigurationManager configurationManager, IDispatcher dispatcher, INotificationsManager notificationsManager, IWebManager webManager) {
            Require.ArgumentNotNull(() => configurationManager);
            Require.ArgumentNotNull(() => dispatcher);
            Require.ArgumentNotNull(() => notificationsManager);
            Require.ArgumentNotNull(() => webManager);

            _configurationManager = configurationManager;
            _dispatcher = dispatcher;
            _notificationsManager = notificationsManager;
            _webManager = webManager;
            _npsService = new NPSFeedbackService(configurationManager, webManager);
        }

        /// <summary>
        /// Wraps a caller-supplied INPSService, so no HTTP client is built. Only the first two
        /// arguments are null-checked.
        /// </summary>
        public NPSDataManager(IConfigurationManager configurationManager, IDispatcher dispatcher, INPSService npsService, INotificationsManager notificationsManager, IWebManager webManager) {
            Require.ArgumentNotNull(() => configurationManager);
            Require.ArgumentNotNull(() => dispatcher);

            _configurationManager = configurationManager;
            _dispatcher = dispatcher;
            _notificationsManager = notificationsManager;
            _npsService = new NPSFeedbackService(_configurationManager, npsService);

            _webManager = webManager;
        }

        /// <summary>
        /// Loading through the property setter writes the count back and saves it. A missing prompt
        /// date, read as DateTime.MinValue, marks a first run, which schedules the first prompt 7
        /// to 13 days ahead.
        /// </summary>
        public void Initialize() {
            NPSCancelCount = _configurationManager.GetSettingValue(NPSCancelCountSettingName, 0);

            var nextSubmitDate = _configurationManager.GetSettingValue(NPSNextPromptSettingName, DateTime.MinValue);
            if (nextSubmitDate == DateTime.MinValue)
                ScheduleNextPromptDate(NPSRescheduleReason.FirstRun);
        }

        /// <summary>
        /// Runs the heartbeat on the thread pool without waiting for it; the service logs any
        /// failure.
        /// </summary>
        public void LaunchHeartBeat() {
            Task.Run(async () => {
                await _npsService.LaunchHeartbeatAsync().ConfigureAwait(false);
            });
        }

        [Obsolete("Please use SubmitNPS instead.")]
        public void ForceSubmission() {
        }

        /// <summary>
        /// Only a true value starts the background check, and the caller does not wait for it.
        /// </summary>
        public void LaunchSetUsedInHour(bool used) {
            if (used) {
                Task.Run(async () => {
                    await PromptOrSendExistingNPSAsync().ConfigureAwait(false);
                });
            }
        }

        /// <summary>
        /// A saved survey takes priority: when the file exists, this call resends it and shows no
        /// prompt. The pending flag is set before the notification is pushed, so later calls will
        /// not prompt again until a submit or dismiss clears it.
        /// </summary>
        public async Task PromptOrSendExistingNPSAsync() {
            if (File.Exists(SavedNPSFilePath))
                await TrySendExistingSurvey().ConfigureAwait(false);
            else if (await ShouldPromptNPSAsync()) {
                _isNPSPromptPending = true;

                _notificationsManager.PushFlagNotification(new NPSPromptViewModel(this));
            }
        }

        async Task TrySendExistingSurvey() {
            // Resends only after the retry time stored by SaveExistingSurvey has passed.
            DateTime retryDate = _configurationManager.GetSettingValue<DateTime>(NPSNextRetrySubmitAttemptSettingName, DateTime.Now);
            if (DateTime.Now > retryDate) {
                bool didSubmitSurvey = false;
                bool didFailToReadExisting = false;

                try {
                    var savedNPSSurvey = JsonConvert.DeserializeObject<NPSSurvey>(File.ReadAllText(SavedNPSFilePath));
                    // The resend is marked complete. If it fails again, SubmitNPSAsync rewrites
                    // the file and moves the retry time forward.
                    didSubmitSurvey = await SubmitNPSAsync(savedNPSSurvey.Rating, savedNPSSurvey.Attributes.Comment, savedNPSSurvey.Attributes.AllowContact, savedNPSSurvey.Attributes.Role, complete:true).ConfigureAwait(false);
                } catch(Exception ex) {
                    Logger.LogDebug($"NPS: failed to read existing survey: {ex.Message}");
                    didFailToReadExisting = true;
                }

                // The file is removed after a successful send, or when it cannot be read or
                // parsed, so a broken file does not block prompts for good. A failed send leaves
                // it for the next attempt.
                if (didFailToReadExisting || didSubmitSurvey) {
                    try {
                        File.Delete(SavedNPSFilePath);
                    } catch (Exception ex) {
                        Logger.LogDebug($"NPS: failed to remove existing survey after failing to read/submit succeeded: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// The server call runs first. The local opt-out setting is stored whatever its outcome,
        /// because the service logs and swallows its errors.
        /// </summary>
        public async Task SetEnabled(bool enable) {
            bool optOut = !enable;
            if (optOut)
                await _npsService.OptOutAsync();
            else
                await _npsService.OptInAsync();

            _configurationManager.SetSettingValue(NPSOptOutSettingName, optOut);
            _configurationManager.SaveSettings();
        }

        public bool IsEnabled {
            get {
                return !_configurationManager.GetSettingValue(NPSOptOutSettingName, false);
            }
        }

        /// <summary>
        /// Increments and saves the dismissal count, reports the new count, then schedules the next
        /// prompt 30 to 59 days out and clears the pending flag.
        /// </summary>
        public async Task DismissPrompt() {
            NPSCancelCount = NPSCancelCount + 1;

            await _npsService.RecordIgnorePromptAsync(NPSCancelCount);

            ScheduleNextPromptDate(NPSRescheduleReason.UserCancelled);
        }

        /// <summary>
        /// On success, the next prompt moves 100 to 139 days out. On failure, the answers are
        /// written to disk for a later retry; the saved copy keeps only the rating, comment,
        /// contact flag and role.
        /// </summary>
        public async Task<bool> SubmitNPSAsync(int rating, string feedback, bool okayToContact, string role, bool complete) {
            bool isSuccessful = await _npsService.SendFeedbackAsync(rating, feedback, okayToContact, role, complete).ConfigureAwait(false);
            if (isSuccessful)
                ScheduleNextPromptDate(NPSRescheduleReason.Submitted);
            else {
                // save draft survey for resubmit
                var savedNPSFields = new NPSSurvey() {
                    Rating = rating,
                    Attributes = new NPSSurveyAttributes() {
                        AllowContact = okayToContact,
                        Comment = feedback,
                        Role = role,
                    }
                };

                SaveExistingSurvey(savedNPSFields);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Picks a retry time 1 to 3 whole hours from now and saves it, then writes the survey as
        /// JSON. Any failure is only logged, so the caller still sees just the submit result.
        /// </summary>
        void SaveExistingSurvey(NPSSurvey survey) {
            try {
                var randomNumber = new Random();
                DateTime newDate = DateTime.Now + TimeSpan.FromHours(randomNumber.Next(1, 4));
                _configurationManager.SetSettingValue(NPSNextRetrySubmitAttemptSettingName, newDate);
                _configurationManager.SaveSettings();

                File.WriteAllText(SavedNPSFilePath, JsonConvert.SerializeObject(survey));
            } catch (Exception ex) {
                Logger.LogDebug($"NPS: failed to save existing NPS survey after failing to submit: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns false when the user has opted out, a prompt is already pending or a saved survey
        /// exists. Only when the scheduled date has arrived is the server notified, and a failed
        /// notification suppresses the prompt. The count sent is the dismissal count plus one, for
        /// example 3 after two dismissals.
        /// </summary>
        async Task<bool> ShouldPromptNPSAsync() {
            if (_configurationManager.GetSettingValue(NPSOptOutSettingName, false))
                return false;

            if (_isNPSPromptPending)
                return false;

            if (File.Exists(SavedNPSFilePath))
                return false;

            DateTime nextDate = _configurationManager.GetSettingValue(NPSNextPromptSettingName, DateTime.MinValue);

            return DateTime.Now >= nextDate && await _npsService.RecordShownPromptAsync(NPSCancelCount + 1).ConfigureAwait(false);
        }


        private enum NPSRescheduleReason { FirstRun, Submitted, UserCancelled }

        /// <summary>
        /// Each call draws a whole-day offset from a new Random: 7 to 13 days on a first run, 100
        /// to 139 after a submission, and 30 to 59 after a dismissal. Submission and dismissal also
        /// clear the pending flag, so the next due date can prompt again.
        /// </summary>
        private void ScheduleNextPromptDate(NPSRescheduleReason rescheduleReason) {

            var randomNumber = new Random();

            var nextDate = DateTime.Now;
            switch (rescheduleReason) {
                case NPSRescheduleReason.FirstRun:
                    nextDate = DateTime.Now + TimeSpan.FromDays(randomNumber.Next(7, 14));
                    break;
                case NPSRescheduleReason.Submitted:
                    _isNPSPromptPending = false;
                    nextDate = DateTime.Now + TimeSpan.FromDays(randomNumber.Next(100, 140));
                    break;
                case NPSRescheduleReason.UserCancelled:
                    _isNPSPromptPending = false;
                    nextDate = DateTime.Now + TimeSpan.FromDays(randomNumber.Next(30, 60));
                    break;
            }

            _configurationManager.SetSettingValue(NPSNextPromptSettingName, nextDate);
            _configurationManager.SaveSettings();
        }
    }
}
