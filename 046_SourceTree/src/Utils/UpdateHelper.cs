/*
 * Wraps the Squirrel UpdateManager to check for, download and apply application updates, and
 * reports failures through the notifications manager. Each of the four async update methods builds
 * a fresh UpdateManager through GetUpdateManager and disposes it when done. GetUpdateManager reads
 * the update URL and an optional install-root override from configuration. A static in-progress
 * flag is shared by every instance: a caller arriving while it is set gets a warning dialog and a
 * false or empty result. A staged user ID, read from a .betaId file, is mapped to a 0–100 rollout
 * percentage, and that file is deleted after a successful download.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using Squirrel;
using SourceTree.Api.Host;
using SourceTree.Host.Bitbucket;
using SourceTree.Localisation;
using TaskDialogInterop;
using LoggerFactory = slf4net.LoggerFactory;

namespace SourceTree.Utils
{
    public class UpdateHelper
    {
        private static readonly slf4net.ILogger Logger = LoggerFactory.GetLogger(typeof(UpdateHelper));

        public UpdateHelper(IConfigurationManager configurationManager, INotificationsManager notificationsManager)
        {
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
        }

        private IConfigurationManager ConfigurationManager { get; }

        private INotificationsManager NotificationsManager { get; }

        /// <summary>
        /// A value containing a colon is taken as an absolute URL and returned unchanged. Any other
        /// value is resolved against SourceTreeHomeWebSite with Uri rules, so a base path without a
        /// trailing slash loses its last segment.
        /// </summary>
        public string UpdateUrl
        {
            get
            {
                var provision = ConfigurationManager.GetSettingValue<string>("UpdateURL", "update/windows/ga");
                if (provision.Contains(":"))
                {
                    return provision;
                }

                var siteUri = new Uri(ConfigurationManager.GetSettingValue<string>("SourceTreeHomeWebSite", "https://www.apphome.example"));
                return new Uri(siteUri, provision).AbsoluteUri;
            }
        }

        /// <summary>
        /// Returns true even when UpdateApp finds nothing to apply. It returns false only when
        /// another update operation is running or an exception was caught and shown as an error
        /// dialog.
        /// </summary>
        public async Task<bool> CheckForUpdates()
        {
            if (SquirrelProcessInProgress)
            {
                NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return false;
            }

            // Cleared in the finally block, so neither a thrown exception nor a normal return
            // leaves later calls blocked.
            SquirrelProcessInProgress = true;
            try
            {
                using (var mgr = GetUpdateManager())
                {
                    // The UpdateInfo returned here is discarded; UpdateApp below does its own
                    // check before downloading and applying.
                    await CheckForUpdate(mgr);
                    var appliedRelease = await mgr.UpdateApp();

                    // This dialog is shown only when UpdateApp applied a release.
                    if (appliedRelease != null)
                    {
                        // The dialog result is ignored; nothing here restarts the application.
                        DialogHelper.ShowMessageBox("Updates", "Update Complete. Restart to finish update.", TaskDialogCommonButtons.OKCancel, VistaTaskDialogIcon.Warning, null, false);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to complete check for updates");
                NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, Messages.SquirrelProcessFailure, ex.Message);
                return false;
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        private async Task<UpdateInfo> CheckForUpdate(UpdateManager mgr)
        {
            var updateInfo = await mgr.CheckForUpdate(false, null);
            return updateInfo;
        }

        /// <summary>
        /// Yields Some only for a real upgrade or a first install. It yields None for a null check
        /// result, an equal or older future version, no future release, a busy flag, or a caught
        /// exception.
        /// </summary>
        public async Task<Option<UpdateInfo>> HasAvailableUpdates()
        {
            if (SquirrelProcessInProgress)
            {
                NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return Option<UpdateInfo>.None();
            }

            SquirrelProcessInProgress = true;
            try
            {
                using (var mgr = GetUpdateManager())
                {
                    var updateInfo = await CheckForUpdate(mgr);
                    if (updateInfo == null) return Option<UpdateInfo>.None();

                    if (updateInfo.FutureReleaseEntry != null && updateInfo.CurrentlyInstalledVersion != null) // Update - we have a future version and a current version!
                    {
                        // Strict comparison: installed 3.0.8 against future 3.0.8 yields None,
                        // while 3.0.8 against 3.0.9 yields Some.
                        if (updateInfo.CurrentlyInstalledVersion.Version < updateInfo.FutureReleaseEntry.Version)
                        {
                            return Option<UpdateInfo>.Some(updateInfo);
                        }
                        else
                        {
                            return Option<UpdateInfo>.None();
                        }
                    }

                    if (updateInfo.FutureReleaseEntry != null && updateInfo.CurrentlyInstalledVersion == null) // Install - we have a future version and no current version!
                    {
                        return Option<UpdateInfo>.Some(updateInfo);
                    }

                    return Option<UpdateInfo>.None();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to check for Updates.");
                NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, Messages.SquirrelProcessFailure, ex.Message);
                return Option<UpdateInfo>.None();
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        /// <summary>
        /// The caller owns the returned manager and must dispose it. With an override, environment
        /// variables such as %LOCALAPPDATA% are expanded and the path is made absolute. The
        /// application name comes from the executing assembly, and TransitionUpdateLocation then
        /// makes sure Update.exe exists under that root.
        /// </summary>
        public UpdateManager GetUpdateManager()
        {
            var squirrelRootOverride = ConfigurationManager.GetSettingValue<string>(SquirrelInstallLocationOverrideSettingName, string.Empty);
            if (!string.IsNullOrWhiteSpace(squirrelRootOverride))
            {
                var applicationName = Assembly.GetExecutingAssembly().GetName().Name;
                var rootDirectory = Path.GetFullPath(Environment.ExpandEnvironmentVariables(squirrelRootOverride));
                var mgr = new UpdateManager(UpdateUrl, applicationName, rootDirectory);
                TransitionUpdateLocation(rootDirectory, applicationName);
                return mgr;
            }

            return new UpdateManager(UpdateUrl);
        }

        /// <summary>
        /// Copies the bundled Squirrel.exe from the tools directory to
        /// &lt;root&gt;/&lt;applicationName&gt;/Update.exe when Update.exe is missing. It returns
        /// true whenever Update.exe was missing, even if Squirrel.exe could not be found. It
        /// returns false when Update.exe already existed or an exception was logged.
        /// GetUpdateManager ignores the result.
        /// </summary>
        public bool TransitionUpdateLocation(string rootDirectory, string applicationName)
        {
            try
            {
                var applicationDirectory = Path.Combine(rootDirectory, applicationName);
                var assemblyUpdateFilePath = Path.Combine(applicationDirectory, "Update.exe");
                if (!File.Exists(assemblyUpdateFilePath))
                {
                    var migrationLocationOfSquirrelExe = Path.Combine(InstallationHelper.ToolsDirectory, "Squirrel.exe");
                    if (!File.Exists(migrationLocationOfSquirrelExe))
                    {
                        Logger.Error("Unable to locate [{0}]", migrationLocationOfSquirrelExe);
                    }
                    else
                    {
                        if (!Directory.Exists(rootDirectory)) { Directory.CreateDirectory(rootDirectory); }

                        if (!Directory.Exists(applicationDirectory)) { Directory.CreateDirectory(applicationDirectory); }

                        File.Copy(migrationLocationOfSquirrelExe, assemblyUpdateFilePath);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to complete Squirrel installer transition");
            }

            return false;
        }

        /// <summary>
        /// UpdateApp checks, downloads and applies in one call, forwarding progress to the caller.
        /// The staging ID file is removed only after that call completes without throwing.
        /// </summary>
        public async Task<bool> DownloadAvailableUpdates(Action<int> progress = null)
        {
            if (SquirrelProcessInProgress)
            {
                NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return false;
            }

            SquirrelProcessInProgress = true;
            try
            {
                using (var mgr = GetUpdateManager())
                {
                    await mgr.UpdateApp(progress);
                    ResetStagingId();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to complete update");
                NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, Messages.SquirrelProcessFailure, ex.Message);
                return false;
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        /// <summary>
        /// Defaults to false, which makes GetFutureReleasePercentageMessage return an empty string.
        /// </summary>
        public bool ShowProgressiveRolloutText => ConfigurationManager.GetSettingValue<bool>("UpdateShowProgressiveReleasePercentage", false);

        /// <summary>
        /// Deletion failures are only logged, so a successful download still returns true.
        /// </summary>
        private void ResetStagingId()
        {
            var betaIdFilePath = GetStagedUserIdFilePath();

            if (File.Exists(betaIdFilePath))
            {
                Logger.Debug("Deleting Squirrel betaid [{0}]", betaIdFilePath);
                try
                {
                    File.Delete(betaIdFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Unable to delete Squirrel betaid [{0}]", betaIdFilePath);
                }
            }
        }

        /// <summary>
        /// Expects the UpdateInfo obtained from HasAvailableUpdates. Releases are downloaded before
        /// they are applied, and progress is reported through both steps. A null updateInfo throws
        /// inside the try block and ends in the error dialog with a false result.
        /// </summary>
        public async Task<bool> DownloadAvailableUpdates(UpdateInfo updateInfo, Action<int> progress = null)
        {
            if (SquirrelProcessInProgress)
            {
                NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return false;
            }

            SquirrelProcessInProgress = true;
            try
            {
                using (var mgr = GetUpdateManager())
                {
                    await mgr.DownloadReleases(updateInfo.ReleasesToApply, progress);
                    await mgr.ApplyReleases(updateInfo, progress);
                    ResetStagingId();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to complete update");
                NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, Messages.SquirrelProcessFailure, ex.Message);
                return false;
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        /// <summary>
        /// Static Squirrel call; it uses none of this instance's configuration.
        /// </summary>
        public void RestartApp()
        {
            UpdateManager.RestartApp();
        }

        /// <summary>
        /// When the ID file cannot be read, the percentage is computed from the default Guid
        /// returned by GetSquirrelStagedUserId.
        /// </summary>
        public double GetProgressiveReleasePercentage()
        {
            Guid runningId = GetSquirrelStagedUserId();
            double percentage = GetSquirrelStagingPercentage(runningId);
            Logger.Debug("Squirrel percentage {0}", percentage);
            return percentage;
        }

        /// <summary>
        /// StagingPercentage is a fraction that is scaled by 100 and padded to three integer
        /// digits, so 0.25 gives "(025.0%)".
        /// </summary>
        public string GetFutureReleasePercentageMessage(ReleaseEntry futureReleaseEntry)
        {
            if (!ShowProgressiveRolloutText) return string.Empty;
            return $"({futureReleaseEntry.StagingPercentage * 100:000.0}%)";
        }

        /// <summary>
        /// Reads bytes 12 to 15, the last four of the 16-byte array, as a UInt32 in machine byte
        /// order. Dividing by uint.MaxValue maps it into 0..1, and multiplying by 100 gives 0..100.
        /// For example, 2147483647 gives about 50.0.
        /// </summary>
        internal double GetSquirrelStagingPercentage(Guid instanceId)
        {
            var first4Bytes = BitConverter.ToUInt32(instanceId.ToByteArray(), 12);
            Logger.Debug("Squirrel percentage uint [{0}]", first4Bytes);
            double realValue = first4Bytes / (double)uint.MaxValue;
            Logger.Debug("Squirrel percentage double [{0}]", realValue);
            return realValue * 100;
        }

        /// <summary>
        /// Returns the parsed ID, or the default Guid when the file is missing, unreadable or
        /// unparseable. Errors are logged, never thrown.
        /// </summary>
        internal Guid GetSquirrelStagedUserId()
        {
            var guid = new Guid();

            try
            {
                var idPath = GetStagedUserIdFilePath();
                if (!Guid.TryParse(File.ReadAllText(idPath, Encoding.UTF8), out guid))
                {
                    // Caught just below, so invalid contents take the same logged fallback as a
                    // missing file.
                    throw new Exception("File was read but contents were invalid");
                }

                Logger.Debug("Using existing staging user ID: {0}", guid.ToString());
                return guid;
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't read staging user ID", ex);
            }

            return guid;
        }

        /// <summary>
        /// With the override set, returns &lt;root&gt;/&lt;appName&gt;/packages/.betaId, the same
        /// root GetUpdateManager uses. Otherwise it goes two levels up from the assembly file:
        /// &lt;root&gt;\app-1.0\SourceTree.exe gives &lt;root&gt;\packages\.betaId.
        /// </summary>
        public string GetStagedUserIdFilePath()
        {
            var squirrelRootOverride = ConfigurationManager.GetSettingValue<string>(SquirrelInstallLocationOverrideSettingName, string.Empty);
            if (!string.IsNullOrWhiteSpace(squirrelRootOverride))
            {
                string appName = Assembly.GetExecutingAssembly().GetName().Name;
                string rootDirectory = Path.GetFullPath(Environment.ExpandEnvironmentVariables(squirrelRootOverride));
                return Path.Combine(Path.Combine(rootDirectory, appName), "packages", ".betaId");
            }

            var assemblyLocation = new DirectoryInfo(Assembly.GetExecutingAssembly().Location);
            var betaIdFile = Path.Combine(assemblyLocation.Parent.Parent.FullName, "packages", ".betaId");
            Logger.Debug("Squirrel betaid file at [{0}]", betaIdFile);
            return betaIdFile;
        }

        /// <summary>
        /// Read by both GetUpdateManager and GetStagedUserIdFilePath, so the manager and the
        /// .betaId lookup resolve the same install root.
        /// </summary>
        public static readonly string SquirrelInstallLocationOverrideSettingName = "UpdateSquirrelOverrideInstallationFolder";

        /// <summary>
        /// Static, so the busy check spans every UpdateHelper instance, not just one.
        /// </summary>
        private static bool SquirrelProcessInProgress { get; set; }
    }
}
