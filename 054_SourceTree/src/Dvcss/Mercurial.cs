/*
 * Implements Mercurial support as an IDvcs, keeping its state in configuration settings such as
 * EnableHgSupport, HgWhichOne and HgSystemPath. DetermineAvailability drives startup. It tries to
 * enable an existing installation, falls back to the interactive Install loop, checks the config
 * through a RepoHandlerHg, and then warns about versions below 3.7.3. GetHandler builds that
 * handler only once a current installation configuration exists. It passes along the optional git
 * handler, the composed hg extensions and the secret manager. The remaining members answer path
 * questions: where the embedded and supplemental tools live, whether a folder is a repository, and
 * whether a clone source passes the URL checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Localisation;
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

namespace SourceTree.Dvcss
{
    [Export(typeof (IDvcs))]
    [Export("hg", typeof (IDvcs))]
    [Export(typeof (IMercurial))]
    public class Mercurial : AbstractDvcs, IMercurial
    {
        #region Constructors

        /// <summary>
        /// The git import allows a default, so Git stays null when no git IDvcs is composed, and
        /// GetHandler then passes no git handler.
        /// </summary>
        [ImportingConstructor]
        public Mercurial(IInteractionsManager interactionsManager,
                         IWebManager webManager,
                         IDispatcher dispatcher,
                         IConfigurationManager configurationManager,
                         IFailureHandler failureHandler,
                         IRepoProcessFactory repoProcessFactory,
                         IApplicationManager applicationManager,
                         IDownloadManager downloadManager,
                         INotificationsManager notificationsManager,
                         [Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager,
                         [ImportMany] IEnumerable<IHgVersionConfiguration> availableConfigurations,
                         [Import("DefaultEmbeddedVersion", typeof(IHgVersionConfiguration), AllowDefault=true)] IHgVersionConfiguration defaultEmbeddedVersion,
                         [Import("git", typeof(IDvcs), AllowDefault=true)] IDvcs git,
                         [ImportMany] IEnumerable<IHgExtension> extensions,
                         IDvcsFlagNotificationsManager dvcsFlagNotificationsManager) :
            base(interactionsManager,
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
                 defaultEmbeddedVersion,
                 extensions,
                 dvcsFlagNotificationsManager)
        {
            if (git != null)
            {
                Logger.LogDebug("Git is supported to so use it for SubModules");
                Git = git;
            }
        }

        #endregion

        /// <summary>
        /// Relative names of repository metadata files and folders. The list is static, shared by
        /// every instance, and returned by InterestingPaths.
        /// </summary>
        public static readonly IEnumerable<string> PathsOfInterest = new List<string>
            {
                "branch",
                "branch.cache",
                "localtags",
                "store",
                "store/data",
                "00changelog.i",
                "00changelog.d",
                "00manifest.i",
                "00manifest.d",
                "data",
                "bookmarks",
                "bookmarks.current",
                "dirstate",
            };

        public const string CanonicalName = "Mercurial";

        public const string CanonicalAcronym = "hg";

        /// <summary>
        /// Chosen once per process: "hg.exe" on Windows, "hg" elsewhere. ExeName,
        /// IsEmbeddedVersionInstalled and the system installation searches all use it.
        /// </summary>
        public static readonly string Executable = OperatingSystem.IsWindows() ? "hg.exe" : "hg";

        public const string InstalledTypeSettingName = "HgWhichOne";

        public const string SystemPathSettingName = "HgSystemPath";

        private static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.GetLogger(typeof(Mercurial));

        #region Configuration

        /// <summary>
        /// Backed directly by a setting that defaults to false, so the value outlives this
        /// instance; CheckVersion's dialog callback writes it.
        /// </summary>
        public bool SuppressPromptsMercurialLessThanThreeSevenThree
        {
            get { return ConfigurationManager.GetSettingValue("SuppressPromptsMercurialLessThanThreeSevenThree", false); }
            set { ConfigurationManager.SetSettingValue("SuppressPromptsMercurialLessThanThreeSevenThree", value); }
        }

        #endregion

        public IDvcs Git { get; }

        #region IDvcs Overrides

        public override IEnumerable<string> InterestingPaths
        {
            get { return PathsOfInterest; }
        }

        public override string Acronym
        {
            get { return CanonicalAcronym; }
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
            get { return RepoType.Mercurial; }
        }

        public override IRepoHandler GetHandler()
        {
            // Install uses a non-null result from here as its signal to return at once without
            // prompting.
            if (CurrentInstallationConfiguration == null)
            {
                Logger.LogDebug("Requested Handler but no configuration setup.");
                return null;
            }
            return new RepoHandlerHg(this,
                                     InteractionsManager,
                                     WebManager,
                                     Dispatcher,
                                     ConfigurationManager,
                                     RepoProcessFactory,
                                     FailureHandler,
                                     ApplicationManager,
                                     NotificationsManager,
                                     DownloadManager,
                                     Git?.GetHandler(),
                                     DvcsExtensions,
                                     SecretManager,
                                     DvcsFlagNotificationsManager);
        }

        /// <summary>
        /// The file's own version where it carries one (hg.exe), else what "hg --version" prints.
        /// </summary>
        public override string GetVersionNumber(string exePath)
        {
            var version = ApplicationManager.GetVersionFromFile(exePath);
            if (!string.IsNullOrEmpty(version) && version != "0.0.0.0")
            {
                return version;
            }
            // Runs the exe with "--version", the temp directory as working folder and an empty
            // environment dictionary, then hands the captured output to MercurialHelper for
            // parsing.
            var process = RepoProcessFactory.CreateRepoProcess(exePath, Path.GetTempPath(), new List<string> {"--version"}, new StringDictionary(), "GetVersionNumber");
            process.Run();
            return MercurialHelper.GetVersionNumber(process.Output);
        }

        public override bool InstallationExeIsSupported(string exePath)
        {
            return IsVersionSupported(exePath);
        }

        public override string GetVersionString(string exePath)
        {
            return GetVersionNumber(exePath);
        }

        public override void DetermineAvailability()
        {
            // Disabled support skips everything below, including the version warning.
            if (!IsEnabled)
            {
                // not enabled so not interested
                return;
            }

            // When no existing installation can be enabled, Install prompts the user, and one of
            // its choices turns support off.
            if (!EnableExistingInstallation())
            {
                Install();
            }

            // need to check again after handling installation
            if (IsEnabled)
            {
                // IsEnabled is re-read above because Install's "don't install" choice sets
                // EnableHgSupport to false. The cast relies on GetHandler building only
                // RepoHandlerHg.
                var handler = (RepoHandlerHg)GetHandler();
                handler.CheckConfig();
            }

            // Runs whether or not support is still enabled; CheckVersion itself returns early when
            // there is no current installation configuration.
            CheckVersion();
        }

        public override void CheckVersion()
        {
            if (CurrentInstallationConfiguration == null)
            {
                Logger.LogDebug("There is no current configuration, so unable to check version");
                return;
            }

            Version v = null;

            // TryParse leaves v null on failure, so a string such as "3.7rc" skips the check; only
            // dotted numeric versions are compared.
            Version.TryParse(CurrentInstallationConfiguration.ActualVersion, out v);
            if (v == null)
            {
                Logger.LogDebug("Non-standard version, unable to apply version checks");
                return;
            }

            // Example: "3.7.2" is below 3.7.3 and shows the warning unless suppressed, while
            // "3.7.3" and "4.0" do not. "3.7" parses with an undefined build, compares below 3.7.3
            // and also warns.
            if (v.CompareTo(new Version("3.7.3")) < 0
                && !SuppressPromptsMercurialLessThanThreeSevenThree)
            {
                // The current suppression flag is passed in, and the callback stores the choice
                // made in the dialog back into the setting.
                NotificationsManager.MaybeShowSuppressedMessageBoxCancel(
                    Messages.MercurialOlderThanThreeSevenThreeWarning,
                    string.Format(Messages.MercurialOlderThanThreeSevenThreeDetailsFormat, v),
                    SuppressPromptsMercurialLessThanThreeSevenThree,
                    (b) =>
                        {
                            SuppressPromptsMercurialLessThanThreeSevenThree = b;
                        });
            }
        }

        public override string SupplementalToolsPath()
        {
            // The folder is created on demand. A creation failure is only logged, and the path is
            // still returned, so callers such as the credential manager extension can receive a
            // folder that does not exist.
            string path = ConfigurationManager.ApplicationDataFolder.CombinePath("hg_extras");
            if (!path.DirectoryExists())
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

        public override bool IsEmbeddedEnabled
        {
            get
            {
                // The setting is stored as an int and defaults to -1 when absent, the same value
                // EnableDefaultSystemInstallation writes to clear it.
                var whichOne = (ToolLocation)ConfigurationManager.GetSettingValue(InstalledTypeSettingName, -1);
                return ToolLocation.Embedded.Equals(whichOne);
            }
        }

        public override bool IsSystemEnabled
        {
            get
            {
                var whichOne = (ToolLocation)ConfigurationManager.GetSettingValue(InstalledTypeSettingName, -1);
                return ToolLocation.System.Equals(whichOne);
            }
        }

        public override ToolLocation EnabledToolLocation
        {
            get { return (ToolLocation)ConfigurationManager.GetSettingValue(InstalledTypeSettingName, -1); }
        }

        public override bool DownloadIsEnabled
        {
            // Defaults to true; when false, Install leaves out the download choice.
            get { return ConfigurationManager.GetSettingValue("HgAllowDownloadOfInstaller", true); }
        }

        public override bool PathIsSafe(string path, out string message)
        {
            // empty safe
            if (path.IsNullOrWhiteSpace())
            {
                message = null;
                Logger.LogDebug("Path is null");
                return true;
            }

            // The base security filter runs first and its message is returned as is; URL
            // validation only runs if it passes.
            if (!PassesSecurityFilter201708(path, out message))
            {
                return false;
            }

            // url validation
            string urlMessage;
            if (!IsValidUrl(path, out urlMessage))
            {
                Logger.LogDebug($"Path [{path}] is unsafe");
                message = urlMessage;
                return false;
            }

            message = null;
            return true;
        }

        public bool IsValidUrl(string url, out string msg)
        {
            msg = string.Empty;
            string regex = @"^(?:(?:git|hg|ssh|https?):\/\/)?(?:(?:\S+(?::\S+)?)@)?" +
                           @"(?:[a-zA-Z0-9_-]+(?:\.[a-zA-Z0-9_-]+)*(?:\.\S{2,})|(?:\//\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}))" +
                           @"(?::\d+)?(?:\/\S*)?$";

            var re = new System.Text.RegularExpressions.Regex(regex);
            // A string starting with "--cwd" is refused even if it would otherwise match, and
            // every failure in this branch reports the proxy-command message.
            if (url.IsNullOrWhiteSpace() || url.StartsWith("--cwd") || !re.IsMatch(url))
            {
                msg = Messages.DvcsUrlProxyCommandNotSupported;
                return false;
            }

            // A space anywhere in the string gives the invalid-characters message.
            string[] arr = url.Split('@');
            if (arr[0].Contains(' ') || url.Contains(' '))
            {
                msg = Messages.InvalidCharactersInCloneUrl;
                return false;
            }
            return true;
        }

        public override void Install()
        {
            // A usable handler means an installation is already configured, so no prompt is shown.
            var repoHandler = GetHandler();
            if (repoHandler != null)
            {
                return;
            }
            var ok = false;
            // Loops until a chosen action sets ok. Closing the dialog or returning an out-of-range
            // button index just shows it again. The lambdas capture ok, so assigning it inside
            // them is what ends the loop.
            while (!ok)
            {
                // Rebuilt on each pass, so the download choice follows the current
                // DownloadIsEnabled. Button indices map to Values in the same order in which Keys
                // were shown, so with downloads disabled, index 0 is "specify location".
                var options = new Dictionary<string, Action>();
                if (DownloadIsEnabled)
                {
                    options.Add(
                        Messages.HgNotFoundDownload,
                        () =>
                            {
                                // After a successful download, the embedded location is saved
                                // before re-enabling, so EnableExistingInstallation sees Embedded
                                // as the chosen location. ok ends up as the result of that call,
                                // not of the download.
                                ok = DownloadAndInstallEmbeddedVersion();
                                if (ok)
                                {
                                    ConfigurationManager.SetSettingValue(InstalledTypeSettingName, (int)ToolLocation.Embedded);
                                    ConfigurationManager.SaveSettings();
                                    ok = EnableExistingInstallation();
                                }
                                else
                                {
                                    NotificationsManager.ShowNotificationDialog(Messages.DownloadFailedOrAbortedTitle,
                                                                                Messages.DownloadFailedOrAbortedMsg);
                                }
                            });
                }
                options.Add(Messages.HgNotFoundSpecifyLocation,
                            () => { ok = base.EnableExistingInstallation(true); });
                options.Add(Messages.HgNotFoundCheckAgain,
                            () => { ok = EnableExistingInstallation(); });
                options.Add(Messages.HgNotFoundDontInstall,
                    () =>
                        {
                            // Ends the loop with ok set to true while turning support off, which
                            // DetermineAvailability notices through its second IsEnabled check.
                            ok = true;
                            ConfigurationManager.SetSettingValue("EnableHgSupport", false);
                            ConfigurationManager.SaveSettings();
                        });

                var result = NotificationsManager.ShowCommandLinkDialogResult(Messages.HgNotFoundTitle, Messages.HgNotFoundMsg, null, options.Keys.ToArray());
                if (result.CustomButtonResult == null)
                {
                    continue;
                }

                var customButtonResult = (int)result.CustomButtonResult;
                if (customButtonResult < 0 || customButtonResult >= options.Values.Count)
                {
                    continue;
                }

                var doSomething = options.Values.ToArray()[customButtonResult];
                doSomething?.Invoke();
            }
        }

        public override bool EnableEmbeddedInstallation()
        {
            // Passes this class's setting names so the shared base logic reads and writes the hg
            // entries.
            return base.EnableEmbeddedInstallation(InstalledTypeSettingName, SystemPathSettingName);
        }

        public override void Enable()
        {
            ConfigurationManager.SetSettingValue("EnableHgSupport", true);
        }

        public override void Disable()
        {
            ConfigurationManager.SetSettingValue("EnableHgSupport", false);
        }

        public override string PortableArchivePath
        {
            get { return ConfigurationManager.ApplicationDataFolder.CombinePath("PortableHg.7z"); }
        }

        public override bool EnableDefaultSystemInstallation(bool promptUserToBrowse)
        {
            // if true we are done, only continue if false, or don't have existing installation
            if (!promptUserToBrowse && ValidateCurrentSystemConfiguration(InstalledTypeSettingName, SystemPathSettingName))
            {
                return true;
            }
            
            // Need to explicitly unset all settings so that we don't look at them when checking paths/extensions/etc.
            ConfigurationManager.SetSettingValue(InstalledTypeSettingName, -1);
            ConfigurationManager.SetSettingValue(SystemPathSettingName, string.Empty);
            // Saved before searching, so the cleared values are persisted even if neither search
            // succeeds.
            ConfigurationManager.SaveSettings();

            // see if the executable is reachable via the PATH environment variable
            if (EnableInstallationFromPathEnvVar(ExeName, InstalledTypeSettingName, SystemPathSettingName))
            {
                // The PATH lookup runs first. The search of common locations, which receives
                // promptUserToBrowse, is tried only if the PATH lookup fails.
                return true;
            }

            // see if it is discoverable on common installation paths
            if (EnableInstallationFromSearchPath(promptUserToBrowse, ExeName,
                                                    CanonicalName, InstalledTypeSettingName, SystemPathSettingName))
            {
                // done !
                return true;
            }
            return false;
        }

        public override string EmbeddedInstallationPath
        {
            // The embedded copy lives in hg_local, apart from the hg_extras supplemental folder
            // and the PortableHg.7z archive.
            get { return ConfigurationManager.ApplicationDataFolder.CombinePath("hg_local"); }
        }

        public override bool IsEnabled
        {
            get { return ConfigurationManager.GetSettingValue("EnableHgSupport", false); }
        }

        public override bool IsEmbeddedVersionInstalled()
        {
            // True only when the executable sits directly inside hg_local under the application
            // data folder.
            return EmbeddedInstallationPath.CombinePath(Executable).FileExists();
        }

        public override bool PathRepresentsDvcsInstance(string path)
        {
            // folder contains .hg folder
            if (Path.Combine(path, ".hg").DirectoryExists())
            {
                // Only a .hg directory counts; a .hg file or a .hg in a parent folder does not.
                return true;
            }
            return false;
        }

        public override string NormalizeSystemPath(string fullpath, string exeName)
        {
            // Stays null when the path is not blank, is not the executable, and is not a folder
            // holding it.
            string normalized = null;

            // blank path valid as it clears
            if (string.IsNullOrWhiteSpace(fullpath))
            {
                normalized = string.Empty;
            }

            // is path the executable? use its directory
            else if (fullpath.EndsWith(exeName, StringComparison.InvariantCultureIgnoreCase))
            {
                // The suffix test is case-insensitive and does not touch the file system, so
                // "C:\Tools\HG.EXE" becomes "C:\Tools" even if no such file exists.
                normalized = fullpath.GetDirectoryName();
            }

            // is path a folder containing the executable?
            else if (fullpath.DirectoryExists()
                     && fullpath.CombinePath(exeName).FileExists())
            {
                // Example: "C:\Tools\Mercurial" is kept as is when it contains the executable.
                normalized = fullpath;
            }

            return normalized;
        }

        protected override string GetHomePath(string path)
        {
            // Home path lookup is delegated to MercurialHelper.
            return MercurialHelper.GetHgHomePath(path);
        }

        public override string IgnoreFilename
        {
            get { return ".hgignore"; }
        }
        public override string SubRepoMenuHeader
        {
            get { return Labels.AddSubrepoMenu; }
        }
        public override string SubRepoTitle
        {
            get { return Labels.AddSubrepo; }
        }
        public override string SubRepoAlreadyExistMessage
        {
            get { return Messages.SubRepoAlreadyExist; }
        }
        public override string SidebarSubmodulesCaption
        {
            get { return Labels.SidebarSubrepos; }
        }
        public override string SubRepoProcessSummaryText
        {
            get { return Messages.SubRepoProcessSummaryText; }
        }
        #endregion
    }
}
