/*
 * Locates tool executables and keeps the list of executables the user picked. A registry value is
 * read only on Windows, and any failure there ends as null. The folder search tries the saved
 * picked paths first, then each program folder root joined with the likely sub-folder. The picked
 * list is one StringCollection setting held by the injected configuration manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.Configuration;
using SourceTree.Logging;

namespace SourceTree.Applications
{
    /// <summary>
    /// Finds tools by a registry value (Windows), among the paths the user picked by hand
    /// ("UserPickedApps"), then under the program folders' likely sub-folder.
    /// </summary>
    [Export(typeof(IApplicationManager))]
    public class DefaultApplicationManager : IApplicationManager
    {
        private const string UserPickedAppsSettingName = "UserPickedApps";
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DefaultApplicationManager));

        [ImportingConstructor]
        public DefaultApplicationManager(IConfigurationManager configurationManager)
        {
            ConfigurationManager = configurationManager;
        }

        public IConfigurationManager ConfigurationManager { get; }

        public string FindApplicationByRegKey(string key, string name)
        {
            // Off Windows the caller gets null and can fall back to the folder search.
            if (!OperatingSystem.IsWindows())
                return null;
            try
            {
                // A missing key or value gives null, and a value that is not a string, such as a
                // DWORD, becomes null through the as cast.
                return Microsoft.Win32.Registry.GetValue(key, name, null) as string;
            }
            catch (Exception e)
            {
                Logger.LogDebug("Registry lookup of [{0}] {1} failed: {2}", key, name, e.Message);
                return null;
            }
        }

        public string FindApplicationSearchProgramFiles(string appFileName, string likelyProgramFilesFolder)
            => FindApplicationSearchProgramFiles(appFileName, likelyProgramFilesFolder, false, false);

        public string FindApplicationSearchProgramFiles(string appFileName, string likelyProgramFilesFolder, bool promptUserIfNotFound)
            => FindApplicationSearchProgramFiles(appFileName, likelyProgramFilesFolder, promptUserIfNotFound, false);

        /// <summary>
        /// Picking a file needs a window: no prompt is shown here, so a tool not found stays null.
        /// </summary>
        public string FindApplicationSearchProgramFiles(string appFileName, string likelyProgramFilesFolder, bool promptUserIfNotFound, bool promptUserAlways)
        {
            // The first saved path whose file name matches ignoring case and which still exists
            // wins: a saved D:\Tools\tool.exe answers a request for TOOL.EXE, while a deleted one
            // is skipped.
            var picked = LoadUserPickedApps().FirstOrDefault(p => string.Equals(Path.GetFileName(p), appFileName, StringComparison.OrdinalIgnoreCase) && File.Exists(p));
            if (picked != null)
                return picked;
            // GetFolderPath gives an empty string for a folder the platform lacks, and those roots
            // are dropped; Distinct stops one folder from being searched twice.
            var roots = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Select(Environment.GetFolderPath)
                .Append(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs"))
                .Where(r => !string.IsNullOrEmpty(r)).Distinct();
            foreach (var root in roots)
            {
                // The sub-folder is written with backslashes, so A\B becomes A/B on Linux; a null
                // sub-folder searches the whole root.
                var folder = Path.Combine(root, (likelyProgramFilesFolder ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar));
                if (!Directory.Exists(folder))
                    continue;
                try
                {
                    // The first match in enumeration order is taken, and appFileName is a search
                    // pattern, so wildcards in it would match too.
                    var found = Directory.EnumerateFiles(folder, appFileName, new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, MatchCasing = MatchCasing.CaseInsensitive }).FirstOrDefault();
                    if (found != null)
                        return found;
                }
                catch (Exception e)
                {
                    // A root that throws is logged and the next root is tried.
                    Logger.LogDebug("Searching [{0}] failed: {1}", folder, e.Message);
                }
            }
            return null;
        }

        public string GetVersionFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return null;
            var info = FileVersionInfo.GetVersionInfo(filePath);
            return $"{info.FileMajorPart}.{info.FileMinorPart}.{info.FileBuildPart}.{info.FilePrivatePart}";
        }

        public void ClearUserPickedApps() => SaveUserPickedApps(new List<string>());

        /// <summary>
        /// A missing setting becomes an empty list, so callers never get null.
        /// </summary>
        public List<string> LoadUserPickedApps()
            => ConfigurationManager.GetSettingValue<StringCollection>(UserPickedAppsSettingName, null)?.Cast<string>().ToList() ?? new List<string>();

        public void SaveUserPickedApps(List<string> list)
        {
            // This only sets the value; it does not call SaveSettings.
            var apps = new StringCollection();
            apps.AddRange(list.ToArray());
            ConfigurationManager.SetSettingValue(UserPickedAppsSettingName, apps);
        }
    }
}
