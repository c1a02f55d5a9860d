/*
 * Builds one fixed list of tool descriptions per manager and resolves the diff tool and merge tool
 * the user chose. Each read of DiffTool or MergeTool reads the type, path and argument settings
 * for that role and applies them to the matching instance in that list, so those instances carry
 * state from one read to the next. SaveConfig writes the same three settings per role back and
 * then saves the configuration once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Shared;

namespace SourceTree.Interfaces.DiffMergeTools
{
    /// <summary>
    /// The known diff and merge tools; the chosen ones come from the DiffTool/MergeTool settings
    /// with the path and arguments saved beside them, else where the tool is found installed.
    /// </summary>
    [Export(typeof(IDiffMergeToolsManager))]
    public class DefaultDiffMergeToolsManager : IDiffMergeToolsManager
    {
        /// <summary>
        /// Verbatim string: each doubled quote is one quote, so the stored text has a backslash
        /// before every quote around $LOCAL and $REMOTE.
        /// </summary>
        private const string TwoFiles = @"\""$LOCAL\"" \""$REMOTE\""";

        [ImportingConstructor]
        public DefaultDiffMergeToolsManager(IApplicationManager applicationManager, IConfigurationManager configurationManager)
        {
            ConfigurationManager = configurationManager;
            var a = applicationManager;
            // OrderNo follows list position from 0 to 8, and entries with a null exe name are
            // never searched for. Only a null merge argument makes a tool diff-only, so the first
            // and last entries, whose arguments are empty strings, count as both diff and merge
            // tools, and the entry with OrderNo 1 is the one diff-only tool.
            DiffMergeTools = new List<IDiffMergeTool>
            {
                new DiffMergeToolInfo(a, DiffMergeTool.Sourcetree, "Sourcetree", 0, null, null, null, null, string.Empty, string.Empty),
                new DiffMergeToolInfo(a, DiffMergeTool.WinMerge, "WinMerge", 1, "WinMergeU.exe", "WinMerge", @"HKEY_CURRENT_USER\Software\Thingamahoochie\WinMerge", "Executable", TwoFiles, null),
                new DiffMergeToolInfo(a, DiffMergeTool.KDiff3, "KDiff3", 2, "kdiff3.exe", "KDiff3", @"HKEY_LOCAL_MACHINE\SOFTWARE\KDiff3\diff-ext", "diffcommand", TwoFiles,
                    @"\""$BASE\"" \""$LOCAL\"" \""$REMOTE\"" -o \""$MERGED\"""),
                new DiffMergeToolInfo(a, DiffMergeTool.P4Merge, "P4Merge", 3, "p4merge.exe", "Perforce", null, null, TwoFiles,
                    @"\""$BASE\"" \""$LOCAL\"" \""$REMOTE\"" \""$MERGED\"""),
                new DiffMergeToolInfo(a, DiffMergeTool.AraxisMerge, "Araxis Merge", 4, "compare.exe", @"Araxis\Araxis Merge", null, null, @"-wait -2 \""$LOCAL\"" \""$REMOTE\""",
                    @"-wait -merge -3 \""$LOCAL\"" \""$BASE\"" \""$REMOTE\"" \""$MERGED\"""),
                new DiffMergeToolInfo(a, DiffMergeTool.TortoiseMerge, "TortoiseMerge", 5, "TortoiseMerge.exe", @"TortoiseGit\bin", @"HKEY_LOCAL_MACHINE\SOFTWARE\TortoiseGit", "TMergePath",
                    @"-base:\""$LOCAL\"" -mine:\""$REMOTE\""", @" -base:\""$BASE\"" -mine:\""$LOCAL\"" -theirs:\""$REMOTE\"" -merged:\""$MERGED\"""),
                new DiffMergeToolInfo(a, DiffMergeTool.DiffMerge, "DiffMerge", 6, "sgdm.exe", @"SourceGear\Common\DiffMerge", @"HKEY_LOCAL_MACHINE\SOFTWARE\SourceGear\Common\DiffMerge\Installer", "Location", TwoFiles,
                    @"-merge -result=\""$MERGED\"" \""$LOCAL\"" \""$BASE\"" \""$REMOTE\"""),
                new DiffMergeToolInfo(a, DiffMergeTool.BeyondCompare, "Beyond Compare", 7, "BCompare.exe", "Beyond Compare 3", @"HKEY_CURRENT_USER\Software\Scooter Software\Beyond Compare", "ExePath", TwoFiles,
                    @"\""$LOCAL\"" \""$REMOTE\"" \""$BASE\"" \""$MERGED\"""),
                new DiffMergeToolInfo(a, DiffMergeTool.Custom, "Custom", 8, null, null, null, null, string.Empty, string.Empty),
            };
        }

        public IConfigurationManager ConfigurationManager { get; }

        /// <summary>
        /// The same instances are returned on every read, so the paths and arguments that Chosen
        /// sets stay on them.
        /// </summary>
        public IEnumerable<IDiffMergeTool> DiffMergeTools { get; }

        /// <summary>
        /// Recomputed from the current settings on each read; null when the saved type names no
        /// tool that can diff.
        /// </summary>
        public IDiffMergeTool DiffTool => Chosen(AppSettings.DiffTool, AppSettings.DiffToolPath, AppSettings.DiffToolArgs, true);

        public IDiffMergeTool MergeTool => Chosen(AppSettings.MergeTool, AppSettings.MergeToolPath, AppSettings.MergeToolArgs, false);

        /// <summary>
        /// Filters by type first, then takes the first tool that passes the predicate; a null
        /// predicate makes FirstOrDefault throw ArgumentNullException.
        /// </summary>
        public IDiffMergeTool GetTool(DiffMergeTool toolType, Func<IDiffMergeTool, bool> predicate)
            => DiffMergeTools.Where(t => t.ToolType == toolType).FirstOrDefault(predicate);

        /// <summary>
        /// A null tool leaves that role's settings as they are, and each role saves only its own
        /// argument string. Null paths and arguments are stored as empty strings, which Chosen
        /// reads as not set.
        /// </summary>
        public void SaveConfig(IDiffMergeTool diffTool, IDiffMergeTool mergeTool)
        {
            if (diffTool != null)
            {
                ConfigurationManager.SetSettingValue(AppSettings.DiffTool, diffTool.ToolType);
                ConfigurationManager.SetSettingValue(AppSettings.DiffToolPath, diffTool.ToolPath ?? string.Empty);
                ConfigurationManager.SetSettingValue(AppSettings.DiffToolArgs, diffTool.DiffCommandArgs ?? string.Empty);
            }
            if (mergeTool != null)
            {
                ConfigurationManager.SetSettingValue(AppSettings.MergeTool, mergeTool.ToolType);
                ConfigurationManager.SetSettingValue(AppSettings.MergeToolPath, mergeTool.ToolPath ?? string.Empty);
                ConfigurationManager.SetSettingValue(AppSettings.MergeToolArgs, mergeTool.MergeCommandArgs ?? string.Empty);
            }
            ConfigurationManager.SaveSettings();
        }

        private IDiffMergeTool Chosen(string toolSetting, string pathSetting, string argsSetting, bool diff)
        {
            // A missing type setting falls back to DiffMergeTool.WinMerge. A type whose tool
            // cannot serve this role gives null, for example a merge setting that names the
            // diff-only entry.
            var tool = GetTool(ConfigurationManager.GetSettingValue(toolSetting, DiffMergeTool.WinMerge), t => diff ? t.IsDiffTool : t.IsMergeTool);
            if (tool == null)
                return null;
            // A saved path always wins and goes through the ToolPath setter, which marks it manual
            // when it differs from the found default. With no saved path, a search runs only while
            // the tool still has no path, so a failed search is repeated on the next read.
            var path = ConfigurationManager.GetSettingValue(pathSetting, string.Empty);
            if (!string.IsNullOrEmpty(path))
                tool.ToolPath = path;
            else if (string.IsNullOrEmpty(tool.ToolPath))
                tool.TryFindApplication();
            // Saved arguments replace the built-in ones on the shared instance. An empty setting
            // keeps whatever the instance holds, which may be an earlier override rather than the
            // built-in default.
            var args = ConfigurationManager.GetSettingValue(argsSetting, string.Empty);
            if (!string.IsNullOrEmpty(args))
            {
                if (diff)
                    tool.DiffCommandArgs = args;
                else
                    tool.MergeCommandArgs = args;
            }
            return tool;
        }
    }
}
