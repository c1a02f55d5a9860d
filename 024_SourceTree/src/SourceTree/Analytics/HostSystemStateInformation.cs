/*
 * Carries one snapshot of host and repository counts, settings and versions, which is passed as a
 * whole to IAnalyticsSubmissionService.InitialiseCache. The constructor stores each argument in a
 * get-only property with no checks, so nulls pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SourceTree.Analytics
{
    public class HostSystemStateInformation
    {
        /// <summary>
        /// Takes 19 positional arguments, several of them adjacent ints or strings, so swapping two
        /// of the same type still compiles. Named arguments at call sites guard against that.
        /// </summary>
        public HostSystemStateInformation(DateTime timeStamp, string osVersion, string resolution,
            CultureInfo cultureInfo, string sourceTreeLanguage, System.Version version, int totalGitCount,
            int totalHgCount, int gitSvnInteropCount, int hgSvnInteropCount, Dictionary<string, int> remoteCounts,
            int stagingMode, int fsViewMode, List<string> owners, int customActionCount, string embeddedOrSystemGit,
            string embeddedOrSystemHg, int bookmarkCount, Dictionary<string, string> dvcsVersionDetails)
        {
            Resolution = resolution;
            CultureInfo = cultureInfo;
            TimeStamp = timeStamp;
            OsVersion = osVersion;
            SourceTreeLanguage = sourceTreeLanguage;
            Version = version;
            TotalGitCount = totalGitCount;
            TotalHgCount = totalHgCount;
            GitSvnInteropCount = gitSvnInteropCount;
            HgSvnInteropCount = hgSvnInteropCount;
            RemoteCounts = remoteCounts;
            StagingMode = stagingMode;
            FsViewMode = fsViewMode;
            Owners = owners;
            CustomActionCount = customActionCount;
            EmbeddedOrSystemGit = embeddedOrSystemGit;
            EmbeddedOrSystemHg = embeddedOrSystemHg;
            BookmarkCount = bookmarkCount;
            DvcsVersionDetails = dvcsVersionDetails;
        }

        public string Resolution { get; }

        /// <summary>
        /// The property shares its name with its type; C# resolves either meaning from context.
        /// </summary>
        public CultureInfo CultureInfo { get; }

        public DateTime TimeStamp { get; }

        public string OsVersion { get; }

        public string SourceTreeLanguage { get; }

        public System.Version Version { get; }

        public int TotalGitCount { get; }

        public int TotalHgCount { get; }

        public int GitSvnInteropCount { get; }

        public int HgSvnInteropCount { get; }

        /// <summary>
        /// The two dictionaries and the Owners list are stored by reference, not copied. Later
        /// changes by whoever built them therefore show through these getters, even though the
        /// properties are get-only.
        /// </summary>
        public Dictionary<string, int> RemoteCounts { get; }

        public int StagingMode { get; }

        public int FsViewMode { get; }

        public List<string> Owners { get; }

        public int CustomActionCount { get; }

        public string EmbeddedOrSystemGit { get; }

        public string EmbeddedOrSystemHg { get; }

        public int BookmarkCount { get; }

        public Dictionary<string, string> DvcsVersionDetails { get; }
    }
}
