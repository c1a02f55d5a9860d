/*
 * Describes the Git 2.x installation to the rest of the program through two MEF exports: once
 * among all IGitVersionConfiguration parts, and once under the contract name for the embedded
 * default. The configuration manager given to the importing constructor goes to the base class and
 * is read back only for the download location. Every other member is a fixed string or a fixed
 * choice by platform.
 */
using System;
using System.ComponentModel.Composition;
using SourceTree.Configuration;

namespace SourceTree.Dvcss
{
    /// <summary>
    /// Settings for Git 2.x: the Windows layout of Git for Windows (cmd\git.exe, usr\bin for the GNU
    /// tools); elsewhere git sits in bin under its prefix.
    /// </summary>
    [Export(typeof(IGitVersionConfiguration))]
    [Export("DefaultEmbeddedVersion", typeof(IGitVersionConfiguration))]
    public class GitVersionTwoConfiguration : AbstractGitVersionConfiguration
    {
        public const string RequiredGitFlowVersion = "1.9.0";
        public const string EmbeddedVersion = "2.39.1";
        public const string DefaultFullVersion = EmbeddedVersion;

        [ImportingConstructor]
        public GitVersionTwoConfiguration(IConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        /// <summary>
        /// The regex is anchored at the start of the version output. For example, "git version
        /// 2.40.0.windows.1" matches, but "git version 1.9.5" does not.
        /// </summary>
        public override string CompatibilityVersion => @"^git version 2\.";

        public override string DvcsFolderName => ".git";

        public override string ExePath => OperatingSystem.IsWindows() ? @"cmd\git.exe" : "bin/git";

        /// <summary>
        /// The relative part is resolved against the configured root by Uri rules. A root without a
        /// trailing "/" loses its last segment before the archive path is added.
        /// </summary>
        public override Uri DownloadUrl => new Uri(new Uri(ConfigurationManager.GetSettingValue("DownloadUrlRoot", "https://downloads.example/software/sourcetree/windows/")), $"git/git_{EmbeddedVersion}.7z");

        public override string CommandPrompt => "git-bash.exe";

        public override string WindowsGnuExeFolder => @"usr\bin";

        public override string GnuExe32BitFolder => @"mingw32\bin";

        public override string GnuExe64BitFolder => @"mingw64\bin";
    }
}
