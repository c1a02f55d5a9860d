/*
 * Contract for one external diff or merge tool. It holds the tool path, diff and merge argument
 * strings, capability flags, label and order. TryFindApplication locates the tool and can prompt
 * the user.
 */
using SourceTree.Shared;

namespace SourceTree.Interfaces.DiffMergeTools
{
    public interface IDiffMergeTool
    {
        string DefaultToolPath { get; }

        string DiffCommandArgs { get; set; }

        bool IsDiffTool { get; }

        bool IsMergeTool { get; }

        bool IsSelectable { get; }

        bool IsToolPathManualSet { get; }

        object Label { get; }

        string MergeCommandArgs { get; set; }

        int OrderNo { get; }

        string ToolPath { get; set; }

        DiffMergeTool ToolType { get; }

        void TryFindApplication(bool promptUser = false);
    }
}
