/*
 * Keeps a helper executable in the DVCS supplemental tools folder current and points SSH_ASKPASS
 * at it for child processes. IsInstalled runs the executable with "version", parses the reported
 * version and compares it with a configurable target version. DownloadAndInstall removes any
 * earlier archive, then has the download manager fetch the archive named for that target version
 * and place it in the tools folder. The preflight check finds this extension through
 * CanonicalName, which Name returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using SourceTree.Download;
using SourceTree.Configuration;
using SourceTree.Model.Dvcss;
using SourceTree.Utils;
using SourceTree.Shared;

namespace SourceTree.Dvcss.Extensions
{
    [Export(typeof(IHgExtension))]
    [Export("gcmpassthroughaskpassextension", typeof(IHgExtension))]
    public class GcmPassthroughAskpassExtension : IHgExtension
    {
        public static readonly List<string> Args = new List<string>();
        public static readonly Dictionary<string, string> Env = new Dictionary<string, string>();
        public static readonly string CanonicalName = "Git Credential Manager Passthrough Askpass";
        public static readonly string GcmPassthroughAskpassTargetVersionSetting = "GcmPassthroughAskpassTargetVersion";
        public static readonly string DownloadUrlRootSetting = "DownloadUrlRoot";

        /// <summary>
        /// Set only through SetParent; InstallationPath returns null until then.
        /// </summary>
        private IDvcs parentDvcs;

        [ImportingConstructor]
        public GcmPassthroughAskpassExtension(IDownloadManager downloadManager, IConfigurationManager configurationManager, IRepoProcessFactory repoProcessFactory)
        {
            Require.ArgumentNotNull(() => downloadManager);
            DownloadManager = downloadManager;

            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;
        }

        /// <summary>
        /// A single archive path shared by all instances; DownloadAndInstall deletes it before each
        /// new download.
        /// </summary>
        public static string PGcmPassthroughAskpassArchive = FileHelper.CombinePath(UserDataHelper.ApplicationDataFolder, "PortableGcmPassthroughAskpass.7z");

        public IDownloadManager DownloadManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IRepoProcessFactory RepoProcessFactory { get; }
        public string Name => CanonicalName;

        public IEnumerable<string> CommandLineArgs => new List<string>();

        public bool DownloadAndInstall(IDvcs dvcs)
        {
            // Errors while removing an earlier archive are ignored, so the download is still
            // attempted.
            try
            {
                if (FileHelper.FileExists(PGcmPassthroughAskpassArchive))
                {
                    FileHelper.DeleteFile(PGcmPassthroughAskpassArchive);
                }
            }
            catch (Exception)
            {

            }
            // Returns the download manager's result, which the preflight check uses as its pass or
            // fail.
            return DownloadManager.DownloadFile(GetPortableGcmPassThroughAskpassDownloadUrl(), PGcmPassthroughAskpassArchive, GcmPassthroughAskpassInstallationPath(dvcs));

        }

        public void SetParent(IDvcs dvcs)
        {
            parentDvcs = dvcs;
        }

        /// <summary>
        /// Uses the argument, not the parentDvcs field set by SetParent, so it works before
        /// SetParent is called.
        /// </summary>
        public Dictionary<string, string> GetEnvVariables(IDvcs parentDvcs)
        {
            return new Dictionary<string, string>
            {
                {
                    "SSH_ASKPASS", GetExePath(parentDvcs)
                }
            };
        }

        public bool IsInstalled(IDvcs dvcs)
        {           
            return (GetGcmPassthroughAskpassVersion(dvcs) >= GcmPassthroughAskpassTargetVersion);
        }

        private string DownloadUrlRoot => ConfigurationManager.GetSettingValue(DownloadUrlRootSetting, "https://downloads.example/software/windows/");

        private Version GcmPassthroughAskpassTargetVersion
        {
            get
            {
                Version target;
                if (Version.TryParse(ConfigurationManager.GetSettingValue(GcmPassthroughAskpassTargetVersionSetting, "1.3.0.0"), out target))
                    return target;
                return new Version(1, 0, 0, 0);
            }
        }

        private string GetPortableGcmPassThroughAskpassDownloadUrl()
        {
            return new Uri(new Uri(DownloadUrlRoot), $"PortableGcmPassthroughAskpass-{GcmPassthroughAskpassTargetVersion}.7z").AbsoluteUri;
        }

        private string GcmPassthroughAskpassInstallationPath(IDvcs dvcs)
        {
            return dvcs.SupplementalToolsPath();
        }

        private Version GetGcmPassthroughAskpassVersion(IDvcs dvcs)
        {
            var args = new List<string> { "version" };
            var exePath = GetExePath(dvcs);
            // Runs in the temp folder with an empty environment dictionary.
            var p = RepoProcessFactory.CreateRepoProcess(exePath, Path.GetTempPath(), args, new StringDictionary());
            p.Run();
            if (p.Success)
            {
                MatchCollection matches = Regex.Matches(p.Output, ".* v([0-9\\.\\+]+).*");
                Version outputVersion;
                if (matches.Count > 0 && matches[0].Groups.Count > 1 && Version.TryParse(matches[0].Groups[1].Value.Trim(), out outputVersion))
                    return outputVersion;
            }
            return new Version(0, 0, 0, 0);
        }

        private string GetExePath(IDvcs dvcs)
        {
            return Path.Combine(GcmPassthroughAskpassInstallationPath(dvcs), @"st-askpass-gcmpassthrough.exe");
        }

        #region IInstallable implementation
        public string PortableArchivePath => PGcmPassthroughAskpassArchive;

        public string GetInstallationPath(IDvcs dvcs)
        {
            return GcmPassthroughAskpassInstallationPath(dvcs);
        }

        public string InstallationPath
        {
            get
            {
                if (parentDvcs == null)
                    return null;
                return GcmPassthroughAskpassInstallationPath(parentDvcs);
            }
        }

        public Uri GetDownloadUrl()
        {
            return new Uri(GetPortableGcmPassThroughAskpassDownloadUrl());
        }

        public void CompleteInstallation(bool promptUser)
        {
            // do nothing
        }
        #endregion // IInstallable implementation
    }
}
