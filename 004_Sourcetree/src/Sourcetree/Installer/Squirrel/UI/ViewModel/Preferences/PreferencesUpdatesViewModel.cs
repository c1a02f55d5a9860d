/*
 * Runs the update preferences panel and update notification. A background timer checks for a newer
 * release through UpdateHelper. UpdateState moves through Checking, UpdateAvailable, Downloading
 * and Updated, and each text, flag, link and the button label is an ObservableAsPropertyHelper
 * derived from it, delivered on the main thread. UpdateCommand checks, downloads or restarts
 * depending on the state, and is disabled while checking or downloading. A static field carries
 * the Updated state into later instances. A check that finds an update pushes a flag notification
 * wrapping this object.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ReactiveUI;
using SourceTree;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Localisation;
using SourceTree.Preferences;
using Sourcetree.Installer.Squirrel.UI.View.Preferences;
using SourceTree.Scheduler;
using Squirrel;
using Sourcetree.Installer.Squirrel.Utils;
using SourceTree.Utils;
using SourceTree.ViewModel.Utils;
using Timer = System.Timers.Timer;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using Sourcetree.Installer.Squirrel.UI.ViewModel.Notifications;
using System.Text.RegularExpressions;
using System.ComponentModel;
using SourceTree.View.Utils;

namespace Sourcetree.Installer.Squirrel.UI.ViewModel.Preferences
{
    /// <summary>
    /// Undefined marks the shared static state as not yet set; instances start in UpToDate or in
    /// the carried-over state.
    /// </summary>
    public enum UpdatingState
    {
        Undefined = 0,
        UpToDate = 1,
        Downloading = 2,
        Checking = 3,
        UpdateAvailable = 4,
        Updated = 5
    }

    [Export(typeof(IPreferencesUpdateService))]
    [TypeConverter(typeof(ViewModelToViewConverter<PreferencesUpdatesViewModel, PreferencesUpdates>))]
    public class PreferencesUpdatesViewModel : ReactiveObject, IPreferencesUpdateService
    {
        private const int UPDATE_HOUR_CHECK = 8;
        static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(PreferencesUpdatesViewModel));
        /// <summary>
        /// Static, so every instance in the process shares it. Only DownloadUpdate sets it, to
        /// Updated, and the constructor reads it, so a panel created after a finished download
        /// still offers a restart instead of a check.
        /// </summary>
        static UpdatingState PersistentUpdateState = UpdatingState.Undefined;

        private readonly ObservableAsPropertyHelper<bool> _isUpdateBusy;
        private readonly ObservableAsPropertyHelper<bool> _isUpdating;
        private readonly ObservableAsPropertyHelper<string> _updateButtonText;
        /// <summary>
        /// Does the Squirrel checks, downloads and restart, and supplies the rollout details shown
        /// in the panel.
        /// </summary>
        private readonly UpdateHelper _updateHelper;
        private readonly ObservableAsPropertyHelper<string> _updateText;
        private readonly ObservableAsPropertyHelper<string> _releaseNotesText;
        private readonly ObservableAsPropertyHelper<string> _nextVersionText;
        private readonly ObservableAsPropertyHelper<Uri> _releaseNotesUri;
        private readonly ObservableAsPropertyHelper<bool> _releaseNotesVisible;
        private readonly ObservableAsPropertyHelper<bool> _hasUpdate;

        /// <summary>
        /// Backs the EnableUpdateChecks binding; the timer rereads the setting itself on each tick
        /// instead of using this field.
        /// </summary>
        bool _enableUpdateChecks;
        ICommand _linkCommand;
        DateTime _lastUpdateCheckTime;

        private int _updateProgress;
        private DispatcherTimer _updateTimer;
        private UpdateInfo _currentUpdateInfo;
        private UpdatingState _updateState = UpdatingState.Undefined;
        [ImportingConstructor]
        public PreferencesUpdatesViewModel(
            IConfigurationManager configurationManager,
            INotificationsManager notificationsManager,
            IDispatcher dispatcher)
        {
            // Built before any observable below, because the UpdateText selector calls into it.
            _updateHelper = new UpdateHelper(configurationManager, notificationsManager, dispatcher);
            ConfigurationManager = configurationManager;
            NotificationsManager = notificationsManager;

            // Setup Initial State
            if (PersistentUpdateState == UpdatingState.Undefined)
            {
                // Set before the WhenAnyValue pipelines are built, so their first value already
                // reflects the starting state.
                UpdateState = UpdatingState.UpToDate;
            }
            else
            {
                UpdateState = PersistentUpdateState;
            }

            // True only while Downloading.
            _isUpdating = this.WhenAnyValue(p => p.UpdateState)
                .Select(state => state == UpdatingState.Downloading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsUpdating);

            // Shared by IsUpdateBusy and by UpdateCommand's can-execute: busy while Checking or
            // Downloading.
            var isBusyObservable = this.WhenAnyValue(p => p.UpdateState)
                .Select(state => state == UpdatingState.Checking || state == UpdatingState.Downloading);

            _isUpdateBusy = isBusyObservable
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.IsUpdateBusy);

            // Recomputed when either the state or the update info changes. The selector reads
            // CurrentUpdateInfo through the property with null checks, so a missing release entry
            // formats as an empty version instead of throwing. For example, Downloading with an
            // entry present gives UpdatingFormat filled with that entry's version.
            _updateText = this.WhenAnyValue(p => p.UpdateState, p => p.CurrentUpdateInfo)
                .Select(updateInfo =>
                {
                    var state = updateInfo.Item1;
                    string value = Messages.SourceTreeIsUptoDate;
                    switch (state)
                    {
                        case UpdatingState.Checking:
                            value = Messages.CheckingForUpdates;
                            break;
                        case UpdatingState.UpdateAvailable:
                            value = string.Format(Messages.UpdateAvailableFormat, CurrentUpdateInfo?.FutureReleaseEntry?.Version, _updateHelper.GetFutureReleasePercentageMessage(CurrentUpdateInfo?.FutureReleaseEntry));
                            break;
                        case UpdatingState.Downloading:
                            value = string.Format(Messages.UpdatingFormat, CurrentUpdateInfo?.FutureReleaseEntry?.Version);
                            break;
                        case UpdatingState.Updated:
                            value = string.Format(Messages.UpdatedFormat, CurrentUpdateInfo?.FutureReleaseEntry?.Version);
                            break;
                    }
                    return value;
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.UpdateText);

            // Subscribing here means an exception in the selector above is only logged, not passed
            // to ReactiveUI's default handler.
            _updateText.ThrownExceptions.Subscribe(ex =>
            {
                Logger.LogError($"Update text threw an exception: {ex.Message}");
            });

            // True only in UpdateAvailable.
            _hasUpdate = this.WhenAnyValue(p => p.UpdateState, state => state == UpdatingState.UpdateAvailable)
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.HasUpdate);

            // Setup initial bindings
            _enableUpdateChecks = ConfigurationManager.GetSettingValue<bool>("EnableSquirrelUpdateCheck", true);

            // The release notes label is shown only when an update is available; otherwise it is
            // empty.
            _releaseNotesText = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                {
                    if (state == UpdatingState.UpdateAvailable)
                    {
                        return Messages.ReleaseNotes;
                    }
                    else
                    {
                        return string.Empty;
                    }
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ReleaseNotesText);

            _releaseNotesVisible = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                {
                    if (state == UpdatingState.UpdateAvailable)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ReleaseNotesVisible);

            // Uses CurrentUpdateInfo as it is when the state changes. This works because
            // CheckForUpdate sets the info before it switches to UpdateAvailable.
            _releaseNotesUri = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                {
                    return GetReleaseNotesUri(state, CurrentUpdateInfo?.FutureReleaseEntry?.Version.ToString());
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.ReleaseNotesUri);

            // In UpdateAvailable this dereferences without null checks. It depends on
            // CheckForUpdate assigning CurrentUpdateInfo before the state. Every other state
            // yields "-1".
            _nextVersionText = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                {
                    if (state == UpdatingState.UpdateAvailable)
                    {
                        return CurrentUpdateInfo.FutureReleaseEntry.Version.ToString();
                    }
                    else
                    {
                        return "-1";
                    }
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.NextVersionText);

            // The label matches what DoUpdate will do in the same state: download, restart, or
            // check. Downloading shows its own label while the command is disabled.
            _updateButtonText = this.WhenAnyValue(p => p.UpdateState)
                .Select(state =>
                {
                    switch (state)
                    {
                        case UpdatingState.UpdateAvailable:
                            return Labels.Update;

                        case UpdatingState.Downloading:
                            return Labels.UpdateDownloading;

                        case UpdatingState.Updated:
                            return Labels.RestartNow;

                        default:
                            return Labels.CheckForUpdates;
                    }
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(this, vm => vm.UpdateButtonText);

            // StartWith(true) makes the command start out disabled until the first busy value
            // reaches the main thread. After that it is enabled only when neither checking nor
            // downloading.
            UpdateCommand = ReactiveCommand.CreateFromTask(
                DoUpdate,
                isBusyObservable
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .StartWith(true)
                    .Select(isBusy => !isBusy)
            );

            // Opens whatever ReleaseNotesUri currently holds.
            ReleaseNotesCommand = ReactiveCommand.Create(ViewReleaseNotes);

            // Setup the timer
            _lastUpdateCheckTime = DateTime.Now;
            // Background priority, so ticks run on the dispatcher thread after more urgent UI
            // work. Each tick starts a check on the thread pool.
            _updateTimer = new DispatcherTimer(DispatcherPriority.Background);
            _updateTimer.Interval = TimeSpan.FromSeconds(20);
            // The setting is reread on each tick, so turning checks off takes effect without
            // rebuilding the timer. CheckForUpdate stops this timer when it begins a real check.
            // No shown code besides this handler starts it again.
            _updateTimer.Tick += (s, e) =>
            {
                Task.Run(async () =>
                {
                    if (!ConfigurationManager.GetSettingValue<bool>("EnableSquirrelUpdateCheck", true))
                    {
                        return;
                    }
                    await CheckForUpdate();
                });

                _updateTimer.Interval = TimeSpan.FromSeconds(20);
                _updateTimer.Start();
            };
            _updateTimer.Start();
        }

        /// <summary>
        /// Builds the release-notes address for a specific version. The pattern matches an
        /// underscore, version-like characters and ".html", and each match is replaced with the
        /// given version. For example, "update/notes_1.0.html" with version "2.0" becomes
        /// "update/notes_2.0.html", while the default "update/WindowsReleaseNotes.html" has no
        /// underscore and stays unchanged. The result is resolved against the base address as a
        /// relative URI, so a base without a trailing slash keeps only its host part.
        /// </summary>
        public Uri GetReleaseNotesUri(UpdatingState state, string versionString)
        {
            if (state == UpdatingState.UpdateAvailable)
            {
                const string versionStringUrlPlaceholder = "_[-0-9a-zA-Z\\.]+\\.html";
                string baseUrl = ConfigurationManager.GetSettingValue<string>("SourceTreeHomeWebSite", "https://www.app-home.example");
                string relativePath = ConfigurationManager.GetSettingValue<string>("ReleaseNotesRelativeUrl", "update/WindowsReleaseNotes.html");
                string replacedRelativePath = Regex.Replace(relativePath, versionStringUrlPlaceholder, $"_{versionString}.html");
                return new Uri(new Uri(baseUrl), replacedRelativePath);
            }
            else
            {
                // If there is no up to date information to retrieve release notes 
                // display the home page. 
                return new Uri("https://www.app-home.example/");            
            }
        }

        #region Public Properties

        /// <summary>
        /// Private, used for reading and writing settings; assigned once in the constructor.
        /// </summary>
        private IConfigurationManager ConfigurationManager { get; }
        private INotificationsManager NotificationsManager { get; }

        #endregion

        #region IPreferencesUpdateService
        public bool IsUpdateBusy => _isUpdateBusy.Value;
        public string UpdateText => _updateText.Value;
        public string UpdateButtonText => _updateButtonText.Value;

        /// <summary>
        /// Reset to 0 when a download starts and advanced by the download's progress callback.
        /// </summary>
        public int UpdateProgress
        {
            get => _updateProgress;
            private set => this.RaiseAndSetIfChanged(ref _updateProgress, value);
        }

        /// <summary>
        /// Reports this assembly's version attribute, which comes from the shared version
        /// constants, not from the installed release.
        /// </summary>
        public string VersionText
        {
            get
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format(Labels.Version, version);
            }
        }

        /// <summary>
        /// Rebuilt on each read from four UpdateHelper lookups: the rollout percentage, the update
        /// URL, and the staged user id's file path and value.
        /// </summary>
        public string ProgressiveRolloutText => string.Format(Labels.ProgressiveRolloutDetailsFormat, _updateHelper.GetProgressiveReleasePercentage(), _updateHelper.UpdateUrl, _updateHelper.GetStagedUserIdFilePath(), _updateHelper.GetSquirrelStagedUserId());

        public bool ShowProgressiveRolloutText => _updateHelper.ShowProgressiveRolloutText;

        /// <summary>
        /// True whenever CurrentUpdateInfo is set. CheckForUpdate clears it at the start of each
        /// check and sets it only when an update is found; a failed download leaves it in place.
        /// </summary>
        public bool ShowNextVersionReleaseNotesLink => CurrentUpdateInfo != null;

        public string NextVersionText => _nextVersionText.Value;

        public string ReleaseNotesText => _releaseNotesText.Value;

        public bool ReleaseNotesVisible => _releaseNotesVisible.Value;

        public Uri ReleaseNotesUri => _releaseNotesUri.Value;

        public bool IsUpdating => _isUpdating.Value;

        public bool HasUpdate => _hasUpdate.Value;

        /// <summary>
        /// The setting is written before the change check, so it is stored even when the value is
        /// unchanged.
        /// </summary>
        public bool EnableUpdateChecks
        {
            get => _enableUpdateChecks;
            set
            {
                ConfigurationManager.SetSettingValue<bool>("EnableSquirrelUpdateCheck", value);
                this.RaiseAndSetIfChanged(ref _enableUpdateChecks, value);
            }
        }

        /// <summary>
        /// Settable only inside this class; every derived property above follows its changes.
        /// </summary>
        public UpdatingState UpdateState
        {
            get => _updateState;
            private set => this.RaiseAndSetIfChanged(ref _updateState, value);
        }

        public ReactiveCommand<Unit, Unit> UpdateCommand { get; private set; }

        public ReactiveCommand<Unit, Unit> ReleaseNotesCommand { get; private set; }

        /// <summary>
        /// Holds the release found by the last successful check and is passed to the download.
        /// </summary>
        public UpdateInfo CurrentUpdateInfo
        {
            get => _currentUpdateInfo;
            private set => this.RaiseAndSetIfChanged(ref _currentUpdateInfo, value);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Picks the action from the current state: download when an update is waiting, restart
        /// once it has been downloaded, otherwise check.
        /// </summary>
        private async Task DoUpdate()
        {
            if (_updateState == UpdatingState.UpdateAvailable)
            {
                await DownloadUpdate();
            }
            else if (_updateState == UpdatingState.Updated)
            {
                try
                {
                    // Updates the uninstall entry's DisplayVersion under the current user so
                    // Windows lists the new version. If the key does not exist, nothing is
                    // written.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SourceTree", true))
                    {
                        if (key != null)
                        {
                            string version = CurrentUpdateInfo?.FutureReleaseEntry?.Version.ToString();
                            key.SetValue("DisplayVersion", version, RegistryValueKind.String);
                            key.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A registry failure is only logged; the restart below still goes ahead.
                    Logger.LogError($"Updating Windows Registry threw an exception: {ex.Message}");
                }
                _updateHelper.RestartApp();
            }
            else
            {
                await CheckForUpdate();
            }
        }

        /// <summary>
        /// Sets the state to Checking, waits, then asks UpdateHelper. It ends in UpdateAvailable
        /// with CurrentUpdateInfo set, or in UpToDate.
        /// </summary>
        private async Task CheckForUpdate()
        {
            // Leaves a waiting, downloading or downloaded update, its info and its notice untouched.
            if (UpdateState == UpdatingState.UpdateAvailable || UpdateState == UpdatingState.Downloading || UpdateState == UpdatingState.Updated) return;
            _updateTimer.Stop(); // We don't want to check for updates while the user is looking at them
                                 // and don't want to check for updates while getting available updates.

            UpdateState = UpdatingState.Checking;
            // Cleared so the texts shown during Checking do not show a version from an earlier
            // check.
            CurrentUpdateInfo = null;

            // Mimic check for updates, for the better user feedback.
            await Task.Delay(2000);

            // Returns an optional result; IsSome means a newer release was found.
            var updateInfo = await _updateHelper.HasAvailableUpdates();

            if (updateInfo.IsSome)
            {
                // Must come before the state change below, because the NextVersionText selector
                // dereferences this info without null checks.
                CurrentUpdateInfo = updateInfo.Value;
            }

            UpdateState = updateInfo.IsSome ? UpdatingState.UpdateAvailable : UpdatingState.UpToDate;

            if (UpdateState == UpdatingState.UpdateAvailable)
            {
                // The early return above keeps this from repeating while an update is waiting or
                // downloading.
                NotificationsManager.PushFlagNotification(new UpdateNotificationViewModel(this));
            }
        }

        /// <summary>
        /// Runs only from DoUpdate in UpdateAvailable, so CurrentUpdateInfo is the release found by
        /// the last check.
        /// </summary>
        private async Task DownloadUpdate() 
        {
            UpdateState = UpdatingState.Downloading;
            UpdateProgress = 0;
            // The callback feeds progress values into UpdateProgress while the download runs.
            var result = await _updateHelper.DownloadAvailableUpdates(CurrentUpdateInfo, p => UpdateProgress = p);
            if (result)
            {
                // Also stored in the shared static state, so panels created later start in Updated
                // and offer a restart.
                UpdateState = UpdatingState.Updated;
                PersistentUpdateState = UpdatingState.Updated;
            }
            else
            {
                // A failed download goes back to UpToDate. CurrentUpdateInfo is kept, so the
                // button offers a new check that clears it.
                UpdateState = UpdatingState.UpToDate;
            }
        }

        /// <summary>
        /// Created on first use and reused after that.
        /// </summary>
        public ICommand LinkCommand
        {
            get
            {
                if (_linkCommand == null)
                    _linkCommand = new RelayCommand(OpenLink);
                return _linkCommand;
            }
        }

        private void ViewReleaseNotes()
        {
            WindowsOSHelper.OpenWebBrowser(ReleaseNotesUri, NotificationsManager);
        }

        private void OpenLink(object obj)
        {
            // Parameters that are not a Uri are ignored.
            if (obj is Uri uri)
            {
                WindowsOSHelper.OpenWebBrowser(uri, NotificationsManager);
            }
        }

        #endregion
    }
}
