/*
 * Migrates per-user settings and reacts to Squirrel install, update and uninstall events at
 * startup, and is exported through MEF as the IApplicationUpdater implementation. UpdateUserConfig
 * first runs Squirrel's event handling with three callbacks. They create the shortcut, move an
 * execution stub into the install root, or delete user data, stored credentials, shortcuts and
 * Explorer context-menu keys. It then copies the newest older version's user.config into the
 * current version's settings folder and records the current version in the ApplicationVersion
 * setting, so later starts skip the copy. Both steps log and swallow their own exceptions, so
 * startup continues if either fails.
 */
namespace Sourcetree.Installer.Squirrel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Extensions.Logging;
    using Microsoft.Win32;
    using Sourcetree.Installation;
    using Sourcetree.Installer.Squirrel.Utils;
    using SourceTree.Accounts.Windows;
    using SourceTree.Utils;
    using global::Squirrel;
    using SourceTree.Configuration;
    using SourceTree.Logging;
    using SourceTree.Notifications;

    /// <summary>
    /// MEF export, so an importer of IApplicationUpdater receives this class; the container
    /// supplies the three constructor arguments through the ImportingConstructor below.
    /// </summary>
    [Export(typeof(IApplicationUpdater))]
    public class SquirrelApplicationUpdater : IApplicationUpdater
    {
        private static readonly ILogger Logger = ApplicationLogging.CreateLogger<SquirrelApplicationUpdater>();

        /// <summary>
        /// Current-user registry keys for Explorer's right-click menu on a folder and on a folder's
        /// background; RemoveContextMenuItems deletes the app's subkey under each of them.
        /// </summary>
        private const string DirectoryShellRegistryPath = @"Software\Classes\Directory\shell";
        private const string DirectoryShellRegistryPath2 = @"Software\Classes\Directory\Background\shell";

        private string DataFolder =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        private string RoamingDataFolder =>
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        private string AtlassianDataFolder =>
            Path.Combine(this.DataFolder, "Atlassian");

        private string RoamingAtlassianDataFolder =>
            Path.Combine(this.RoamingDataFolder, "Atlassian");

        private string SourceTreeDataFolder =>
            Path.Combine(this.AtlassianDataFolder, "SourceTree");

        /// <summary>
        /// Roaming app-data folder two levels down; the uninstall callback deletes this whole tree
        /// recursively.
        /// </summary>
        private string RoamingSourceTreeDataFolder =>
            Path.Combine(this.RoamingAtlassianDataFolder, "SourceTree");

        /// <summary>
        /// Only the configuration and notification managers are null-checked; the dispatcher is
        /// passed unchecked to UpdateHelper, which also supplies the feed URL used when handling
        /// Squirrel events.
        /// </summary>
        [ImportingConstructor]
        public SquirrelApplicationUpdater(IConfigurationManager configurationManager, INotificationsManager notificationsManager, SourceTree.Scheduler.IDispatcher dispatcher)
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

            this.UpdateHelper = new UpdateHelper(configurationManager, notificationsManager, dispatcher);
        }

        public IConfigurationManager ConfigurationManager { get; }

        public INotificationsManager NotificationsManager { get; }

        /// <summary>
        /// Defines helper methods to handle update tasks that are not dependent upon the platform delivery method.
        /// </summary>
        public UpdateHelper UpdateHelper { get; }

        /// <summary>
        /// Squirrel event handling runs before the settings migration; each step catches its own
        /// exceptions, so a failure in the first does not prevent the second.
        /// </summary>
        public void UpdateUserConfig()
        {
            this.EnsureSquirrelExecutionStubIsCopied();
            this.UpgradeUserConfigSquirrelWindows();
        }

        /// <summary>
        /// Copy the last version's user config forward to the new version
        /// </summary>
        private void UpgradeUserConfigSquirrelWindows()
        {
            // The running assembly's version is compared with the stored ApplicationVersion and
            // later used to reject settings folders that are not strictly older.
            var executingAssembly = Assembly.GetExecutingAssembly();
            var currentVersion = executingAssembly.GetName().Version;

            // A match means an earlier run already finished the migration for this version and
            // saved the marker, so the method exits without touching any files.
            if (currentVersion.ToString() == this.ConfigurationManager.GetSettingValue("ApplicationVersion", ""))
            {
                Logger.LogDebug("User config version is up to date, nothing to do.");
                return;
            }

            Logger.LogDebug("Attempt to set user.config for assembly [{0}] version [{1}]", executingAssembly.FullName, currentVersion);
            try
            {
                var fileName = "user.config";
                // PerUserRoamingAndLocal yields the local user.config path for the running version
                // even when that file does not exist yet; its directory is the copy target.
                var config = System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                var newFolder = new FileInfo(config.FilePath).Directory;

                if (newFolder == null)
                {
                    Logger.LogDebug("The {0} user.config folder {1} is null?", currentVersion, newFolder);
                    return;
                }

                // On the first run of a new version the target folder may be missing, and
                // File.Copy does not create directories.
                if (!newFolder.Exists)
                {
                    Logger.LogDebug("Create {0} user.config folder {1}.", currentVersion, newFolder);
                    Directory.CreateDirectory(newFolder.FullName);
                }

                // Expected layout is currentFolder/<sibling>/<version>/user.config:
                // newVersionFolder is the version folder's parent, and currentFolder, one level
                // higher, is the root searched for older versions.
                var newVersionFolder = newFolder.Parent;
                var currentFolder = newVersionFolder.Parent;
                Logger.LogDebug("Found user.config parent directory {0}", newVersionFolder);

                // The wildcard only narrows the recursive listing; Version.TryParse and the depth
                // check below decide which entries actually count.
                var userConfigDirectories = Directory.GetDirectories(currentFolder.FullName, "??.*.*.*", SearchOption.AllDirectories);
                Logger.LogDebug("Found user.config directories {0}", userConfigDirectories.Length);

                var candidates = new List<DirectoryInfo>();

                foreach (var userConfigDirectory in userConfigDirectories)
                {
                    Logger.LogDebug(userConfigDirectory);
                    var dir = new DirectoryInfo(userConfigDirectory);
                    if (!Version.TryParse(dir.Name, out var ver))
                    {
                        Logger.LogDebug("Not a version folder skipping. {0}", userConfigDirectory);
                        continue;
                    }

                    var userConfigParent = dir.Parent;
                    if (userConfigParent == null)
                    {
                        Logger.LogDebug("No parent, skipping.");
                        continue;
                    }

                    // Accepts only folders exactly two levels below currentFolder, so a version
                    // folder under any sibling of newVersionFolder qualifies, while deeper matches
                    // are dropped.
                    var grandParent = userConfigParent.Parent;
                    if (!grandParent.FullName.Equals(currentFolder.FullName))
                    {
                        Logger.LogDebug("Wrong parent, skipping . [{0}] != [{1}]", grandParent.FullName, currentFolder.FullName);
                        continue;
                    }

                    candidates.Add(dir);
                }

                var prevVersionFolder = candidates.Select(dir => new { dir, dirVer = new { dir, Ver = new Version(dir.Name) } })
                    .Where(v => v.dirVer.Ver < currentVersion)
                    .OrderByDescending(v => v.dirVer.Ver)
                    .Select(v => v.dir)
                    .FirstOrDefault();

                if (prevVersionFolder == null)
                {
                    Logger.LogDebug("No previous user.config version found, nothing to do.");
                    return;
                }

                var prevVersionUserConfig = Path.Combine(prevVersionFolder.FullName, fileName);
                var userConfig = Path.Combine(newFolder.FullName, fileName);

                // When the chosen folder has no user.config the method stops without trying the
                // next older version and leaves ApplicationVersion unchanged, so the search
                // repeats on the next start. The copy below overwrites any existing target file.
                if (!FileHelper.FileExists(prevVersionUserConfig))
                {
                    Logger.LogDebug("No user.config found iatn {0}, nothing to do.", prevVersionUserConfig);
                    return;
                }

                // COPY
                File.Copy(prevVersionUserConfig, userConfig, true);
                Logger.LogDebug("Copied {0} to {1}.", prevVersionUserConfig, userConfig);

                // Reloading first makes the in-memory settings come from the copied file;
                // ApplicationVersion is then set and saved, so the check at the top returns early
                // on later starts.
                this.ConfigurationManager.ReloadSettings();
                this.ConfigurationManager.SetSettingValue("ApplicationVersion", currentVersion.ToString());
                this.ConfigurationManager.SaveSettings();

                // Localisation is applied again from the freshly migrated settings.
                I18nHelper.LoadI18n(this.ConfigurationManager);
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed; if it happens before the version is saved,
                // ApplicationVersion keeps its old value and the migration is attempted again next
                // start.
                var debugMsg =
                    string.Format(
                        "An error occurred while trying to upgrade your user specific settings for the new version. " +
                        "The program will continue to run, however user preferences such as screen sizes, locations etc" +
                        " will need to be reset.");
                Logger.LogError(e, debugMsg, e);
            }
        }

        private void EnsureSquirrelExecutionStubIsCopied()
        {
            Logger.LogDebug("start EnsureSquirrelExecutionStubIsCopied");
            try
            {
                // The manager uses UpdateHelper's feed URL and is disposed when this block ends,
                // so the callbacks that close over it must use it only while HandleEvents runs.
                using (var mgr = new UpdateManager(this.UpdateHelper.UpdateUrl))
                {
                    Logger.LogDebug("using UpdateManager");
                    SquirrelAwareApp.HandleEvents(
                        v =>
                        {
                            // Initial-install callback: only creates the shortcut for this
                            // executable.
                            Logger.LogDebug("onInitialInstall - call CreateShortcutForThisExe");
                            mgr.CreateShortcutForThisExe();
                        },
                        v =>
                        {
                            Logger.LogDebug("onAppUpdate");
                            // Update callback, with v as the new version. Paths come from the
                            // entry assembly, e.g. entry App.exe under root R gives R/App.exe as
                            // the stub path.
                            var exeName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                            Logger.LogDebug("onAppUpdate - exeName " + exeName);
                            var rootDirectory = mgr.RootAppDirectory;
                            Logger.LogDebug("onAppUpdate - rootDirectory " + rootDirectory);
                            var rootStubPath = Path.Combine(rootDirectory, exeName + ".exe");
                            Logger.LogDebug("onAppUpdate - rootStubPath " + rootStubPath);

                            if (!FileHelper.FileExists(rootStubPath))
                            {
                                var updateVersionFolder = Path.Combine(rootDirectory, "app-" + v.Major + "." + v.Minor + "." + v.Build);
                                Logger.LogDebug("onAppUpdate - updateVersionFolder " + updateVersionFolder);
                                if (FileHelper.DirectoryExists(updateVersionFolder))
                                {
                                    // When found, <exe>_ExecutionStub.exe is moved, not copied,
                                    // into the root under the plain exe name; a stub already in
                                    // the root is never replaced.
                                    var updateStubPath = Path.Combine(updateVersionFolder, exeName + "_ExecutionStub.exe");
                                    Logger.LogDebug("onAppUpdate - updateStubPath " + updateStubPath);
                                    if (FileHelper.FileExists(updateStubPath))
                                    {
                                        Logger.LogDebug("onAppUpdate - move from " + updateStubPath + " to " + rootStubPath);
                                        File.Move(updateStubPath, rootStubPath);
                                    }
                                    else
                                    {
                                        Logger.LogDebug("onAppUpdate - updateStubPath does not exist");
                                    }
                                }
                                else
                                {
                                    Logger.LogDebug("onAppUpdate - updateVersionFolder does not exist");
                                }
                            }
                            else
                            {
                                Logger.LogDebug("onAppUpdate - rootStubPath does not exist");
                            }
                        },
                        onAppUninstall:
                        v =>
                        {
                            // SourceTree NOTE: delete our user data if it exists when uninstalled, though
                            // the only reliable way to detect this is after the uninstalled has finished and left this directory
                            // If we have this directory then we were installed locally.
                            // This has to stay synchornous otherwise we may not be able to clean up any
                            // code references to the remnant files/folders for deleting, this has to run before those self registration
                            // methods are called, or we end up with target process exceptions in Squirrel, maybe twice per update/uninstal
                            try
                            {
                                // Deletes the roaming user data folder and stored credentials. The
                                // credentials are purged even when the delete throws.
                                var folder = new DirectoryInfo(this.RoamingSourceTreeDataFolder);
                                try
                                {
                                    folder.Delete(true);
                                }
                                finally
                                {
                                    VaultClient.PurgeCredentials("sourcetree");
                                }
                            }
                            catch (Exception)
                            {
                                // This may no longer exist
                            }

                            // SourceTree NOTE: delete our side effects
                            try
                            {
                                // Runs even when the data cleanup above fails, because that block
                                // swallows its own exceptions; a failure removing the shortcut
                                // skips the registry cleanup.
                                mgr.RemoveShortcutForThisExe();
                                Logger.LogDebug("onAppUninstall - Removing context menu items from registry");
                                RemoveContextMenuItems();
                            }
                            catch (Exception)
                            {
                                // This may no longer exist
                            }
                        });
                }
                Logger.LogDebug("finish EnsureSquirrelExecutionStubIsCopied");
            }
            catch (Exception e)
            {
                // Errors from creating the manager, or thrown out of a callback such as the stub
                // move, end here and are only logged.
                var message = "An error occurred while trying to copy the execution stub.";
                Logger.LogError(e, message, e);
            }
        }

        /// <summary>
        /// Static, so it runs without an instance. Each key opens writable under the current user;
        /// a missing shell key yields null and is skipped, and DeleteSubKeyTree with false does not
        /// throw when the app's subkey is absent, so repeated calls do nothing.
        /// </summary>
        public static void RemoveContextMenuItems()
        {
            List<string> registryPaths = new List<string>();
            registryPaths.Add(DirectoryShellRegistryPath);
            registryPaths.Add(DirectoryShellRegistryPath2);
            foreach (string registryPath in registryPaths)
            {
                using (RegistryKey shellKey = Registry.CurrentUser.OpenSubKey(registryPath, true))
                {
                    shellKey?.DeleteSubKeyTree("Sourcetree", false);
                }
            }
        }
    }
}
