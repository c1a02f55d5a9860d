/*
 * Describes Git to the rest of the application and is exported through MEF as IDvcs, as the "git"
 * IDvcs and as IGit: its names, executable, repository paths of interest and handler.
 * DetermineAvailability is the entry path. When Git support is enabled, it tries an existing
 * installation and, failing that, runs Install's dialog loop; it then migrates a legacy
 * push-default setting. All state lives in configuration settings: EnableGitSupport, GitWhichOne
 * (a ToolLocation stored as an int) and GitSystemPath. GetHandler returns null until an
 * installation configuration exists, and Install uses that as its "Git not found" test. The class
 * also screens clone paths and reads Git versions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;


using System.Collections.Specialized;


using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repo;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;

using Microsoft.Extensions.Logging;

using WeeGems;

namespace SourceTree.Dvcss
{
    [Export(typeof (IDvcs))]
    [Export("git", typeof (IDvcs))]
    [Export(typeof (IGit))]
    public class Git : AbstractDvcs, IGit
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(Git));
        public const string CanonicalName = "Git";
        public const string CanonicalAcronym = "git";
        /// <summary>
        /// On Windows the name carries the .exe suffix; elsewhere the bare name is used.
        /// </summary>
        public static readonly string Executable = OperatingSystem.IsWindows() ? "git.exe" : "git";
        public const string InstalledTypeSettingName = "GitWhichOne";
        public const string SystemPathSettingName = "GitSystemPath";

        /// <summary>
        /// Names of repository metadata files and folders, 13 entries, returned unchanged by
        /// InterestingPaths.
        /// </summary>
        public static readonly IEnumerable<string> PathsOfInterest =
            new List<string>
            {
                "index",
                "HEAD",
                "FETCH_HEAD",
                "branches",
                "objects",
                "refs",
                "refs/tags",
                "refs/heads",
                "refs/remotes",
                "logs",
                "config",
                "MERGE_HEAD",
                "modules"
            };

        #region constructors

        /// <summary>
        /// Default MEF imports constructor
        /// </summary>
        [ImportingConstructor]
        public Git(
            IInteractionsManager interactionsManager,
            IWebManager webManager,
            IDispatcher dispatcher,
            IConfigurationManager configurationManager,
            IFailureHandler failureHandler,
            IRepoProcessFactory repoProcessFactory,
            IApplicationManager applicationManager,
            IDownloadManager downloadManager,
            INotificationsManager notificationsManager,
            [Import("windowscredentialmanager", typeof (ISecretManager))] ISecretManager secretManager,
            [ImportMany] IEnumerable<IGitVersionConfiguration> availableConfigurations,
            [Import("DefaultEmbeddedVersion", typeof (IGitVersionConfiguration), AllowDefault = true)] IGitVersionConfiguration
                defaultEmbeddedVersionConfiguration,
            [ImportMany] IEnumerable<IGitExtension> extensions,
            IDvcsFlagNotificationsManager dvcsFlagNotificationsManager)
            : base(interactionsManager,
                webManager,
                dispatcher,
                configurationManager,
                failureHandler,
                repoProcessFactory,
                applicationManager,
                downloadManager,
                notificationsManager,
                secretManager,
                availableConfigurations,
                defaultEmbeddedVersionConfiguration,
                extensions, dvcsFlagNotificationsManager)
        {
        }

        /// <summary>
        /// Used only by Config below; it passes no services to the base constructor.
        /// </summary>
        private Git()
        {
        }

        #endregion constructors

        /// <summary>
        /// The Git instance to expose for debugging purposes
        /// </summary>
        public static Git Config => new Git();

        public override string PortableArchivePath
        {
            get { return ConfigurationManager.ApplicationDataFolder.CombinePath("PortableGit.7z"); }
        }

        public override IEnumerable<string> InterestingPaths => PathsOfInterest;
        public override string Acronym
        {
            // Lower-casing CanonicalName yields "git", the same text as CanonicalAcronym.
            get { return CanonicalName.ToLower(); }
        }

        public override string Name
        {
            get { return CanonicalName; }
        }

        public override string ExeName
        {
            get { return Executable; }
        }

        public override RepoType RepoType
        {
            get { return RepoType.Git; }
        }

        public override void DetermineAvailability()
        {
            if (!IsEnabled)
            {
                // if not enabled then there is no need to check
                return;
            }

            // When no existing installation can be enabled, Install shows its dialog loop, and
            // that loop may switch Git support off.
            if (!EnableExistingInstallation())
            {
                Install();
            }

            // Checked again because the "don't install" choice in Install stores EnableGitSupport
            // as false.
            if (!IsEnabled)
            {
                return;
            }

            // The value "deprecated" is the sentinel for nothing to migrate. A stored value such
            // as "current" is converted to an option and written, then the sentinel is saved back
            // so the migration runs only once.
            var pushDefaultSetting = ConfigurationManager.GetSettingValue<string>("GitPushDefault", "deprecated");
            if (!string.Equals(pushDefaultSetting, "deprecated"))
            {
                // we have a _previous_ setting, migrate this into a _global_ config option (if not already set) and remove the old setting
                var handler = (RepoHandlerGit) GetHandler();
                var option = handler.ConvertPushBranchStringToOption(pushDefaultSetting);
                handler.SetPushBranchDefaultOption(null, option);

                // now clean-up the old setting
                ConfigurationManager.SetSettingValue("GitPushDefault", "deprecated");
                ConfigurationManager.SaveSettings();
            }
        }




        /// <summary>
        /// Builds a new RepoHandlerGit on every call and returns null while
        /// CurrentInstallationConfiguration is unset.
        /// </summary>
        public override IRepoHandler GetHandler()
        {
            if (CurrentInstallationConfiguration == null)
            {
                Logger.LogDebug("Requested Handler but no configuration setup.");
                return null;
            }

            return new RepoHandlerGit(this,
                InteractionsManager,
                WebManager,
                Dispatcher,
                ConfigurationManager,
                RepoProcessFactory,
                FailureHandler,
                this.ApplicationManager,
                NotificationsManager,
                DownloadManager,
                DvcsExtensions,
                SecretManager,
                DvcsFlagNotificationsManager);
        }

        public override void Install()
        {
            var handler = GetHandler();
            if (handler != null)
            {
                // we're actually ok
                return;
            }

            // The dialog repeats until a chosen action sets ok. Dismissing it without a button, or
            // a failed download, leaves ok false and shows it again.
            var ok = false;
            while (!ok)
            {
                // Rebuilt on each pass, so the download choice follows the current
                // GitAllowDownloadOfInstaller setting. Keys and Values enumerate in matching
                // order, so a button index maps back to its action.
                var choices = new Dictionary<string, Action>();

                if (DownloadIsEnabled)
                {
                    choices.Add(SourceTree.Localisation.Messages.GitNotFoundDownload, () =>
                    {
                        // On success the choice is persisted as ToolLocation.Embedded before
                        // EnableExistingInstallation is retried, and ok then takes that retry's
                        // result.
                        ok = DownloadAndInstallEmbeddedVersion();

                        if (ok)
                        {
                            // Update settings
                            ConfigurationManager.SetSettingValue(InstalledTypeSettingName, (int) ToolLocation.Embedded);
                            ConfigurationManager.SaveSettings();
                            ok = EnableExistingInstallation();
                        }
                        else
                        {
                            NotificationsManager.ShowNotificationDialog(SourceTree.Localisation.Messages
                                .DownloadFailedOrAbortedTitle,
                                SourceTree.Localisation.Messages.DownloadFailedOrAbortedMsg);
                        }
                    });
                }


                choices.Add(SourceTree.Localisation.Messages.GitNotFoundSpecifyLocation, () =>
                {
                    ok = EnableExistingInstallation(true);
                });
                choices.Add(SourceTree.Localisation.Messages.GitNotFoundCheckAgain, () =>
                {
                    ok = EnableExistingInstallation();
                });
                // The only choice that ends the loop without a working installation: it disables
                // Git support and saves, which DetermineAvailability then sees through IsEnabled.
                choices.Add(SourceTree.Localisation.Messages.GitNotFoundDontInstall, () =>
                {
                    ok = true;
                    ConfigurationManager.SetSettingValue("EnableGitSupport", false);
                    ConfigurationManager.SaveSettings();
                });


                var res = NotificationsManager.ShowCommandLinkDialogResult(
                    SourceTree.Localisation.Messages.GitNotFoundTitle,
                    SourceTree.Localisation.Messages.GitNotFoundMsg,
                    null,
                    choices.Keys.ToArray());

                // CustomButtonResult is treated as a zero-based index into the keys passed to the
                // dialog. A null or out-of-range value runs no action.
                if (res.CustomButtonResult != null)
                {
                    var idx = res.CustomButtonResult.Value;
                    if (idx >= 0 && idx < choices.Values.Count)
                    {
                        var performAction = choices.Values.ToArray()[idx];
                        performAction?.Invoke();
                    }
                }
            }
        }
        public override string EmbeddedInstallationPath
        {
            get { return ConfigurationManager.ApplicationDataFolder.CombinePath("git_local"); }
        }
        /// <summary>
        /// Defaults to true when EnableGitSupport has never been stored.
        /// </summary>
        public override bool IsEnabled
        {
            get { return ConfigurationManager.GetSettingValue("EnableGitSupport", true); }
        }

        /// <summary>
        /// True whenever the inherited search finds an embedded installation, whichever location is
        /// currently enabled.
        /// </summary>
        public override bool IsEmbeddedVersionInstalled()
        {
            return FindInstallationEmbedded() != null;
        }

        /// <summary>
        /// Unlike the "don't install" choice, Enable and Disable do not call SaveSettings.
        /// </summary>
        public override void Enable()
        {
            ConfigurationManager.SetSettingValue("EnableGitSupport", true);
        }

        public override void Disable()
        {
            ConfigurationManager.SetSettingValue("EnableGitSupport", false);
        }

        public override void CheckVersion()
        {
        }

        public override bool IsEmbeddedEnabled
        {
            get
            {
                // When GitWhichOne is missing, the default -1 is cast;
                // EnableDefaultSystemInstallation also writes -1 as its reset value.
                var whichgit = (ToolLocation) ConfigurationManager.GetSettingValue(InstalledTypeSettingName, -1);
                var result = ToolLocation.Embedded.Equals(whichgit);
                return result;
            }
        }

        public override bool IsSystemEnabled
        {
            get
            {
                var whichgit = (ToolLocation) ConfigurationManager.GetSettingValue(InstalledTypeSettingName, -1);
                var result = ToolLocation.System.Equals(whichgit);
                return result;
            }
        }

        public override ToolLocation EnabledToolLocation
        {
            get { return (ToolLocation) ConfigurationManager.GetSettingValue(InstalledTypeSettingName, -1); }
        }

        public override bool DownloadIsEnabled
        {
            get
            {
                var dlEnabled = ConfigurationManager.GetSettingValue("GitAllowDownloadOfInstaller", true);
                return dlEnabled;
            }
        }

        public override bool PathIsSafe(string path, out string message)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                message = null;
                Logger.LogDebug("Path is null");
                return true;
            }

            if (PathIsDisallowed(path))
            {
                Logger.LogDebug($"Path [{path}] is unsafe");
                message = SourceTree.Localisation.Messages.DvcsUrlFormatNotSupported;
                return false;
            }

            if (!PassesSecurityFilter201708(path, out message))
            {
                Logger.LogDebug($"Path [{path}] is unsafe");
                return false;
            }


            message = null;
            return true;
        }

        private bool PathIsDisallowed(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;

            // Lower-casing and trimming make the checks case-insensitive and ignore surrounding
            // spaces, so " FILE:c:/x" is still caught.
            string lowerPath = path.ToLower().Trim();
            // Two leading separators in any mix, such as two backslashes, two slashes or one of
            // each, mark a network share.
            if (lowerPath.Length >= 2 && ((lowerPath[0] == '/' || lowerPath[0] == '\\') &&
                                          (lowerPath[1] == '/' || lowerPath[1] == '\\')))
            {
                // Network share
                return true;
            }

            // file: is matched only as a prefix, but the ext::, fd:: and testgit:: transport
            // markers are rejected anywhere in the path.
            if (lowerPath.StartsWith("file:") ||
                lowerPath.Contains("ext::") ||
                lowerPath.Contains("fd::")
                || lowerPath.Contains("testgit::"))
            {
                return true;
            }

            return false;
        }

        public override bool PathRepresentsDvcsInstance(string path)
        {
            // A folder counts as a repository only when it holds a .git directory; a .git file
            // does not satisfy DirectoryExists.
            string pathToGitFolder = Path.Combine(path, ".git");
            
            if (FileHelper.DirectoryExists(pathToGitFolder)) {
                return true;
            }

            return false;
        }

        public override bool InstallationExeIsSupported(string exePath)
        {
            // Supported means an installation configuration can be derived from the executable.
            var config = GetInstallationConfigurationFromExe(exePath);

            if (config != null)
            {
                return true;
            }

            return false;
        }

        public override bool EnableEmbeddedInstallation()
        {
            // Passes the Git-specific setting names to the shared base implementation.
            return base.EnableEmbeddedInstallation(InstalledTypeSettingName, SystemPathSettingName);
        }

        /// <summary>
        /// Without prompting, a stored system configuration that still validates wins. Otherwise
        /// both settings are cleared and saved, then PATH is tried, then a search under Git\cmd
        /// with browsing when requested. Each step returns true on its first success.
        /// </summary>
        public override bool EnableDefaultSystemInstallation(bool promptUserToBrowse)
        {
            if (!promptUserToBrowse)
            {
                if (ValidateCurrentSystemConfiguration(InstalledTypeSettingName, SystemPathSettingName))
                {
                    return true;
                }
            }

            // Reset both settings
            ConfigurationManager.SetSettingValue(InstalledTypeSettingName, -1);
            ConfigurationManager.SetSettingValue(SystemPathSettingName, string.Empty);
            ConfigurationManager.SaveSettings();

            if (EnableInstallationFromPathEnvVar(Executable, InstalledTypeSettingName, SystemPathSettingName))
            {
                return true;
            }

            string searchPath = "Git\\cmd";
            if (EnableInstallationFromSearchPath(promptUserToBrowse, Executable, searchPath,
                InstalledTypeSettingName, SystemPathSettingName))
            {
                return true;
            }

            return false;
        }

        public override string GetVersionNumber(string exePath)
        {
            var gitVersionNumber = string.Empty;

            try
            {
                // GitHelper extracts the number from the full version text. Any exception is
                // logged and yields the empty string.
                gitVersionNumber = GitHelper.GetVersionNumber(GetVersionString(exePath));
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to run [{0}]", exePath, ex);
                return gitVersionNumber;
            }

            return gitVersionNumber;
        }

        public override string GetVersionString(string exePath)
        {
            string gitVersion = ApplicationManager.GetVersionFromFile(exePath);
            if (string.IsNullOrEmpty(gitVersion) || gitVersion == "0.0.0.0")
            {
                var workingPath = Path.GetTempPath();
                var args = new List<string> {"--version"};
                var environment = new StringDictionary();

                // We don't want authentication here so we skip it applying
                IRepoProcess process = RepoProcessFactory.CreateRepoProcess(exePath, workingPath, args, environment,
                    "GetVersionString");


                try
                {
                    process.Run(System.Diagnostics.ProcessPriorityClass.Normal);
                    gitVersion = process.Output;
                }
                catch (Exception ex)
                {
                    Logger.LogError("Unable to run [{0}]", exePath, ex);
                }
            }

            return gitVersion;
        }

        /// <summary>
        /// Maps an executable, a bin folder or an install root to the install root. For example,
        /// C:\Git\bin\git.exe and C:\Git\bin both give C:\Git, and a directory holding a bin
        /// subfolder is returned as is. Blank input gives an empty string; anything else gives
        /// null.
        /// </summary>
        public override string NormalizeSystemPath(string fullpath, string exeName)
        {
            string path = null;
            if (string.IsNullOrWhiteSpace(fullpath))
            {
                path = string.Empty;
            }
            else if (fullpath.EndsWith(exeName, StringComparison.InvariantCultureIgnoreCase))
            {
                path = FileHelper.GetDirectoryName(fullpath); // remove executable from path, e.g. strip ~\bin\git.exe
                // The second GetDirectoryName drops whichever folder held the executable, so
                // C:\Git\cmd\git.exe also gives C:\Git.
                path = FileHelper.GetDirectoryName(path); // remove 'bin'
            }
            else if (fullpath.EndsWith("bin", StringComparison.InvariantCultureIgnoreCase))
            {
                path = FileHelper.GetDirectoryName(fullpath); // remove 'bin', e.g. strip ~\bin
            }
            else if (FileHelper.DirectoryExists(fullpath))
            {
                //has a bin?
                if (Directory.GetDirectories(fullpath, "bin").Any())
                {
                    path = fullpath;
                }
            }

            return path;
        }

        protected override string GetHomePath(string path)
        {
            return GitHelper.GetGitHomePath(path);
        }

        public override string SupplementalToolsPath()
        {
            // Creates git_extras under the application data folder on first use. A creation
            // failure is logged and the path is still returned.
            var path = ConfigurationManager.ApplicationDataFolder.CombinePath("git_extras");
            if (!FileHelper.DirectoryExists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Error creating dir: {0}", path);
                }
            }

            return path;
        }

        public override string IgnoreFilename => ".gitignore";

        public override string SubRepoMenuHeader => SourceTree.Localisation.Labels.AddSubmoduleMenu;

        public override string SubRepoTitle => SourceTree.Localisation.Labels.AddSubmodule;

        public override string SubRepoAlreadyExistMessage => SourceTree.Localisation.Messages.SubModuleAlreadyExist;

        public override string SidebarSubmodulesCaption => SourceTree.Localisation.Labels.SidebarSubmodules;

        public override string SubRepoProcessSummaryText => SourceTree.Localisation.Messages.SubSubmoduleProcessSummaryText;
    }
}
