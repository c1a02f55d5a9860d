/*
 * Git extension that decides whether Git should use a separately downloaded credential manager
 * instead of the one bundled with the Git installation. IsInstalled reads the bundled manager's
 * file version from the installation's mingw folder and returns early if that version is not on
 * the configured disallow list. Otherwise CheckExtrasGcm inspects the copy in the supplemental
 * tools folder and the Git version, and sets the two flags that CommandLineArgs reads.
 * DownloadAndInstall fetches the zip whose URL comes from configuration settings, then runs the
 * same check. Both flags start false, so CommandLineArgs adds override arguments only after
 * SetParent and one of those two checks have run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Download;
using SourceTree.Logging;
using SourceTree.Model.Dvcss;
using SourceTree.Repo;
using SourceTree.Shared;
using SourceTree.Utils;

namespace SourceTree.Dvcss.Extensions
{
    /// <summary>
    /// Exported twice, once under the plain IGitExtension contract and once under the name
    /// "customgcmextension", so importers can ask for it either way.
    /// </summary>
    [Export(typeof(IGitExtension))]
    [Export("customgcmextension", typeof(IGitExtension))]
    public class CustomGcmExtension : IGitExtension
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(CustomGcmExtension));

        public static readonly String CanonicalName = "Git Credential Manager for Windows - Override";
        public static readonly String CanonicalVersion = "1.17.1";
        public static readonly String GcmTargetVersionSetting = "GcmTargetVersion";
        public static readonly String DownloadUrlRootSetting = "DownloadUrlRoot";
        /// <summary>
        /// Static and not readonly, so every instance shares this one archive location in the
        /// application data folder.
        /// </summary>
        public static String PgcmArchive = FileHelper.CombinePath(UserDataHelper.ApplicationDataFolder, "gcmw.zip");

        /// <summary>
        /// Stays empty; CommandLineArgs returns this shared list when no override applies.
        /// </summary>
        public static readonly List<String> CanonicalArgs = new List<String>();

        /// <summary>
        /// Stays empty and is returned by GetEnvVariables for any argument.
        /// </summary>
        public static readonly Dictionary<String, String> Env = new Dictionary<String, String>();

        /// <summary>
        /// Set by SetParent; while null, InstallationPath is empty and OverrideCredentialHelpers
        /// returns false.
        /// </summary>
        private IDvcs parentDvcs;

        /// <summary>
        /// Win32 call that writes the short (8.3) form of path into shortPath; used only by
        /// ToShortFilePath.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(
            [MarshalAs(UnmanagedType.LPTStr)]
            String path,
            [MarshalAs(UnmanagedType.LPTStr)]
            StringBuilder shortPath,
            int shortPathLength);

        /// <summary>
        /// Written only by IsInstalled and CheckExtrasGcm, read by CommandLineArgs.
        /// </summary>
        private bool _overrideDefaultGcm = false;
        private bool _clearCredentialHelper = false;

        [ImportingConstructor]
        public CustomGcmExtension(
            IDownloadManager downloadManager,
            IConfigurationManager configurationManager,
            IRepoProcessFactory repoProcessFactory,
            IApplicationManager appliactionManager
        )
        {
            Require.ArgumentNotNull(() => appliactionManager);
            ApplicationManager = appliactionManager;
            
            Require.ArgumentNotNull(() => downloadManager);
            DownloadManager = downloadManager;

            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;
        }

        public IDownloadManager DownloadManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IRepoProcessFactory RepoProcessFactory { get; }
        public IApplicationManager ApplicationManager { get; }

        public string Name => CanonicalName;
        public string PortableArchivePath => PgcmArchive;

        public string GetInstallationPath(IDvcs dvcs)
        {
            return GetCustomGcmInstallationPath(dvcs);
        }

        /// <summary>
        /// Property form of GetInstallationPath, answering for the parent set through SetParent.
        /// </summary>
        public string InstallationPath
        {
            get
            {
                if (parentDvcs == null)
                {
                    return string.Empty;
                }

                return GetCustomGcmInstallationPath(parentDvcs);
            }
        }

        public Uri GetDownloadUrl()
        {
            return new Uri(GetPortableGcmDownloadUrl());
        }

        public void CompleteInstallation(bool promptUser)
        {
        }

        /// <summary>
        /// With both flags true this yields four items: "-c", "credential.helper=", "-c", then
        /// credential.helper set to the quoted helper path.
        /// </summary>
        public IEnumerable<string> CommandLineArgs
        {
            get
            {
                if (OverrideCredentialHelpers())
                {
                    var args = new List<string>();
                    
                    if (_clearCredentialHelper)
                    {
                        // This extra argument clears the helpers before adding ours
                        // Certain bundled versions of GIT require this
                        args.AddRange(new List<string>()
                        {
                            "-c", "credential.helper="
                        });
                    }
                    
                    // The quotes keep the helper path as one value even when it contains spaces.
                    args.AddRange(new List<string>()
                    {
                        "-c", $"credential.helper=\"{GetOverrideCredentialHelperPath()}\""
                    });
                    return args;
                }
                else
                {
                    return CanonicalArgs;
                }
            }
        }

        /// <summary>
        /// All three must hold: the GcmAllowOverride setting (true if unset), a prior check that
        /// chose to override, and a parent set.
        /// </summary>
        private bool OverrideCredentialHelpers()
        {
            return ConfigurationManager.GetSettingValue("GcmAllowOverride", true) &&
                   _overrideDefaultGcm &&
                   parentDvcs != null;
        }

        private string GetOverrideCredentialHelperPath()
        {
            // StandardisePath expands "~" and turns forward slashes into backslashes, giving a
            // Windows path for the existence check.
            var gcmOverridePath = StandardisePath(Path.Combine(GetCustomGcmInstallationPath(parentDvcs), "git-credential-manager.exe"));

            if (!FileHelper.FileExists(gcmOverridePath))
            {
                Logger.LogError("Unable to find expected GCM override at [{path}]", gcmOverridePath);
                // When the file is absent, the backslash path goes back unshortened.
                return gcmOverridePath;
            }
            //GIT is a unix based tool (to some extent) so the credential helper path is unusual.
            //If we aren't using the short path then we need to convert backslashes to forward
            // slashes - otherwise they get consumed by the interpreter
            return ToShortFilePath(gcmOverridePath);
        }

        /// <summary>
        /// Example: a path that has no shorter form, C:\Tools\git-credential-manager.exe, comes
        /// back as C:/Tools/git-credential-manager.exe.
        /// </summary>
        public static string ToShortFilePath(string path)
        {
            var shortPath = new StringBuilder(255);
            GetShortPathName(path, shortPath, shortPath.Capacity);
            return shortPath.ToString().Replace("\\", "/");
        }

        public void SetParent(IDvcs dvcs)
        {
            parentDvcs = dvcs;
        }

        /// <summary>
        /// The parameter is ignored and shadows the parentDvcs field.
        /// </summary>
        public Dictionary<String, String> GetEnvVariables(IDvcs parentDvcs)
        {
            return Env;
        }

        /// <summary>
        /// Deleting the old archive is wrapped in an empty catch, so a failed delete does not stop
        /// the new download.
        /// </summary>
        public bool DownloadAndInstall(IDvcs dvcs)
        {
            try
            {
                if (FileHelper.FileExists(PgcmArchive))
                {
                    FileHelper.DeleteFile(PgcmArchive, 2);
                }
            }
            catch (Exception)
            { }

            var result = DownloadManager.DownloadFile(GetPortableGcmDownloadUrl(),
                PgcmArchive, GetCustomGcmInstallationPath(dvcs));

            // Ignore result - our custom GCM can be downloaded and working but the git installation is built with some default(!) GCM
            CheckExtrasGcm(dvcs);

            return result;
        }

        public bool IsInstalled(IDvcs dvcs)
        {
            var defaultVersion = GetDefaultGcmVersion(dvcs);

            if (!GcmVersionDisallowList.Contains(defaultVersion))
            {
                // No need to Override
                _overrideDefaultGcm = false;
                _clearCredentialHelper = false;
                Logger.LogDebug($"Git installation bundles GCMW v{defaultVersion}, blacklist is {string.Join(",", GcmVersionDisallowList)}. No need to install and override");
                return true;
            }

            Logger.LogDebug($"Bbundled GCMW is v{defaultVersion} from {dvcs.CurrentInstallationConfiguration.ExePath}");
            return CheckExtrasGcm(dvcs);
        }

        /// <summary>
        /// Returns true when the supplemental copy has a real version that is not disallowed, even
        /// if Git is too old for the override. Example: copy at 1.17.1, not listed, Git below
        /// SupportsCredentialHelperVersion gives true while both flags stay false.
        /// </summary>
        private bool CheckExtrasGcm(IDvcs dvcs)
        {
            var gitVersion = new Version(0, 0, 0, 0);
            if (dvcs?.CurrentInstallationConfiguration != null)
            {
                Version.TryParse(dvcs.GetVersionNumber(dvcs.CurrentInstallationConfiguration.ExePath), out gitVersion);
            }

            var extrasGcmVersionNumber = GetGcmExtrasVersion(dvcs);
            var overrideGcmVersion = extrasGcmVersionNumber > new Version(0, 0, 0, 0) && !GcmVersionDisallowList.Contains(extrasGcmVersionNumber);
            var dvcsSupportsCredentialHelper = gitVersion >= RepoHandlerGitOld.SupportsCredentialHelperVersion;

            _overrideDefaultGcm = overrideGcmVersion && dvcsSupportsCredentialHelper;
            Logger.LogDebug($"Override? [{_overrideDefaultGcm}]. Extras GCM v{extrasGcmVersionNumber} is disallowed? [${overrideGcmVersion}] and Git supports GCM? [${dvcsSupportsCredentialHelper}]");
            var dvcsBundlesWebpackCredentialHelper = gitVersion >= RepoHandlerGitOld.BundlesCredentialHelperVersion;
            // Clearing applies only while overriding, and only for Git at or above
            // BundlesCredentialHelperVersion.
            _clearCredentialHelper = _overrideDefaultGcm && dvcsBundlesWebpackCredentialHelper;
            Logger.LogDebug($"Clear Credential.Helpers? [{_clearCredentialHelper}]. Git requirees clearing Helpers? [${dvcsBundlesWebpackCredentialHelper}]");

            return overrideGcmVersion;
        }

        /// <summary>
        /// The root should end in "/": Uri resolution of the file name replaces the last segment of
        /// a root that lacks the trailing slash.
        /// </summary>
        private string DownloadUrlRoot =>
            ConfigurationManager.GetSettingValue(DownloadUrlRootSetting, $"https://downloads.example/software/sourcetree/windows/");

        /// <summary>
        /// Re-read from settings on each access. Entries are separated by ";" and any that fail to
        /// parse are dropped, so "1.14.0;x;1.16.0" gives 1.14.0 and 1.16.0; an empty or blank
        /// setting gives an empty list.
        /// </summary>
        private IEnumerable<Version> GcmVersionDisallowList
        {
            get
            {
                var val = ConfigurationManager.GetSettingValue("GcmVersionDisallowList", string.Empty);
                var versionDisallowList = new List<Version>();
                if (string.IsNullOrWhiteSpace(val)) return versionDisallowList;
                var versions = val.Split(';');
                versions.ToList().ForEach(vs =>
                {
                    if (Version.TryParse(vs, out var v))
                    {
                        versionDisallowList.Add(v);
                    }
                });

                return versionDisallowList;
            }
        }

        private Version GcmTargetVersion
        {
            get
            {
                // Defaults to CanonicalVersion; an unparseable setting falls back to 1.0.0.0.
                var val = ConfigurationManager.GetSettingValue(GcmTargetVersionSetting, CanonicalVersion);
                Version tv;
                if (Version.TryParse(val, out tv))
                {
                    return tv;
                }
                return new Version(1, 0, 0, 0);
            }
        }

        private String GetPortableGcmDownloadUrl()
        {
            // Version.ToString keeps the number of components given, so the default 1.17.1 names
            // the file gcmw-v1.17.1.zip under the root.
            return new Uri(new Uri(DownloadUrlRoot), $"gcmw-v{GcmTargetVersion}.zip").AbsoluteUri;
        }

        private string GetCustomGcmInstallationPath(IDvcs dvcs)
        {
            // Null when dvcs is null.
            return dvcs?.SupplementalToolsPath();
        }

        private string DefaultGcmInstallationPath(IDvcs dvcs)
        {
            if (dvcs?.CurrentInstallationConfiguration != null)
            {
                // MingW32 or MingW64
                var mingwDirectoryPath32 = Path.Combine(dvcs.CurrentInstallationConfiguration.HomePath, "mingw32");
                // mingw32 is checked first, so it wins when both folders exist.
                if (FileHelper.DirectoryExists(mingwDirectoryPath32))
                {
                    return Path.Combine(mingwDirectoryPath32, @"libexec\git-core");
                }

                var mingwDirectoryPath64 = Path.Combine(dvcs.CurrentInstallationConfiguration.HomePath, "mingw64");
                if (FileHelper.DirectoryExists(mingwDirectoryPath64))
                {
                    return Path.Combine(mingwDirectoryPath64, @"libexec\git-core");
                }
            }

            // With no match, GetDefaultGcmVersion combines the bare file name with an empty
            // folder, giving a relative path.
            return string.Empty;
        }

        private Version GetDefaultGcmVersion(IDvcs dvcs)
        {
            var defaultGcm = Path.Combine(DefaultGcmInstallationPath(dvcs), "git-credential-manager.exe");
            return GetGcmVersion(dvcs, defaultGcm);
        }

        private Version GetGcmExtrasVersion(IDvcs dvcs)
        {
            if (dvcs?.SupplementalToolsPath() != null)
            {
                var extrasGcm = Path.Combine(dvcs.SupplementalToolsPath(), "git-credential-manager.exe");
                return GetGcmVersion(dvcs, extrasGcm);
            }

            return new Version(0, 0, 0, 0);
        }

        private Version GetGcmVersion(IDvcs dvcs, string exePath)
        {
            var gcmVersion = ApplicationManager.GetVersionFromFile(exePath);
            if (!string.IsNullOrEmpty(gcmVersion))
            {
                Logger.LogDebug($"Version check passed: [{gcmVersion}]");
                if (Version.TryParse(gcmVersion, out var gcmVersionNumber))
                {
                    return gcmVersionNumber;
                }
            }

            Logger.LogDebug("Version check failed");
            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Every "~" is replaced with the home directory, then slashes become backslashes: with
        /// HOME set to C:/Users/dev, "~/tools/gcm.exe" becomes C:\Users\dev\tools\gcm.exe.
        /// </summary>
        public static String StandardisePath(String path)
        {
            if (path == null) return null;
            var newPath = path;

            if (newPath.Contains("~"))
            {
                newPath = newPath.Replace("~", GetHomeDirectory());
            }

            if (newPath.Contains("/"))
                newPath = newPath.Replace('/', '\\');
            return newPath;
        }

        /// <summary>
        /// Tries HOME, then HOMEDRIVE and HOMEPATH only when both are set, then the user profile
        /// folder. Example: HOME unset, HOMEDRIVE "C:" and HOMEPATH "\Users\dev" give C:\Users\dev.
        /// The empty catches make a failed lookup fall through to the next source.
        /// </summary>
        public static String GetHomeDirectory()
        {
            var cygdrive = string.Empty;
            var environmentVariables = Environment.GetEnvironmentVariables();
            try
            {
                cygdrive = (string)environmentVariables["HOME"];
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(cygdrive))
            {
                try
                {
                    var homeDrive = (string)environmentVariables["HOMEDRIVE"];
                    var homePath = (string)environmentVariables["HOMEPATH"];

                    if (!string.IsNullOrEmpty(homeDrive) && !string.IsNullOrEmpty(homePath))
                    {
                        cygdrive = homeDrive + homePath;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (string.IsNullOrEmpty(cygdrive))
            {
                cygdrive = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
            return cygdrive;
        }
    }
}
