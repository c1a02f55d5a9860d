/*
 * Drives the update section of the preferences page from a single UpdateState value, which moves
 * through Checking, UpToDate, UpdateAvailable, Downloading and Updated. Every read-only display
 * property (text, button label, icon, release-notes link, busy flags) is a reactive projection of
 * UpdateState, and some also read CurrentUpdateInfo. UpdateCommand picks its action from the
 * current state: check, download or restart. A DispatcherTimer runs the first check 20 seconds
 * after construction and then every four hours. A static field carries the Updated state into
 * later instances, so a freshly built page still offers a restart after a download finished.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

using Squirrel;
using ReactiveUI;

using SourceTree.Diagnostics;
using SourceTree.Notifications;
using SourceTree.Preferences;
using SourceTree.Utils;
using SourceTree.View.Utils;
using SourceTree.Configuration;

namespace SourceTree.ViewModel.Preferences
{
    [Export(typeof(IPreferencesUpdateService))]
    public class PreferencesUpdatesViewModel : ReactiveObject, IPreferencesUpdateService
    {
        #region Constants

        const int UPDATE_HOUR_CHECK = 8;

        /// <summary>
        /// Pack URIs for the status icon; the update-ready icon is used only in UpdateAvailable,
        /// and every other state shows the up-to-date icon.
        /// </summary>
        const string _icoUpToDate = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/resolved@1x.png";
        const string _icoUpdateReady = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/conflicted@1x.png";

        #endregion

        #region Static Members

        static readonly slf4net.ILogger Logger = slf4net.LoggerFactory.GetLogger(typeof(PreferencesAuthenticationViewModel));
        /// <summary>
        /// Shared by all instances in the process and written only after a successful download, so
        /// it is either Undefined or Updated; the constructor maps Undefined to UpToDate.
        /// </summary>
        static UpdatingState PersistentUpdateState = UpdatingState.Undefined; // helps avoids us from always having to call "you are up to date" for every new object that's initiated


        #endregion

        #region Fields

        /// <summary>
        /// Each helper below backs a read-only property and is built in the constructor from
        /// UpdateState, so none of these properties has a setter.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> _isUpdateBusy;
        readonly ObservableAsPropertyHelper<bool> _isUpdating;
        readonly ObservableAsPropertyHelper<string> _updateButtonText;
        readonly UpdateHelper _updateHelper;
        readonly ObservableAsPropertyHelper<string> _updateIconPath;
        readonly ObservableAsPropertyHelper<string> _updateText;

        readonly ObservableAsPropertyHelper<string> _releaseNotesText;
        readonly ObservableAsPropertyHelper<string> _nextVersionText;
        readonly ObservableAsPropertyHelper<Uri> _releaseNotesUri;
        readonly ObservableAsPropertyHelper<bool> _releaseNotesVisible;
        readonly ObservableAsPropertyHelper<bool> _hasUpdate;
        ICommand _linkCommand;

        DateTime _lastUpdateCheckTime;
        int _updateProgress;
        /// <summary>
        /// Created with a 20 second interval; the first tick switches it to four hours.
        /// </summary>
        DispatcherTimer _updateTimer;
        UpdatingState _updateState;

        /// <summary>
        /// Null while a check runs and when the last check found nothing; the message, version and
        /// URI projections dereference it only in states where a check has set it.
        /// </summary>
        UpdateInfo _currentUpdateInfo;

        #endregion

        #region Composability

        [ImportingConstructor]
        public PreferencesUpdatesViewModel(IConfigurationManager configurationManager, INotificationsManager notificationsManager)
        {
            _updateHelper = new UpdateHelper(configurationManager, notificationsManager);
            this.ConfigurationManager = configurationManager;
            this.NotificationsManager = notificationsManager;

            // A later instance starts in Updated when a download already completed in this
            // process, so its button offers a restart instead of a new check.
            if (PersistentUpdateState == UpdatingState.Undefined)
            {
                // first time the constructor has been run (ie. first run of the app), check the version we are on
                this.UpdateState = UpdatingState.UpToDate;
            }
            else
            {
                // not the first time the constructor has been run, ie: usually, the UI has been switched between options
                // we know the app has been running for an amount of time already and might be aware of updates, so we respect that knowledge.
                this.UpdateState = PersistentUpdateState;
            }

            // CheckForUpdate and DownloadUpdate may run on a thread-pool thread from the timer, so
            // every projection hops back to the main scheduler before it reaches a bound property.
            _isUpdating = this.WhenAnyValue(p => p.UpdateState)
                .Select(state => state == UpdatingState.Downloading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsUpdating);

            // Shared by IsUpdateBusy and the CanExecute of UpdateCommand, so the button is
            // disabled exactly while checking or downloading.
            var isBusy = this.WhenAnyValue(p => p.UpdateState).Select(
                state => state == UpdatingState.Checking || state == UpdatingState.Downloading);

            _isUpdateBusy = isBusy
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsUpdateBusy);


            // Most messages read FutureReleaseEntry from CurrentUpdateInfo, so while it is null
            // only the checking and up-to-date messages, which do not need it, are emitted.
            // Other states keep the last value instead of failing.
            this._updateText = this.WhenAnyValue(p => p.UpdateState, p => p.CurrentUpdateInfo)
                .Where(updateInfo => updateInfo.Item2 != null
                                     || updateInfo.Item1 == UpdatingState.Checking
                                     || updateInfo.Item1 == UpdatingState.UpToDate)
                .Select(updateInfo =>
                        {
                            // UpToDate uses the default message. For example, UpdateAvailable with
                            // info present yields UpdateAvailableFormat filled with the future
                            // version and the helper's rollout-percentage message.
                            var state = updateInfo.Item1;
                            var message = GetUptoDateMessage();
                            if (state == UpdatingState.Checking) message = GetCheckingForUpdatesMessage();
                            else if (state == UpdatingState.UpdateAvailable) message = GetUpdateAvailableMessage();
                            else if (state == UpdatingState.Downloading) message = GetUpdatingMessage();
                            else if (state == UpdatingState.Updated) message = GetUpdatedMessage();

                            return message;
                        }
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.UpdateText);
            // Errors raised inside the message pipeline are logged by message text here rather
            // than being left unobserved on the property helper.
            _updateText.ThrownExceptions.Subscribe(ex => Logger.Error("Update text threw an exception: " + ex.Message));



            this._hasUpdate = this.WhenAnyValue(p => p.UpdateState, state => state == UpdatingState.UpdateAvailable)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.HasUpdate);

            this._releaseNotesText = this.WhenAnyValue(p => p.UpdateState)
                .Select(state => (state == UpdatingState.UpdateAvailable) ? Localisation.Messages.ReleaseNotes : string.Empty)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ReleaseNotesText);

            this._releaseNotesVisible = this.WhenAnyValue(p => p.UpdateState)
                .Select( state =>
                         {
                             switch (state)
                             {
                                 case UpdatingState.UpdateAvailable:
                                     return true;
                                 default:
                                     return false;
                             }
                         })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ReleaseNotesVisible);

            // Builds the release-notes link from two configuration settings with fallbacks. In the
            // relative path, a run of digits and dots directly before ".html" is replaced with the
            // future version, e.g. "notes-3.4.1.html" with version 3.5.0 becomes
            // "notes-3.5.0.html"; the fallback path has no such run and stays unchanged. The
            // result is resolved against the site URI.
            this._releaseNotesUri = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                        {
                            if (state == UpdatingState.UpdateAvailable)
                            {
                                var sourceTreeWebSite = ConfigurationManager.GetSettingValue("SourceTreeHomeWebSite", "https://www.updates.example");
                                var releaseNotesUrlSegment = Regex.Replace(ConfigurationManager.GetSettingValue("ReleaseNotesRelativeUrl", "update/WindowsReleaseNotes.html"),
                                                                           @"[0-9\.]+\.html",
                                                                           CurrentUpdateInfo.FutureReleaseEntry.Version.ToString() + ".html");

                                return new Uri(new Uri(sourceTreeWebSite), releaseNotesUrlSegment);
                            }
                            // Any state other than UpdateAvailable yields this fixed site URI.
                            return new System.Uri("https://www.updates.example/");
                        })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ReleaseNotesUri);

            // The real version string appears only in UpdateAvailable; every other state produces
            // "-1".
            this._nextVersionText = this.WhenAnyValue(p => p.UpdateState)
                .Select(state => (state == UpdatingState.UpdateAvailable) ? CurrentUpdateInfo.FutureReleaseEntry.Version.ToString() : "-1")
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.NextVersionText);

            // The labels line up with DoUpdate: Update triggers a download, RestartNow restarts,
            // and the default label runs a check.
            this._updateButtonText = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                        {
                            switch (state)
                            {
                                case UpdatingState.UpdateAvailable: return Localisation.Labels.Update;
                                case UpdatingState.Downloading: return Localisation.Labels.UpdateDownloading;
                                case UpdatingState.Updated: return Localisation.Labels.RestartNow;
                                default: return Localisation.Labels.CheckForUpdates;
                            }
                        })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.UpdateButtonText);

            this._updateIconPath = this.WhenAnyValue(p => p.UpdateState)
                .Select(state => state == UpdatingState.UpdateAvailable ? _icoUpdateReady : _icoUpToDate)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.UpdateIconPath);

            // StartWith(true) keeps the command disabled until isBusy delivers its first value.
            // WhenAnyValue emits the current state at once, so the command becomes enabled
            // straight away unless a check or download is under way.
            this.UpdateCommand =
                ReactiveCommand.CreateAsyncTask(isBusy
                                                   .ObserveOn(RxApp.MainThreadScheduler)
                                                   .StartWith(true)
                                                   .Select(isBusy2 => !isBusy2),
                                                DoUpdate);


            this.ReleaseNotesCommand = ReactiveCommand.Create();
            this.ReleaseNotesCommand.Subscribe(_ => ViewReleaseNotes());

            this._lastUpdateCheckTime = DateTime.Now;

            this._updateTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(20) };
            // The check runs on the thread pool. The restart continuation is scheduled on the
            // context captured inside the tick handler, which is the dispatcher thread that owns
            // the timer.
            this._updateTimer.Tick += (s, e) =>
            {
                this._updateTimer.Interval = TimeSpan.FromHours(4);
                // CheckForUpdate stops the timer, so it is started again once the check completes
                // to keep the periodic checks going.
                Task.Run(async () => await this.CheckForUpdate())
                    .ContinueWith(_ => this._updateTimer.Start(), TaskScheduler.FromCurrentSynchronizationContext());
            };

            this._updateTimer.Start();
        }

        #endregion

        #region IPreferencesUpdatesVM

        IConfigurationManager ConfigurationManager { get; }

        INotificationsManager NotificationsManager { get; }

        public bool IsUpdateBusy { get { return _isUpdateBusy.Value; } }

        public string UpdateText { get { return _updateText.Value; } }

        public string UpdateButtonText { get { return _updateButtonText.Value; } }

        public string UpdateIconPath { get { return _updateIconPath.Value; } }

        public int UpdateProgress
        {
            get { return _updateProgress; }
            private set { this.RaiseAndSetIfChanged(ref _updateProgress, value); }
        }

        /// <summary>
        /// Shows the version of the assembly that contains this class, formatted through the
        /// localised label.
        /// </summary>
        public string VersionText
        {
            get
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format(Localisation.Labels.Version, ver);
            }
        }

        /// <summary>
        /// Combines four values from the update helper (rollout percentage, update URL, staged-user
        /// id file path and staged-user id) into one localised detail string; it is recomputed on
        /// every read.
        /// </summary>
        public string ProgressiveRolloutText
        {
            get
            {
                return string.Format(Localisation.Labels.ProgressiveRolloutDetailsFormat, 
                                                          _updateHelper.GetProgressiveReleasePercentage(), 
                                                          _updateHelper.UpdateUrl,
                                                          _updateHelper.GetStagedUserIdFilePath(),
                                                          _updateHelper.GetSquirrelStagedUserId());
            }
        }

        public bool ShowProgressiveRolloutText
        {
            get{ return _updateHelper.ShowProgressiveRolloutText; }
        }

        /// <summary>
        /// True whenever update info is held, which includes Downloading and Updated as well as
        /// UpdateAvailable.
        /// </summary>
        public bool ShowNextVersionReleaseNotesLink
        {
            get
            {
                return CurrentUpdateInfo != null;
            }
        }

        public string NextVersionText
        {
            get
            {
                return _nextVersionText.Value;
            }
        }

        public string ReleaseNotesText
        {
            get
            {
                return _releaseNotesText.Value;
            }
        }

        public bool ReleaseNotesVisible
        {
            get
            {
                return _releaseNotesVisible.Value;
            }
        }

        public Uri ReleaseNotesUri
        {
            get
            {
                return _releaseNotesUri.Value;
            }
        }

        public bool IsUpdating { get { return _isUpdating.Value; } }

        public bool HasUpdate { get { return _hasUpdate.Value; } }

        /// <summary>
        /// The single source for every derived property; changes raise notifications, which re-run
        /// the projections built in the constructor.
        /// </summary>
        public UpdatingState UpdateState
        {
            get { return _updateState; }
            private set { this.RaiseAndSetIfChanged(ref _updateState, value); }
        }

        public ReactiveCommand<Unit> UpdateCommand { get; private set; }

        public ReactiveCommand<object> ReleaseNotesCommand { get; private set; }

        public UpdateInfo CurrentUpdateInfo
        {
            get { return _currentUpdateInfo; }
            private set { this.RaiseAndSetIfChanged(ref _currentUpdateInfo, value); }
        }



        #endregion

        #region Private Methods

        string GetUptoDateMessage()
        {
            return string.Format(Localisation.Messages.SourceTreeIsUptoDate);
        }
        /// <summary>
        /// Reads CurrentUpdateInfo.FutureReleaseEntry without a null check; the message pipeline
        /// calls this only after its filter has let through a non-null update info.
        /// </summary>
        string GetUpdateAvailableMessage()
        {
            return string.Format(Localisation.Messages.UpdateAvailableFormat, 
                                                      CurrentUpdateInfo.FutureReleaseEntry.Version, 
                                                      _updateHelper.GetFutureReleasePercentageMessage(CurrentUpdateInfo.FutureReleaseEntry));
        }
        string GetCheckingForUpdatesMessage()
        {
            return string.Format(Localisation.Messages.CheckingForUpdates);
        }
        string GetUpdatingMessage()
        {
            return string.Format(Localisation.Messages.UpdatingFormat, CurrentUpdateInfo.FutureReleaseEntry.Version);
        }
        string GetUpdatedMessage()
        {
            return string.Format(Localisation.Messages.UpdatedFormat, CurrentUpdateInfo.FutureReleaseEntry.Version);
        }


        /// <summary>
        /// While busy the command is disabled, so in practice this runs from UpToDate,
        /// UpdateAvailable or Updated. Every state other than UpdateAvailable and Updated falls
        /// through to a check.
        /// </summary>
        async Task DoUpdate(object state)
        {
            if (_updateState == UpdatingState.UpdateAvailable)
            {
                await DownloadUpdate();
            }
            else if (_updateState == UpdatingState.Updated)
            {
                this._updateHelper.RestartApp();
            }
            else
            {
                await CheckForUpdate();
            }
        }

        /// <summary>
        /// Returns early once an update is known, downloading or installed, so a timer tick cannot
        /// discard that state by starting a new check.
        /// </summary>
        async Task CheckForUpdate()
        {
            if (UpdateState == UpdatingState.UpdateAvailable
                || UpdateState == UpdatingState.Downloading
                || UpdateState == UpdatingState.Updated)
                return;

            // Stops periodic ticks for the duration of the check; the tick handler starts the
            // timer again when the check finishes.
            this._updateTimer.Stop();

            this.UpdateState = UpdatingState.Checking;

            // Clearing the info first makes the message pipeline's filter skip states that need
            // it, until a new result arrives.
            this.CurrentUpdateInfo = null;

            // Holds the Checking state for at least two seconds before the helper is queried.
            await Task.Delay(2000);

            // CurrentUpdateInfo is set before UpdateState becomes UpdateAvailable. The version and
            // URI projections read it as soon as the state changes, so reversing the order would
            // dereference null.
            Option<UpdateInfo> newUpdate = await this._updateHelper.HasAvailableUpdates();
            if (newUpdate.IsSome)
                this.CurrentUpdateInfo = newUpdate.Value;

            this.UpdateState = newUpdate.IsSome ? UpdatingState.UpdateAvailable : UpdatingState.UpToDate;

            // Only a found update raises a flag notification, and the notification receives this
            // view model.
            if (this.UpdateState == UpdatingState.UpdateAvailable)
                this.NotificationsManager.PushFlagNotification(new ViewModel.Dialogs.UpdateNotificationViewModel(this));
        }

        /// <summary>
        /// Progress is reset to 0 and then driven by the helper's callback. On success the Updated
        /// state is also stored statically for later instances. On failure the state falls back to
        /// UpToDate without touching the static field, and CurrentUpdateInfo is kept.
        /// </summary>
        async Task DownloadUpdate()
        {
            this.UpdateState = UpdatingState.Downloading;
            this.UpdateProgress = 0;

            bool result = await this._updateHelper.DownloadAvailableUpdates(CurrentUpdateInfo, p => this.UpdateProgress = p);
            if (result)
            {
                UpdateState = UpdatingState.Updated;
                PersistentUpdateState = UpdatingState.Updated;
            }
            else
            {
                UpdateState = UpdatingState.UpToDate;
            }
        }

        #endregion

        #region Preference Commands

        /// <summary>
        /// Created on first access and reused for every later access.
        /// </summary>
        public ICommand LinkCommand
        {
            get
            {
                if (this._linkCommand == null)
                    this._linkCommand = new RelayCommand(OpenLink);
                return this._linkCommand;
            }
        }

        private void ViewReleaseNotes()
        {
            GeneralHelper.OpenWebBrowser(ReleaseNotesUri);
        }

        /// <summary>
        /// Parameters that are not a Uri, including null, are ignored.
        /// </summary>
        private void OpenLink(object obj)
        {
            Uri link = obj as Uri;
            if (link != null)
                GeneralHelper.OpenWebBrowser(link);
        }

        #endregion
    }
}
