using System;
using System.Collections.Generic;
using SourceTree.Shared;

namespace SourceTree.Interfaces.DiffMergeTools
{
    /// <summary>
    /// Holds the chosen diff and merge tools and the list they come from.
    /// </summary>
    public interface IDiffMergeToolsManager
    {
        IDiffMergeTool DiffTool { get; }

        IDiffMergeTool MergeTool { get; }

        IEnumerable<IDiffMergeTool> DiffMergeTools { get; }

        /// <summary>
        ///     Gets a tool of a given type via a given predicate
        /// </summary>
        IDiffMergeTool GetTool(DiffMergeTool toolType, Func<IDiffMergeTool, bool> predicate);

        /// <summary>
        /// Saves both chosen tools together.
        /// </summary>
        void SaveConfig(IDiffMergeTool diffTool, IDiffMergeTool mergeTool);
    }
}
