/*
 * Describes one installation: a home folder, the version it reported and the version configuration
 * whose relative paths are resolved against that folder. Constructors chain so each stage checks
 * its own new argument for null, while the parameterless one leaves all three unset. The path
 * properties and checks combine HomePath with the version configuration, so they need both to be
 * set.
 */
using System;
using System.Diagnostics;

using SourceTree.Model.Dvcss;
using SourceTree.Utils;

using System.Linq.Expressions;

namespace SourceTree.Model.Dvcss
{
    public class DvcsInstallationConfiguration : IDvcsInstallationConfiguration
    {
        public DvcsInstallationConfiguration()
        {
        }

        public DvcsInstallationConfiguration(string homePath)
            : this()
        {
            Require.ArgumentNotNull(() => homePath);
            HomePath = homePath;
        }

        public DvcsInstallationConfiguration(string homePath, string actualVersion) 
            : this(homePath)
        {
            Require.ArgumentNotNull(() => actualVersion);
            ActualVersion = actualVersion;
        }

        public DvcsInstallationConfiguration(string homePath, string actualVersion, IDvcsVersionConfiguration versionConfiguration) 
            : this(homePath, actualVersion)
        {
            Require.ArgumentNotNull(() => versionConfiguration);
            VersionConfiguration = versionConfiguration;
        }

        public IDvcsVersionConfiguration VersionConfiguration { get; }
        public string HomePath { get; }
        public string ActualVersion { get; }

        /// <summary>
        /// Reads VersionConfiguration, so it throws on an instance built without one.
        /// </summary>
        public string ExePath => FileHelper.CombinePath(HomePath, VersionConfiguration.ExePath);
        public string ExeFolder => FileHelper.CombinePath(HomePath, VersionConfiguration.ExeFolder);

        public virtual bool VerifyInstallation()
        {
            return FileHelper.DirectoryExists(HomePath)
                && FileHelper.FileExists(FileHelper.CombinePath(HomePath, VersionConfiguration.ExePath));
        }

        /// <summary>
        /// Returns null when the version configuration's command prompt file is not found under
        /// HomePath.
        /// </summary>
        public ProcessStartInfo GetPromptProcessStartInfo(string path)
        {
            ProcessStartInfo info = null;
            var cmdPath = FileHelper.CombinePath(HomePath, VersionConfiguration.CommandPrompt);
            if (FileHelper.FileExists(cmdPath))
            {
                info = new ProcessStartInfo(cmdPath);
                if (path != null)
                {
                    info.WorkingDirectory = path;
                }
                // The argument is set even when path is null, which gives --cd="".
                info.Arguments = string.Format("--cd=\"{0}\"", path);
            }

            return info;
        }

        public string PortableArchivePath { get; }
    }
}
