/*
 * Describes one known tool and finds its executable. TryFindApplication asks the application
 * manager for a registry value first, then for a program folder search, and records the result as
 * both the default and the current path. The ToolPath setter compares later values with that
 * default to tell a user's choice from a found path.
 */
using System.IO;
using SourceTree.Applications;
using SourceTree.Shared;

namespace SourceTree.Interfaces.DiffMergeTools
{
    /// <summary>
    /// A known tool: where it is looked for (a registry value, then a program folder) and the
    /// arguments git and hg substitute ($LOCAL, $REMOTE, $BASE, $MERGED); a tool without merge
    /// arguments is offered only for diffs.
    /// </summary>
    public class DiffMergeToolInfo : IDiffMergeTool
    {
        private readonly IApplicationManager _applicationManager;
        private readonly string _exeName;
        private readonly string _programFolder;
        private readonly string _regKey;
        private readonly string _regValue;
        /// <summary>
        /// Backing field that lets TryFindApplication store a found path without going through the
        /// setter and its manual flag.
        /// </summary>
        private string _toolPath;

        public DiffMergeToolInfo(IApplicationManager applicationManager, DiffMergeTool type, string label, int orderNo, string exeName, string programFolder,
            string regKey, string regValue, string diffArgs, string mergeArgs)
        {
            _applicationManager = applicationManager;
            ToolType = type;
            Label = label;
            OrderNo = orderNo;
            _exeName = exeName;
            _programFolder = programFolder;
            _regKey = regKey;
            _regValue = regValue;
            DiffCommandArgs = diffArgs;
            MergeCommandArgs = mergeArgs;
            // Null, not empty, marks a missing role: empty arguments still make a tool usable for
            // that role.
            IsDiffTool = diffArgs != null;
            IsMergeTool = mergeArgs != null;
        }

        public string DefaultToolPath { get; private set; }

        public string DiffCommandArgs { get; set; }

        public bool IsDiffTool { get; }

        public bool IsMergeTool { get; }

        public bool IsSelectable => true;

        public bool IsToolPathManualSet { get; private set; }

        public object Label { get; }

        public string MergeCommandArgs { get; set; }

        public int OrderNo { get; }

        public string ToolPath
        {
            get => _toolPath;
            set
            {
                _toolPath = value;
                // The path counts as manual only when it is non-empty and differs from the found
                // default in a case-sensitive ordinal comparison. With default C:\A\t.exe, setting
                // that same string gives false, D:\t.exe gives true, and an empty string gives
                // false.
                IsToolPathManualSet = !string.IsNullOrEmpty(value) && value != DefaultToolPath;
            }
        }

        public DiffMergeTool ToolType { get; }

        public void TryFindApplication(bool promptUser = false)
        {
            // No executable name means nothing to search for, and a manual path is never
            // overwritten by a search.
            if (_exeName == null || IsToolPathManualSet)
                return;
            // The registry value is used as the path as it stands, without checking that the file
            // exists.
            var found = _regKey == null ? null : _applicationManager.FindApplicationByRegKey(_regKey, _regValue);
            if (string.IsNullOrEmpty(found))
                found = _applicationManager.FindApplicationSearchProgramFiles(_exeName, _programFolder, promptUser);
            // Beyond Compare is found by BCompare.exe; BComp.exe beside it is the one that waits.
            if (ToolType == DiffMergeTool.BeyondCompare && !string.IsNullOrEmpty(found))
                found = Path.Combine(Path.GetDirectoryName(found) ?? string.Empty, "BComp.exe");
            // Setting both leaves IsToolPathManualSet false; when nothing is found, both become
            // null and any earlier found path is cleared.
            DefaultToolPath = found;
            _toolPath = found;
        }
    }
}
