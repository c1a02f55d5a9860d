/*
 * Finds the external diff and merge programs picked in settings and hands their paths to every
 * enabled version-control handler. Each method reads the chosen tool id, looks up an executable
 * through registry entries and then a search of program folders, which may prompt the user. For
 * merges it also builds a quoted argument template. A found path is saved back to configuration,
 * and a missing one falls back to the last saved path. If that is empty too, the tool setting is
 * reset to the built-in tool. Both methods share this shape, so a lookup change for one tool
 * usually belongs in both.
 */
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Model.Dvcss;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;

namespace SourceTree.Utils
{
    public static class DiffMergeHelper
    {
        /// <summary>
        /// Each registry key and value-name pair below goes to FindApplicationByRegKey. The key
        /// string carries its hive prefix, and the value name picks the entry to read.
        /// </summary>
        private const string WinMergeRegKey = "HKEY_CURRENT_USER\\Software\\Thingamahoochie\\WinMerge";
        private const string WinMergeRegValue = "Executable";

        private const string KDiff3RegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\KDiff3\\diff-ext";
        private const string KDiff3RegValue = "diffcommand";

        private const string BeyondCompareRegKey = "HKEY_CURRENT_USER\\Software\\Scooter Software\\Beyond Compare";
        private const string BeyondCompareRegValue = "ExePath";

        private const string DiffMergeRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\SourceGear\\Common\\DiffMerge\\Installer";
        private const string DiffMergeRegValue = "Location";

        /// <summary>
        /// These two keys share one value name and are tried in order, the first key before the
        /// second.
        /// </summary>
        private const string TortoiseGitRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\TortoiseGit";
        private const string TortoiseSvnRegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\TortoiseSVN";
        private const string TortoiseGitTMergeValue = "TMergePath";
        private const string TortoiseSvnTMergeValue = "TMergePath";

        public static void ConfigureDiffTool(
            IDispatcher dispatcher,
            IDvcsManager dvcsManager,
            IApplicationManager applicationManager,
            IConfigurationManager configurationManager,
            bool promptUserIfNotFound)
        {
            string filename = null;
            // When the setting is unset, the id passed as the default is used, so a fresh
            // configuration starts by looking for that tool rather than the built-in one.
            var diffMergeTool = (DiffMergeTool)configurationManager.GetSettingValue(AppSettings.DiffTool, (int)DiffMergeTool.WinMerge);

            switch (diffMergeTool)
            {
                // The built-in choice does no lookup and leaves filename null. The null then leads
                // to the reset at the end, which writes the same built-in id again.
                case DiffMergeTool.Sourcetree:
                    break;
                case DiffMergeTool.WinMerge:
                    // The registry is tried first. The folder search, which prompts only when
                    // promptUserIfNotFound is true, runs only if the registry gives null or an
                    // empty string.
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(WinMergeRegKey, WinMergeRegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("WinMergeU.exe", "WinMerge", promptUserIfNotFound);
                    }
                    break;
                case DiffMergeTool.KDiff3:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(KDiff3RegKey, KDiff3RegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("kdiff3.exe", "KDiff3", promptUserIfNotFound);
                    }
                    break;
                case DiffMergeTool.P4Merge:
                    // Tools with no registry entry here rely on the program-folder search alone.
                    filename = applicationManager.FindApplicationSearchProgramFiles("p4merge.exe", "Perforce", promptUserIfNotFound);
                    break;
                case DiffMergeTool.AraxisMerge:
                    filename = applicationManager.FindApplicationSearchProgramFiles("compare.exe", "Araxis\\Araxis Merge", promptUserIfNotFound);
                    break;
                case DiffMergeTool.TortoiseMerge:
                    // This is a three-step chain: the first registry key, then the second, then a
                    // folder search. Each step runs only while filename is still null or empty.
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(TortoiseGitRegKey, TortoiseGitTMergeValue)))
                    {
                        filename = applicationManager.FindApplicationByRegKey(TortoiseSvnRegKey, TortoiseSvnTMergeValue);
                    }
                    if (string.IsNullOrEmpty(filename))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("TortoiseMerge.exe", "TortoiseGit\\bin", promptUserIfNotFound);
                    }
                    break;
                case DiffMergeTool.DiffMerge:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(DiffMergeRegKey, DiffMergeRegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("sgdm.exe", "SourceGear\\Common\\DiffMerge", promptUserIfNotFound);
                    }
                    break;
                case DiffMergeTool.BeyondCompare:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(BeyondCompareRegKey, BeyondCompareRegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("BCompare.exe", "Beyond Compare 3", promptUserIfNotFound);
                    }

                    if (!string.IsNullOrEmpty(filename))
                    {
                        // The located executable only anchors the folder. The path sent on is the
                        // sibling executable in the same directory, for example
                        // C:\Tools\App\BCompare.exe becomes C:\Tools\App\BComp.exe. With no
                        // directory part, filename is cleared so the saved-path fallback applies.
                        var directoryName = FileHelper.GetDirectoryName(filename);

                        if (directoryName != null)
                        {
                            filename = FileHelper.CombinePath(directoryName, "BComp.exe");
                        }
                        else
                        {
                            filename = null;
                        }
                    }
                    break;
                case DiffMergeTool.Custom:
                    // A custom command is taken from settings as is. If it is empty, the fallback
                    // below replaces it with the saved diff tool path.
                    filename = configurationManager.GetSettingValue(AppSettings.DiffCustomCmd, "");
                    break;
                // Unknown ids leave filename null and therefore use the saved path or get reset.
                default:
                    break;
            }

            // For any tool but the built-in one, a found path is stored, and an unresolved one is
            // replaced by the stored path. A tool found once thus keeps working when a later
            // lookup or prompt yields nothing.
            if (configurationManager.GetSettingValue(AppSettings.DiffTool, (int)DiffMergeTool.WinMerge) != (int)DiffMergeTool.Sourcetree)
            {
                if (string.IsNullOrEmpty(filename))
                {
                    filename = configurationManager.GetSettingValue(AppSettings.DiffToolPath, "");
                }
                else
                {
                    configurationManager.SetSettingValue(AppSettings.DiffToolPath, filename);
                }
            }

            // We found a diff tool, configure all the repositories
            if (!string.IsNullOrEmpty(filename))
            {
                // Diff handlers receive an empty argument string. Each enabled handler must
                // implement IExternalDiffSupport, because the cast is not checked.
                foreach (var dvcs in dvcsManager.Dvcses)
                {
                    if (!dvcs.IsEnabled)
                    {
                        continue;
                    }
                    
                    ((IExternalDiffSupport)dvcs.GetHandler()).ConfigureDiffTool(filename, string.Empty);
                }
            }
            else
            {
                // Resetting the stored id means the next call takes the built-in branch and skips
                // every lookup.
                configurationManager.SetSettingValue(AppSettings.DiffTool, (int)DiffMergeTool.Sourcetree);
            }
        }

        public static void ConfigureMergeTool(
            IDispatcher dispatcher,
            IDvcsManager dvcsManager,
            IApplicationManager applicationManager,
            IConfigurationManager configurationManager,
            bool promptUserIfNotFound)
        {
            string filename = null;
            string args = null;
            // An unset setting falls back to the same default id as the diff setting.
            var mergeTool = (DiffMergeTool)configurationManager.GetSettingValue(AppSettings.MergeTool, (int)DiffMergeTool.WinMerge);

            switch (mergeTool)
            {
                case DiffMergeTool.Sourcetree:
                // This id does no merge lookup. Because it is not the built-in id, the check below
                // loads the saved merge path and arguments. If the saved path is empty, the
                // setting is reset to the built-in tool.
                case DiffMergeTool.WinMerge:
                    break;
                case DiffMergeTool.KDiff3:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(KDiff3RegKey, KDiff3RegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("kdiff3.exe", "KDiff3", promptUserIfNotFound);
                    }
                    if (!string.IsNullOrEmpty(filename))
                    {
                        // In these verbatim strings each \"" becomes backslash and quote, so the
                        // stored text reads \"$BASE\" \"$LOCAL\" and so on. Arguments are set only
                        // when a path was found, so a missing path leaves args null.
                        args = @"\""$BASE\"" \""$LOCAL\"" \""$REMOTE\"" -o \""$MERGED\""";
                    }
                    break;
                case DiffMergeTool.P4Merge:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationSearchProgramFiles("p4merge.exe", "Perforce", promptUserIfNotFound)))
                    {
                        break;
                    }
                    args = @"\""$BASE\"" \""$LOCAL\"" \""$REMOTE\"" \""$MERGED\""";
                    break;
                case DiffMergeTool.AraxisMerge:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationSearchProgramFiles("compare.exe", "Araxis\\Araxis Merge", promptUserIfNotFound)))
                    {
                        break;
                    }
                    // Each template fixes its own placeholder order, which differs between tools.
                    // Here $LOCAL comes before $BASE, so keep each order as written.
                    args = @"-wait -merge -3 \""$LOCAL\"" \""$BASE\"" \""$REMOTE\"" \""$MERGED\""";
                    break;
                case DiffMergeTool.TortoiseMerge:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(TortoiseGitRegKey, TortoiseGitTMergeValue)))
                    {
                        filename = applicationManager.FindApplicationByRegKey(TortoiseSvnRegKey, TortoiseSvnTMergeValue);
                    }
                    if (string.IsNullOrEmpty(filename))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("TortoiseMerge.exe", "TortoiseGit\\bin", promptUserIfNotFound);
                    }
                    if (string.IsNullOrEmpty(filename))
                    {
                        break;
                    }
                    // The leading space is part of the stored argument text and reaches the
                    // handler unchanged.
                    args = @" -base:\""$BASE\"" -mine:\""$LOCAL\"" -theirs:\""$REMOTE\"" -merged:\""$MERGED\""";
                    break;
                case DiffMergeTool.DiffMerge:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(DiffMergeRegKey, DiffMergeRegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("sgdm.exe", "SourceGear\\Common\\DiffMerge", promptUserIfNotFound);
                    }
                    if (string.IsNullOrEmpty(filename))
                    {
                        break;
                    }
                    args = @"-merge -result=\""$MERGED\"" \""$LOCAL\"" \""$BASE\"" \""$REMOTE\""";
                    break;
                case DiffMergeTool.BeyondCompare:
                    if (string.IsNullOrEmpty(filename = applicationManager.FindApplicationByRegKey(BeyondCompareRegKey, BeyondCompareRegValue)))
                    {
                        filename = applicationManager.FindApplicationSearchProgramFiles("BCompare.exe", "Beyond Compare 3", promptUserIfNotFound);
                    }

                    if (!string.IsNullOrEmpty(filename))
                    {
                        var directoryName = FileHelper.GetDirectoryName(filename);

                        if (directoryName != null)
                        {
                            filename = FileHelper.CombinePath(directoryName, "BComp.exe");
                        }
                        else
                        {
                            filename = null;
                        }
                    }

                    if (string.IsNullOrEmpty(filename))
                    {
                        break;
                    }

                    // This case applies the same sibling-executable swap as the diff method before
                    // it sets the argument order.
                    args = @"\""$LOCAL\"" \""$REMOTE\"" \""$BASE\"" \""$MERGED\""";
                    break;
                case DiffMergeTool.Custom:
                    // Both custom values default to an empty string rather than null. A custom
                    // command with empty arguments therefore still passes the final null check.
                    filename = configurationManager.GetSettingValue(AppSettings.MergeCustomCmd, "");
                    args = configurationManager.GetSettingValue(AppSettings.MergeCustomArgs, "");
                    break;
            }

            // Path and arguments are saved or loaded together, so the stored pair always belongs
            // to the same tool. A fresh lookup overwrites both.
            if (configurationManager.GetSettingValue(AppSettings.MergeTool, (int)DiffMergeTool.WinMerge) != (int)DiffMergeTool.Sourcetree)
            {
                if (string.IsNullOrEmpty(filename))
                {
                    filename = configurationManager.GetSettingValue(AppSettings.MergeToolPath, "");
                    args = configurationManager.GetSettingValue(AppSettings.MergeToolArgs, "");
                }
                else
                {
                    configurationManager.SetSettingValue(AppSettings.MergeToolPath, filename);
                    configurationManager.SetSettingValue(AppSettings.MergeToolArgs, args);
                }
            }

            // An empty path counts as missing; arguments are tested only for null, so empty
            // arguments still reach every enabled system, while a missing path or missing arguments
            // turn the merge tool back to the built-in one.
            if (!string.IsNullOrEmpty(filename) && args != null)
            {
                // Each enabled handler is cast to IMergeSupport without a check. The two false
                // flags are passed unchanged to every handler.
                foreach (var dvcs in dvcsManager.Dvcses)
                {
                    if (!dvcs.IsEnabled)
                    {
                        continue;
                    }

                    ((IMergeSupport)dvcs.GetHandler()).ConfigureMergeTool(filename, args, false, false);
                }
            }
            else
            {
                // This is reached when no path was found and none was saved, or when the arguments
                // are still null. The next call then skips every lookup.
                configurationManager.SetSettingValue(AppSettings.MergeTool, (int)DiffMergeTool.Sourcetree);
            }
        }
    }
}
