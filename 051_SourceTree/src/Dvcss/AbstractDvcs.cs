using Microsoft.Extensions.Logging;

using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Excceptions;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SourceTree.Dvcss
{
    /// <summary>
    /// Base for each version-control tool: finding, validating, recording and enabling an
    /// installation, plus URL screening.
    /// </summary>
    public abstract class AbstractDvcs : IDvcs, IInstallable
    {
        /// <summary>
        /// All files in the repo that should be monitored for changes
        /// </summary>
        /// <value>
        /// The interesting paths.
        /// </value>
        public abstract IEnumerable<string> InterestingPaths { get; }

        /// <summary>
        /// Returns the short-form label of this class, such as "Git" or "Hg".
        /// We use this because the full name might be too long.
        /// </summary>
        public abstract string Acronym { get; }

        /// <summary>
        /// Gets the full human-readable name of this class, such as
        /// "Git" or "Mercurial".
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the name of the executable, without the entire path
        /// </summary>
        public abstract string ExeName { get; }

        /// <summary>
        /// Gets the RepoType that this class represents
        /// </summary>
        public abstract RepoType RepoType { get; }

        /// <summary>
        /// Gets the current DVCS installation configuration.
        /// </summary>
        /// <value>
        /// The current installation configuration.
        /// </value>
        public IDvcsInstallationConfiguration CurrentInstallationConfiguration { get; protected set; }

        public IEnumerable<IDvcsVersionConfiguration> AvailableConfigurations { get; }

        #region IDvcs

        public abstract string GetVersionNumber(string exePath);
        public abstract string GetVersionString(string exePath);

        public abstract IRepoHandler GetHandler();

        /// <summary>
        /// If you add a dependency on another module - call DependencyService.Get<ICommandRunner>().CheckAvailability("yourDependency")
        /// in this code to detect the dependent module is installed. Use Patterns.Command.CommandRunner.CommandRunner to add to your dependency
        /// test.
        /// </summary>
        public abstract void DetermineAvailability();

        public abstract void Install();

        /// <summary>
        /// Needs both the enabled flag and a resolved configuration; an enabled tool with no
        /// installation found is not available.
        /// </summary>
        public bool IsAvailable => IsEnabled && (CurrentInstallationConfiguration != null);

        /// <summary>
        /// Determine the location of the installation and update settings view model.
        /// </summary>
        public bool EnableExistingInstallation()
        {
            return EnableExistingInstallation(false);
        }

        /// <summary>
        /// Determine the location of the installation and update settings view model.
        /// </summary>
        public bool EnableExistingInstallation(bool promptUserToBrowse)
        {
            if (EnableEmbeddedInstallation())
            {
                Enable();
                return true;
            }

            if (EnableDefaultSystemInstallation(promptUserToBrowse))
            {
                Enable();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables the installation by first checking an embedded installation, and then system installation
        /// </summary>
        public abstract bool EnableEmbeddedInstallation();

        /// <summary>
        /// Determine the location of the system installation and update settings view model.
        /// </summary>
        public bool EnableDefaultSystemInstallation()
        {
            return EnableDefaultSystemInstallation(false);
        }

        /// <summary>
        /// Enables the default system installation, which first checks our configuration,
        /// and then searches the system for a system installation 
        /// </summary>
        /// <returns><c>true</c>, if default system installation was enabled, <c>false</c> otherwise.</returns>
        public abstract bool EnableDefaultSystemInstallation(bool promptUserToBrowse);

        public abstract string EmbeddedInstallationPath { get; }

        public abstract bool IsEnabled { get; }

        /// <summary>
        /// Validates the current system configuration.
        /// </summary>
        /// <returns><c>true</c>, if current system configuration was validated, <c>false</c> otherwise.</returns>
        /// <param name="installedTypeSettingName">Installed type setting name.</param>
        /// <param name="systemPathSettingName">System path setting name.</param>
        public bool ValidateCurrentSystemConfiguration(string installedTypeSettingName, string systemPathSettingName)
        {
            if (ToolLocation.System == ConfigurationManager.GetSettingValue<ToolLocation>(installedTypeSettingName, ToolLocation.System))
            {
                // An empty saved path fails the directory check and yields null, which is then
                // treated as invalid.
                var installationConfiguration = GetInstallationConfigurationFromFolder(ConfigurationManager.GetSettingValue<string>(systemPathSettingName, string.Empty));

                // On success this also rewrites the same settings and installs missing extensions,
                // so validating has side effects.
                if (InstallationIsEnabled(installationConfiguration,
                                                                 installedTypeSettingName,
                                                                 ToolLocation.System,
                                                                 systemPathSettingName))
                {
                    Logger.LogDebug($"Existing System Settings {installedTypeSettingName} and {systemPathSettingName} are valid");
                    return true;
                }
            }

            // The Embedded branch returns false like the invalid case; it differs only in the log
            // message.
            if (ToolLocation.Embedded ==
                ConfigurationManager.GetSettingValue<ToolLocation>(installedTypeSettingName, ToolLocation.System))
            {
                Logger.LogDebug($"No Existing System Settings {installedTypeSettingName} and {systemPathSettingName}");
                return false;
            }

            Logger.LogDebug(
                $"Existing System Settings {installedTypeSettingName} and {systemPathSettingName} are invalid.");

            return false;
        }

        /// <summary>
        /// Only the first compatible configuration for the exe found is returned; a null or missing
        /// path yields null.
        /// </summary>
        public IDvcsInstallationConfiguration FindInstallationViaFolderSearch(bool promptUserToBrowse, string pathHint)
        {
            // 1 - Program Files
            var exeFilePath = ApplicationManager.FindApplicationSearchProgramFiles(ExeName, pathHint, promptUserToBrowse, false);
            Logger.LogDebug("Found exe at [{0}]", exeFilePath);
            var installationPath = GetInstallationConfigurationFromExe(exeFilePath);
            return installationPath;
        }

        /// <summary>
        /// Runs "where" ("which" off Windows) from the temp folder so the result does not depend on the current
        /// directory; only the first line of output is used, so the first PATH match wins.
        /// </summary>
        public IDvcsInstallationConfiguration FindInstallationViaPathEnvVar()
        {
            var arguments = new List<string> { ExeName };
            var process = RepoProcessFactory.CreateRepoProcess(OperatingSystem.IsWindows() ? "where" : "which", Path.GetTempPath(), arguments, new StringDictionary(), "FindInstallationViaPathEnvVar");
            try
            {
                process.Run(ProcessPriorityClass.Normal);
                if (process.Success)
                {
                    var exePath = process.Output.FirstLine(false);
                    Logger.LogDebug("process output [{0}]", process.Output);
                    var installationPath = GetInstallationConfigurationFromExe(exePath);
                    return installationPath;
                }
                // Launch failures and a non-zero exit both end in null, so callers cannot tell
                // them apart.
                Logger.LogWarning("process failed [{0}]", process.ErrorOutput);
            }
            catch (Exception e)
            {
                Logger.LogDebug("FindInstallationViaFolderSearch failed", e);
            }
            return null;
        }

        public abstract bool IsEmbeddedVersionInstalled();

        /// <summary>
        /// Paths the is dvcs instance.
        /// </summary>
        /// <returns><c>true</c>, if is dvcs instance was paths, <c>false</c> otherwise.</returns>
        /// <param name="path">Path.</param>
        public abstract bool PathRepresentsDvcsInstance(string path);

        public abstract bool InstallationExeIsSupported(string exePath);

        /// <summary>
        /// Installations the path.
        /// </summary>
        /// <returns>The path.</returns>
        /// <param name="dvcs">Dvcs.</param>
        public string GetInstallationPath(IDvcs dvcs)
        {
            // The dvcs argument is ignored; the embedded path is always returned.
            return EmbeddedInstallationPath;
        }

        public string InstallationPath => EmbeddedInstallationPath;

        public IDvcsVersionConfiguration DefaultEmbeddedVersion { get; }

        /// <summary>
        /// Gets the download URL.
        /// </summary>
        /// <returns>The download URL.</returns>
        public Uri GetDownloadUrl()
        {
            // A pinned default embedded version wins; otherwise the configuration with the highest
            // CompatibilityVersion is used, for example 2.30 over 2.19.
            if (DefaultEmbeddedVersion != null)
            {
                Logger.LogDebug("Returning default embedded version download URL [{0}]", DefaultEmbeddedVersion.DownloadUrl);
                return DefaultEmbeddedVersion.DownloadUrl;
            }

            var latestVersion = AvailableConfigurations.OrderByDescending(c => c.CompatibilityVersion)
                                                       .FirstOrDefault();

            // Null when there is no default and no available configurations.
            return latestVersion?.DownloadUrl;
        }

        /// <summary>
        /// Completes the installation by enabling an existing installation
        /// </summary>
        /// <param name="promptUser">Prompt user for location</param>
        public void CompleteInstallation(bool promptUser)
        {
            EnableExistingInstallation(promptUser);
        }

        #endregion

        #region DVCSSetting

        /// <summary>
        /// Installs the embedded version.
        /// </summary>
        public bool DownloadAndInstallEmbeddedVersion()
        {
            // A stale archive is removed first so the download starts fresh; a failed delete is
            // swallowed and the download still goes ahead.
            try
            {
                if (FileHelper.FileExists(PortableArchivePath))
                {
                    FileHelper.DeleteFile(PortableArchivePath, DeleteOptions.RDWHidden);
                }
            }
            catch (Exception)
            {
            }

            var result = DownloadManager.DownloadFile(GetDownloadUrl(), PortableArchivePath, EmbeddedInstallationPath);
            return result;
        }

        /// <summary>
        /// A failed extension is logged and skipped, so one bad extension does not stop the rest or
        /// fail the caller.
        /// </summary>
        protected void DownloadAndInstallExtensions()
        {
            foreach (var extension in DvcsExtensions)
            {
                if (!extension.IsInstalled(this))
                {
                    var result = extension.DownloadAndInstall(this);
                    if (!result)
                    {
                        Logger.LogError("Unable to install [{0}]", extension.Name);
                    }
                }
            }

        }

        /// <summary>
        /// Installations the is enabled.
        /// </summary>
        /// <returns><c>true</c>, if is enabled was installationed, <c>false</c> otherwise.</returns>
        /// <param name="dvcsInstallationConfiguration">Dvcs installation configuration.</param>
        /// <param name="settingNameInstallType">Setting name install type.</param>
        /// <param name="toolLocation">Tool location.</param>
        /// <param name="settingNameSystemPath">Setting name system path.</param>
        public bool InstallationIsEnabled(IDvcsInstallationConfiguration dvcsInstallationConfiguration, string settingNameInstallType, ToolLocation toolLocation, string settingNameSystemPath)
        {
            if (dvcsInstallationConfiguration == null)
            {
                Logger.LogError(
                    $"Unable to enable installation at {toolLocation}/{settingNameSystemPath} configuration is null");
                return false;
            }

            CurrentInstallationConfiguration = dvcsInstallationConfiguration;
            ConfigurationManager.SetSettingValue<int>(settingNameInstallType, (int)toolLocation);
            ConfigurationManager.SetSettingValue(settingNameSystemPath, dvcsInstallationConfiguration.HomePath);
            ConfigurationManager.SaveSettings();

            // Runs after the settings are saved, so a slow or failed extension download never
            // leaves the install location unrecorded.
            DownloadAndInstallExtensions();
            return true;
        }

        public IDvcsInstallationConfiguration GetInstallationConfigurationFromFolder(string folderPath)
        {
            return GetInstallationConfigurationsFromFolder(folderPath).FirstOrDefault();
        }

        /// <summary>
        /// Empty rather than null when the folder is missing or nothing matches, so callers can use
        /// FirstOrDefault safely.
        /// </summary>
        public IEnumerable<IDvcsInstallationConfiguration> GetInstallationConfigurationsFromFolder(string folderPath)
        {
            if (!FileHelper.DirectoryExists(folderPath))
            {
                Logger.LogDebug("Can't find directory at path [{0}]", folderPath);
                return new List<IDvcsInstallationConfiguration>();
            }

            // Each configuration is checked against its own exe path inside the folder; the
            // version is only queried where that exe exists.
            var compatibleVersions = AvailableConfigurations.Where(ac => FileHelper.FileExists(Path.Combine(folderPath, ac.ExePath)) && ac.IsCompatible(GetVersionString(Path.Combine(folderPath, ac.ExePath)))).ToArray();

            if (!compatibleVersions.Any())
            {
                return new List<IDvcsInstallationConfiguration>();
            }

            var homePath = GetHomePath(folderPath);

            // Lazily evaluated: GetVersionNumber runs again each time the result is enumerated.
            return compatibleVersions.Select(versionConfiguration => new DvcsInstallationConfiguration(homePath, GetVersionNumber(Path.Combine(homePath, versionConfiguration.ExePath)), versionConfiguration));
        }

        public IDvcsInstallationConfiguration GetInstallationConfigurationFromExe(string exePath)
        {
            return GetInstallationConfigurationsFromExe(exePath).FirstOrDefault();
        }

        /// <summary>
        /// The file name must equal ExeName exactly, case included, so a differently cased name is
        /// rejected.
        /// </summary>
        public IEnumerable<IDvcsInstallationConfiguration> GetInstallationConfigurationsFromExe(string exePath)
        {
            if (!FileHelper.FileExists(exePath))
            {
                Logger.LogDebug("Can't find file at exe path [{0}]", exePath);
                return new List<IDvcsInstallationConfiguration>();
            }

            if (!ExeName.Equals(FileHelper.GetFileName(exePath)))
            {
                Logger.LogDebug("Can't find file called {0} in exe path [{1}]", ExeName, exePath);
                return new List<IDvcsInstallationConfiguration>();
            }

            // The version is read once and shared by every matching configuration.
            var reportedVersion = GetVersionString(exePath);

            var compatibleVersions = AvailableConfigurations.Where(c => c.IsCompatible(reportedVersion)).ToArray();

            if (!compatibleVersions.Any())
            {
                return new List<IDvcsInstallationConfiguration>();
            }

            var homePath = GetHomePath(exePath);

            return compatibleVersions.Select(versionConfiguration => new DvcsInstallationConfiguration(homePath, reportedVersion, versionConfiguration));
        }

        public IDvcsInstallationConfiguration FindInstallationEmbedded()
        {
            return GetInstallationConfigurationFromFolder(EmbeddedInstallationPath);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Switcs to the embedded sourceTree version
        /// </summary>
        /// <returns><c>true</c>, if to embedded DVCS was switched, <c>false</c> otherwise.</returns>
        public bool SwitchToEmbeddedVersion()
        {
            var repoHandler = GetHandler();

            // Without a handler there is nothing to switch, so the tool is disabled outright.
            if (repoHandler == null)
            {
                Disable();
                return false;
            }

            var currentSetting = repoHandler.WhichOne;

            repoHandler.WhichOne = ToolLocation.Embedded;

            if (EnableExistingInstallation() && repoHandler.CheckCalling())
            {
                ConfigurationManager.SaveSettings();
                return true;
            }

            repoHandler.WhichOne = currentSetting;
            EnableExistingInstallation();
            return false;
        }

        #endregion

        /// <summary>
        /// Every service except the configurations and extensions is required; a missing extensions
        /// list becomes empty so the extension loop never sees null.
        /// </summary>
        protected AbstractDvcs(
            IInteractionsManager interactionsManager,
            IWebManager webManager,
            IDispatcher dispatcher,
            IConfigurationManager configurationManager,
            IFailureHandler failureHandler,
            IRepoProcessFactory repoProcessFactory,
            IApplicationManager applicationManager,
            IDownloadManager downloadManager,
            INotificationsManager notificationsManager,
            ISecretManager secretManager,
            IEnumerable<IDvcsVersionConfiguration> availableConfigurations,
            IDvcsVersionConfiguration defaultEmbeddedVersion,
            IEnumerable<IDvcsExtension> extensions,
            IDvcsFlagNotificationsManager dvcsFlagNotificationsManager)
        {
            Require.ArgumentNotNull(() => interactionsManager);
            InteractionsManager = interactionsManager;
            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;
            Require.ArgumentNotNull(() => dispatcher);
            Dispatcher = dispatcher;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => failureHandler);
            FailureHandler = failureHandler;
            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;
            Require.ArgumentNotNull(() => applicationManager);
            ApplicationManager = applicationManager;
            Require.ArgumentNotNull(() => downloadManager);
            DownloadManager = downloadManager;
            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;
            Require.ArgumentNotNull(() => secretManager);
            SecretManager = secretManager;
            DvcsFlagNotificationsManager = dvcsFlagNotificationsManager ?? throw new ArgumentNullException(nameof(dvcsFlagNotificationsManager));
            AvailableConfigurations = availableConfigurations;
            DefaultEmbeddedVersion = defaultEmbeddedVersion;
            DvcsExtensions = extensions ?? new List<IDvcsExtension>();
        }

        /// <summary>
        /// Leaves all services null; members that use them fail until a subclass assigns them.
        /// </summary>
        protected AbstractDvcs()
        {
        }

        /// <summary>
        /// Any compatible configuration for the exe counts as supported.
        /// </summary>
        protected bool IsVersionSupported(string path)
        {
            var installationConfiguration = GetInstallationConfigurationFromExe(path);

            if (installationConfiguration == null)
            {
                Logger.LogDebug("Unable to find installation configuratiuon for [{0}]", path);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Enables the embedded installation.
        /// </summary>
        /// <returns><c>true</c>, if embedded installation was enabled, <c>false</c> otherwise.</returns>
        /// <param name="settingNameInstallType">Setting name install type.</param>
        /// <param name="settingNameSystemPath">Setting name system path.</param>
        protected bool EnableEmbeddedInstallation(string settingNameInstallType, string settingNameSystemPath)
        {
            // Only an explicit System setting blocks the embedded copy; Undefined is the default
            // here, so a fresh install tries embedded.
            if (ToolLocation.System == ConfigurationManager.GetSettingValue<ToolLocation>(settingNameInstallType, ToolLocation.Detect))
            {
                Logger.LogDebug("Unable to enable embedded installation. System installation is selected.");
                return false;
            }

            var installationConfiguration = FindInstallationEmbedded();
            if (installationConfiguration == null)
            {
                Logger.LogDebug("Unable to enable embedded DVCS. Could not find embedded DVCS installation.");
                return false;
            }

            if (InstallationIsEnabled(installationConfiguration, settingNameInstallType, ToolLocation.Embedded, settingNameSystemPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables the installation defined in PATH env variable.
        /// </summary>
        /// <returns><c>true</c>, if default system installation was enabled, <c>false</c> otherwise.</returns>
        /// <param name="settingNameInstallType">Setting name install type.</param>
        /// <param name="settingNameSystemPath">Setting name system path.</param>
        protected bool EnableInstallationFromPathEnvVar(string exeName, string settingNameInstallType, string settingNameSystemPath)
        {
            var installationConfiguration = FindInstallationViaPathEnvVar();

            if (installationConfiguration == null)
            {
                Logger.LogDebug("Unable to enable DVCS via PATH env var. Could not find DVCS installation.");
                return false;
            }

            if (InstallationIsEnabled(installationConfiguration, settingNameInstallType, ToolLocation.System, settingNameSystemPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables the installation using a system search in default location across drives.
        /// </summary>
        /// <returns><c>true</c>, if default system installation was enabled, <c>false</c> otherwise.</returns>
        /// <param name="promptUserToBrowse">If set to <c>true</c> prompt user to browse.</param>
        /// <param name="exeName">Exe name.</param>
        /// <param name="settingNameInstallType">Setting name install type.</param>
        /// <param name="settingNameSystemPath">Setting name system path.</param>
        protected bool EnableInstallationFromSearchPath(bool promptUserToBrowse, string exeName, string pathHint, string settingNameInstallType, string settingNameSystemPath)
        {
            var installationConfiguration = FindInstallationViaFolderSearch(promptUserToBrowse, pathHint);

            if (installationConfiguration == null)
            {
                Logger.LogDebug("Unable to enable DVCS via Search [{0},{1},{2}]. Could not find DVCS installation.", promptUserToBrowse, exeName, pathHint);
                return false;
            }

            if (InstallationIsEnabled(installationConfiguration, settingNameInstallType, ToolLocation.System, settingNameSystemPath))
            {
                return true;
            }
            return false;
        }

        public IEnumerable<IDvcsExtension> DvcsExtensions { get; }

        public IInteractionsManager InteractionsManager { get; }
        public IWebManager WebManager { get; }
        public IDispatcher Dispatcher { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IFailureHandler FailureHandler { get; }
        public IRepoProcessFactory RepoProcessFactory { get; }
        public IApplicationManager ApplicationManager { get; }
        public IDownloadManager DownloadManager { get; }
        public INotificationsManager NotificationsManager { get; }
        public ISecretManager SecretManager { get; }
        public IDvcsFlagNotificationsManager DvcsFlagNotificationsManager { get; }

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractDvcs));

        /// <summary>
        /// Characters and percent-encoded forms that can inject a proxy command or shell syntax
        /// into an ssh URL; each symbol is listed both raw and encoded.
        /// </summary>
        private static readonly string[] FilterStringsConstants =
        {
            "oproxycommand",
            "proxycmd",
            "|",
            "%7c",
            "\"",
            "%22",
            ">",
            "%3e",
            "<",
            "%3c",
            "&",
            "%26",
            ";",
            "%3b",
            "ssh://-",
            "ssh://%2d",
            "\\",
            "%5c",
            "%0a",
        };

        // Security issues related to CVE-2017-1000117
        protected static bool PassesSecurityFilter201708(string path, out string message)
        {
            // File Protocol and UNC paths are *never* going to be safe, so immediately reject urls that start with them
            var lowerPath = path.ToLower();
            if (lowerPath.StartsWith("file:") || lowerPath.StartsWith(@"\\") || lowerPath.StartsWith("//"))
            {
                Logger.LogDebug($"Path [{path}] is unsafe: file and UNC paths are not supported");
                message = Localisation.Messages.DvcsUrlFormatNotSupported;
                return false;
            }

            // Username validation occurs during the sanitisation step that occurs after this function
            // https://github.com/git/git/blob/96ce6ab28104d04568ab54f793d8cb3a0184ed7c/connect.c#L889-L913

            // We only *need* to test urls with the ssh protocol as that is the protocol being targeted by this
            // vulnerability.
            if (lowerPath.Contains("ssh://") && FilterStringsConstants.Any(filter => lowerPath.Contains(filter)))
            {
                Logger.LogDebug($"Path [{path}] is unsafe");
                message = Localisation.Messages.DvcsUrlProxyCommandNotSupported;
                return false;
            }
            
            // Check the url for double quotes and newlines
            if (lowerPath.Contains('"') || lowerPath.Contains("%0a"))
            {
                Logger.LogDebug($"Path [{path}] is unsafe");
                message = Localisation.Messages.DvcsUrlProxyCommandNotSupported;
                return false;
            }

            // Repeatedly decode url looking for any double quotes that we missed above.
            var decoded = DecodeUrlString(lowerPath);

            // Remove any double quotes that are still there.
            var noQuotesUrl = StripDoubleQuotes(decoded);

            // Finally check for any dangerous switches. This is almost certainly overkill, since we sanitise the host.
            // https://github.com/git/git/blob/96ce6ab28104d04568ab54f793d8cb3a0184ed7c/connect.c#L1035-L1045
            if (noQuotesUrl?.Contains("--config") ?? false)
            {
                Logger.LogDebug($"Path [{path}] is unsafe");
                message = Localisation.Messages.DvcsUrlProxyCommandNotSupported;
                return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// Stops once a pass changes nothing, so it always ends; each pass decodes one layer.
        /// </summary>
        private static string DecodeUrlString(string url)
        {
            string decodedUrl;

            while ((decodedUrl = Uri.UnescapeDataString(url)) != url)
            {
                url = decodedUrl;
            }

            return decodedUrl;
        }

        private static string StripDoubleQuotes(string url)
        {
            return url?.Replace("\"", string.Empty);
        }

        protected abstract string GetHomePath(string exePath);

        public abstract bool IsEmbeddedEnabled { get; }
        public abstract bool IsSystemEnabled { get; }
        public abstract ToolLocation EnabledToolLocation { get; }

        public abstract string IgnoreFilename { get; }
        public abstract bool DownloadIsEnabled { get; }
        public abstract bool PathIsSafe(string path, out string message);

        public abstract string NormalizeSystemPath(string fullpath, string exeName);
        public abstract string SubRepoMenuHeader { get; }
        public abstract string SubRepoTitle { get; }
        public abstract string SubRepoAlreadyExistMessage { get; }

        public abstract string SidebarSubmodulesCaption { get; }
        public abstract string SubRepoProcessSummaryText { get; }

        public abstract void Enable();
        public abstract void Disable();

        public abstract string PortableArchivePath { get; }

        public abstract void CheckVersion();

        public abstract string SupplementalToolsPath();
    }
}
