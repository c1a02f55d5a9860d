/*
 * Provides an Mercurial extension that checks for a credential manager exe and downloads it when
 * needed, plus a preflight check that triggers that download. McmPreflightCheck looks the
 * extension up by its canonical name in the hg IDvcs's extension list and, when it is there but
 * not installed, asks it to download itself. McmExtension counts the exe as installed when the
 * version read from it reaches a target version taken from configuration. Otherwise it downloads a
 * zip archive to the application data folder. Its paths derive from the IDvcs passed in, or from
 * the one given to SetParent for InstallationPath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Download;
using SourceTree.Model.Dvcss;
using SourceTree.Utils;

namespace SourceTree.Dvcss.Extensions
{
    [Export(typeof(IPreFlightCheck))]
    public class McmPreflightCheck : IPreFlightCheck
    {
        /// <summary>
        /// The hg IDvcs is imported by its "hg" contract name, and a null argument is rejected by
        /// Require before it is stored.
        /// </summary>
        [ImportingConstructor]
        public McmPreflightCheck([Import("hg", typeof(IDvcs))] IDvcs hg)
        {
            Require.ArgumentNotNull(() => hg);
            Hg = hg;
        }

        private IDvcs Hg { get; }

        /// <summary>
        /// Returns true when the extension is absent from the hg extension list or already
        /// installed, so only a missing or outdated exe leads to a download, whose result becomes
        /// the check's result.
        /// </summary>
        public bool Run()
        {
            // Matching uses exact, case-sensitive Equals on the name, so an extension whose Name
            // differs only by case is treated as absent.
            var mcmExt = Hg.DvcsExtensions.FirstOrDefault(e => e.Name.Equals(McmExtension.CanonicalName));
            if (mcmExt == null)
            {
                return true;
            }
            if (mcmExt.IsInstalled(Hg))
            {
                return true;
            }
            return mcmExt.DownloadAndInstall(Hg);
        }
    }

    /// <summary>
    /// Exported under the plain IHgExtension contract, which Mercurial collects with ImportMany,
    /// and also under the "mcmextension" name.
    /// </summary>
    [Export(typeof(IHgExtension))]
    [Export("mcmextension", typeof(IHgExtension))]
    public class McmExtension : IHgExtension
    {
        [ImportingConstructor]
        public McmExtension(IDownloadManager downloadManager,
                            IConfigurationManager configurationManager,
                            IRepoProcessFactory repoProcessFactory,
                            IApplicationManager appliactionManager)
        {
            Require.ArgumentNotNull(() => appliactionManager);
            ApplicationManager = appliactionManager;
            Require.ArgumentNotNull(() => downloadManager);
            DownloadManager = downloadManager;
            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;
            // Computed once here; PMcmArchive and PortableArchivePath both return this same
            // string.
            PMcmArchive = Path.Combine(ConfigurationManager.ApplicationDataFolder, "Mercurial.zip");
        }

        public IDownloadManager DownloadManager { get; }

        public IConfigurationManager ConfigurationManager { get; }

        public IRepoProcessFactory RepoProcessFactory { get; }

        public IApplicationManager ApplicationManager { get; }

        public string Name
        {
            get { return CanonicalName; }
        }

        public IEnumerable<string> CommandLineArgs => new List<string>();

        public static readonly string CanonicalName = "Mercurial Credential Manager";
        public static readonly string McmTargetVersionSetting = "McmTargetVersion";
        public static readonly string DownloadUrlRootSetting = "DownloadUrlRoot";

        public static readonly List<string> Args = new List<string>();
        public static readonly Dictionary<string, string> Env = new Dictionary<string, string>();

        /// <summary>
        /// An exe already present at or above the target version counts as installed.
        /// </summary>
        public bool DownloadAndInstall(IDvcs dvcs)
        {
            // Always check for already installed version, if it's there there should
            // never be a need to redownload it
            try
            {
                // IsInstalled may throw while reading the exe version; any exception is swallowed,
                // and the method goes on to a fresh download instead of failing.
                if (IsInstalled(dvcs))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // don't care if this fails, just download it.
            }
            // Passes the download URL, the archive path in application data and the supplemental
            // tools folder of the given dvcs; DownloadFile's result is returned unchanged.
            var ok = DownloadManager.DownloadFile(GetPortableMcmDownloadUrl(), PMcmArchive, McmInstallationPath(dvcs));
            return ok;
        }

        public string PMcmArchive;

        private IDvcs parentDvcs;

        public void SetParent(IDvcs dvcs)
        {
            // Only InstallationPath reads this field; the other methods take the IDvcs as a
            // parameter.
            parentDvcs = dvcs;
        }

        private string DownloadUrlRoot
        {
            get
            {
                return ConfigurationManager.GetSettingValue(DownloadUrlRootSetting,
                                                            "https://downloads.example/software/sourcetree/windows/");
            }
        }

        private Version McmTargetVersion
        {
            get
            {
                // The default "1.11.96" parses to Version(1,11,96) with an undefined revision; a
                // malformed setting falls back to 1.0.0.0.
                var tvString = ConfigurationManager.GetSettingValue(McmTargetVersionSetting,
                                                                    "1.11.96");
                Version tv;
                if (Version.TryParse(tvString, out tv))
                {
                    return tv;
                }
                return new Version(1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call, holding SSH_ASKPASS set to the exe path; it uses
        /// the dvcs parameter, not the field set by SetParent.
        /// </summary>
        public Dictionary<string, string> GetEnvVariables(IDvcs parentDvcs)
        {
            var envVariables = new Dictionary<string, string>();
            var mcmPath = GetExePath(parentDvcs);
            envVariables.Add("SSH_ASKPASS", mcmPath);
            return envVariables;
        }

        public bool IsInstalled(IDvcs dvcs)
        {
            return GetMcmVersion(dvcs) >= McmTargetVersion;
        }

        private string GetPortableMcmDownloadUrl()
        {
            return "https://product-downloads.example/software/sourcetree/windows/Mercurial.zip";
        }

        private string McmInstallationPath(IDvcs dvcs)
        {
            return dvcs.SupplementalToolsPath();
        }

        private Version GetMcmVersion(IDvcs dvcs)
        {
            string exePath = GetExePath(dvcs);
            string version = ApplicationManager.GetVersionFromFile(exePath);
            if (!string.IsNullOrEmpty(version))
            {
                Version v;
                if (Version.TryParse(version, out v))
                {
                    return v;
                }
            }
            return new Version(0, 0, 0, 0);
        }

        private string GetExePath(IDvcs dvcs)
        {
            return Path.Combine(McmInstallationPath(dvcs),
                                "mercurial-credential-manager.exe");
        }

        public string PortableArchivePath
        {
            get { return PMcmArchive; }
        }

        public string GetInstallationPath(IDvcs dvcs)
        {
            return McmInstallationPath(dvcs);
        }

        public string InstallationPath
        {
            get
            {
                // Stays null until SetParent has been called with a dvcs.
                if (parentDvcs == null)
                {
                    return null;
                }
                return McmInstallationPath(parentDvcs);
            }
        }

        public Uri GetDownloadUrl()
        {
            return new Uri(GetPortableMcmDownloadUrl());
        }

        public void CompleteInstallation(bool promptUser)
        {
        }
    }
}
