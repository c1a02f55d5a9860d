/*
 * Wraps Squirrel's UpdateManager to resolve the update feed, check for, download and apply
 * releases, and compute staged-rollout percentages from the stored .betaId user ID. Every update
 * operation builds its own manager through GetUpdateManager, which honours an install-location
 * override and, when one is set, makes sure Update.exe exists there. The static
 * SquirrelProcessInProgress flag is shared by all instances: each check or download method sets it
 * before starting and clears it in finally. A call made while it is set shows a warning and
 * returns false or None. The UpdateInfo from HasAvailableUpdates can be passed to the second
 * DownloadAvailableUpdates overload.
 */
namespace Sourcetree.Installer.Squirrel.Utils
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using global::Squirrel;
    using Microsoft.Extensions.Logging;
    using SourceTree.Configuration;
    using SourceTree.Localisation;
    using SourceTree.Logging;
    using SourceTree.Notifications;
    using SourceTree.Utils;
    using SourceTree.Scheduler;

    public class UpdateHelper
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(UpdateHelper));
        /// <summary>
        /// Read by both GetUpdateManager and GetStagedUserIdFilePath, so both resolve the same
        /// overridden root; environment variables in the value are expanded before use.
        /// </summary>
        public static readonly string SquirrelInstallLocationOverrideSettingName = "UpdateSquirrelOverrideInstallationFolder";

        /// <summary>
        /// Only the two managers are null-checked; a null dispatcher is stored as given.
        /// </summary>
        public UpdateHelper(IConfigurationManager configurationManager, INotificationsManager notificationsManager, IDispatcher dispatcher)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            this.ConfigurationManager = configurationManager;

            if (notificationsManager == null)
            {
                throw new ArgumentNullException(nameof(notificationsManager));
            }

            this.NotificationsManager = notificationsManager;
            this.Dispatcher = dispatcher;
        }

        /// <summary>
        /// Static, so the busy guard covers every UpdateHelper instance in the process, not just
        /// this one.
        /// </summary>
        private static bool SquirrelProcessInProgress { get; set; }

        private IConfigurationManager ConfigurationManager { get; }

        private INotificationsManager NotificationsManager { get; }
        
        private IDispatcher Dispatcher { get; }

        public string UpdateUrl
        {
            get 
            { 
                // The default feed is relative. A value containing a colon, such as a scheme or a
                // drive letter, or a rooted path off Windows, is returned verbatim.
                var updateUrl = this.ConfigurationManager.GetSettingValue<string>("UpdateURL", "update/windows/ga");

                /* Check if the URL is relative or absolute (a drive letter, a scheme, or a rooted path where paths have no drive) */
                if (updateUrl.Contains(":") || (!OperatingSystem.IsWindows() && Path.IsPathRooted(updateUrl)))
                {
                    return updateUrl;
                }
                else 
                { 
                    // Relative values resolve against the home web-site setting using standard Uri
                    // rules, so the relative part replaces the base's last path segment unless the
                    // base ends with a slash.
                    var sitenUrl = this.ConfigurationManager.GetSettingValue<string>("SourceTreeHomeWebSite", "https://www.sourcetreeapp.com");
                    return new Uri(new Uri(sitenUrl), updateUrl).AbsoluteUri;
                }
            }
        }

        /// <summary>
        /// Returns true whenever the check and UpdateApp finish without throwing, whether or not
        /// anything was installed; the restart notice appears only when UpdateApp returns an entry.
        /// False means busy or failed, and failures are logged but not shown.
        /// </summary>
        public async Task<bool> CheckForUpdates()
        {
            if (SquirrelProcessInProgress)
            {
                this.NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return false;
            }

            SquirrelProcessInProgress = true;

            try
            {
                using (var mgr = this.GetUpdateManager())
                {
                    // The explicit check runs first so a feed failure surfaces with the wrapped
                    // message before UpdateApp starts.
                    var info = await this.CheckForUpdate(mgr);
                    var applied = await mgr.UpdateApp();
                    if (applied != null)
                    {
                        this.NotificationsManager.ShowNotificationDialog("Updates", "Update Complete. Restart to finish update.");
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to complete check for updates");
                return false;
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        /// <summary>
        /// Rewraps any exception with a fixed message and keeps the original as InnerException;
        /// every caller catches it, and nothing is retried.
        /// </summary>
        private async Task<UpdateInfo> CheckForUpdate(UpdateManager mgr)
        {
            try
            {
                return await mgr.CheckForUpdate();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to check for updates", e);
            }
        }

        public async Task<Option<UpdateInfo>> HasAvailableUpdates()
        {
            if (SquirrelProcessInProgress)
            {
                this.NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return Option<UpdateInfo>.None();
            }

            SquirrelProcessInProgress = true;

            try
            {
                using (var mgr = this.GetUpdateManager())
                {
                    var info = await this.CheckForUpdate(mgr);
                    if (info == null)
                    {
                        return Option<UpdateInfo>.None();
                    }

                    // With both versions known, only a strictly newer release is offered:
                    // installed 3.4.32 with future 3.4.33 gives Some, and an equal or older future
                    // gives None. A future release with no installed version is always offered,
                    // and no future release gives None.
                    if (info.FutureReleaseEntry != null && info.CurrentlyInstalledVersion != null)
                    {
                        // SourceTree NOTE: we're refusing to offer the upgrade to a previous release
                        if (info.CurrentlyInstalledVersion.Version < info.FutureReleaseEntry.Version)
                        {
                            return Option<UpdateInfo>.Some(info);
                        }
                        else
                        {
                            return Option<UpdateInfo>.None();
                        }
                    }
                    else if (info.FutureReleaseEntry != null && info.CurrentlyInstalledVersion == null)
                    {
                        return Option<UpdateInfo>.Some(info);
                    }

                    return Option<UpdateInfo>.None();
                }
            }
            catch(Exception e)
            {
                // Unlike the download methods, failures here are only logged, and the caller gets
                // the same None as when no update exists.
                Logger.LogError(e, "Failed to check for updates");
                return Option<UpdateInfo>.None();
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        public UpdateManager GetUpdateManager()
        {
            // Check for version location override
            var squirrelLocationOverride = this.ConfigurationManager.GetSettingValue<string>(SquirrelInstallLocationOverrideSettingName, string.Empty);
            if (!string.IsNullOrWhiteSpace(squirrelLocationOverride))
            {
                var appName = "Sourcetree";
                var rootDirectory = Path.GetFullPath(Environment.ExpandEnvironmentVariables(squirrelLocationOverride));
                var mgr = new UpdateManager(this.UpdateUrl, appName, rootDirectory);
                // The transition result is ignored; a failed transition is only logged and the
                // manager is still returned.
                this.TransitionUpdateLocation(rootDirectory, appName);
                return mgr;
            }

            // Default behaviour
            return new UpdateManager(this.UpdateUrl);
        }

        /// <summary>
        /// Returns true whenever Update.exe was missing on entry, including when the bundled
        /// Squirrel.exe was not found and nothing was copied; returns false when Update.exe already
        /// exists or any step throws.
        /// </summary>
        public bool TransitionUpdateLocation(string rootDirectory, string applicationName)
        {
            // Support transition of how previously installed users get Update.exe on running our update check
            try
            {
                var appDirectory = Path.Combine(rootDirectory, applicationName);
                var updateExe = Path.Combine(appDirectory, "Update.exe");
                if (!FileHelper.FileExists(updateExe))
                {
                    // use our built in Squirrel.exe to get the Update.exe
                    var pathToBundledSquirrelExe = Path.Combine(this.ConfigurationManager.ToolsDirectory, "Squirrel.exe");
                    if (!FileHelper.FileExists(pathToBundledSquirrelExe))
                    {
                        Logger.LogError("Unable to locate [{0}]", pathToBundledSquirrelExe);
                    }
                    else
                    {
                        // Both folder levels are created because File.Copy needs the target
                        // folder; the copy does not overwrite, which the existence check above
                        // guarantees.
                        if (!FileHelper.DirectoryExists(rootDirectory))
                        {
                            Directory.CreateDirectory(rootDirectory);
                        }
                        if (!FileHelper.DirectoryExists(appDirectory))
                        {
                            Directory.CreateDirectory(appDirectory);
                        }

                        File.Copy(pathToBundledSquirrelExe, updateExe); // Just need this later so that EasyModeMixin can find it, we never 'launch' it
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to complete Squirrel installer transition");
            }

            return false;
        }

        /// <summary>
        /// UpdateApp checks, downloads and applies in one call, reporting progress through the
        /// optional callback. The staging ID file is deleted only after success. Failures are
        /// logged and also shown in an error dialog with the exception message.
        /// </summary>
        public async Task<bool> DownloadAvailableUpdates(Action<int> progress = null)
        {
            if (SquirrelProcessInProgress)
            {
                this.NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return false;
            }

            SquirrelProcessInProgress = true;

            try
            {
                using (var mgr = this.GetUpdateManager())
                {
                    await mgr.UpdateApp(progress);
                    this.ResetStagingId();
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to complete update");
                this.NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, Messages.SquirrelProcessFailure, e.Message);
                return false;
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        /// <summary>
        /// Read on every access, so a settings change affects the next message without a restart.
        /// </summary>
        public bool ShowProgressiveRolloutText => ConfigurationManager.GetSettingValue<bool>("UpdateShowProgressiveReleasePercentage", false);

        /// <summary>
        /// Deletion errors are only logged, so a completed update still reports success even when
        /// the .betaId file remains.
        /// </summary>
        private void ResetStagingId()
        {
            var stagingFile = this.GetStagedUserIdFilePath();
            if (FileHelper.FileExists(stagingFile))
            {
                Logger.LogDebug("Deleting Squirrel betaid [{0}]", stagingFile);
                try
                {
                    FileHelper.DeleteFile(stagingFile, 2);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Unable to delete Squirrel betaid [{0}]", stagingFile);
                }
            }
        }

        public async Task<bool> DownloadAvailableUpdates(UpdateInfo updateInfo, Action<int> progress = null)
        {
            if (SquirrelProcessInProgress)
            {
                this.NotificationsManager.ShowNotificationDialog(Messages.WarningTitle, Messages.SquirrelInProgress);
                return false;
            }

            SquirrelProcessInProgress = true;

            try
            {
                using (var mgr = this.GetUpdateManager())
                {
                    // Packages must be downloaded before ApplyReleases applies those listed in the
                    // same UpdateInfo; a null updateInfo throws inside the try and is reported
                    // like any other failure.
                    await mgr.DownloadReleases(updateInfo.ReleasesToApply, progress);
                    await mgr.ApplyReleases(updateInfo, progress);
                    this.ResetStagingId();
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to complete update");
                this.NotificationsManager.ShowErrorDialog(Messages.ErrorTitle, Messages.SquirrelProcessFailure, e.Message);
                return false;
            }
            finally
            {
                SquirrelProcessInProgress = false;
            }
        }

        public void RestartApp()
        {
            // Delegates to Squirrel's static restart; no manager instance or busy flag is
            // involved.
            UpdateManager.RestartApp();
        }

        public double GetProgressiveReleasePercentage()
        {
            // Feeds the stored user ID into GetSquirrelStagingPercentage, giving a value from 0 to
            // 100.
            var percentage = this.GetSquirrelStagingPercentage(this.GetSquirrelStagedUserId());
            Logger.LogDebug("Squirrel percentage {0}", percentage);
            return percentage;
        }

        public string GetFutureReleasePercentageMessage(ReleaseEntry futureReleaseEntry)
        {
            if (!ShowProgressiveRolloutText)
            {
                return string.Empty;
            }

            // StagingPercentage is a fraction scaled by 100 and padded to three integer digits,
            // e.g. 0.25 gives (025.0%); a null entry or percentage prints (000.0%).
            return string.Format("({0:000.0}%)", (futureReleaseEntry?.StagingPercentage ?? 0f) * 100);
        }

        internal double GetSquirrelStagingPercentage(Guid instanceId)
        {
            // Bytes 12 to 15 of the GUID's byte array are read as an unsigned 32-bit integer in
            // machine byte order, then divided by uint.MaxValue for a fraction from 0 to 1.
            // Example: 2147483648 gives about 0.5, returned as about 50.0.
            var ab = BitConverter.ToUInt32(instanceId.ToByteArray(), 12);
            Logger.LogDebug("Squirrel percentage uint [{0}]", ab);

            var percentage = ab / (double)uint.MaxValue;
            Logger.LogDebug("Squirrel percentage double [{0}]", percentage);

            return percentage * 100;
        }

        public Guid GetSquirrelStagedUserId()
        {
            Guid result = default(Guid);

            try
            {
                // NB: We want to cause the staged user ID to become more random after
                // we actually apply updates
                var fileName = this.GetStagedUserIdFilePath();
                // A null path, read error or unparsable text all end in the catch; throwing here
                // sends bad content down the same path as a failed read. TryParse resets result on
                // failure, so every failure returns default(Guid).
                if (!Guid.TryParse(File.ReadAllText(fileName, Encoding.UTF8), out result))
                {
                    throw new Exception("File was read but contents were invalid");
                }

                Logger.LogDebug("Using existing staging user ID: {0}", result.ToString());
                return result;
            }
            catch (Exception e)
            {
                Logger.LogError("Couldn't read staging user ID", e);
            }
            
            return result;
        }

        public string GetStagedUserIdFilePath()
        {
            var squirrelLocationOverride = this.ConfigurationManager.GetSettingValue<string>(SquirrelInstallLocationOverrideSettingName, string.Empty);

            if (!string.IsNullOrWhiteSpace(squirrelLocationOverride))
            {
                // With the override, the file is root/<executing assembly name>/packages/.betaId
                // under the expanded, absolute root.
                var appName = Assembly.GetExecutingAssembly().GetName().Name;
                var rootDirectory = Path.GetFullPath(Environment.ExpandEnvironmentVariables(squirrelLocationOverride));
                var appDirectory = Path.Combine(rootDirectory, appName);
                var squirrelInstallLocation = Path.Combine(appDirectory, "packages", ".betaId");
                return squirrelInstallLocation;
            }

            // DirectoryInfo is built from the assembly file path, so Parent is the folder holding
            // the assembly and Parent.Parent the one above; R/app-3.4.33/X.dll yields
            // R/packages/.betaId. Fewer than two ancestors returns null.
            var directory = new DirectoryInfo(Assembly.GetExecutingAssembly().Location);
            if (directory.Parent?.Parent == null)
            {
                return null;
            }
            
            var squirrelInstallLocationDefault = Path.Combine(directory.Parent.Parent.FullName, "packages", ".betaId");
            Logger.LogDebug("Squirrel betaid file at [{0}]", squirrelInstallLocationDefault);
            return squirrelInstallLocationDefault;
        }
    }
}
