/*
 * Flags with one bit each; for example, TopologicalOrder | IncludeMerges is 3.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum LogOptions
    {
        None = 0,
        TopologicalOrder = 1,
        IncludeMerges = 2,
        IncludeRemotes = 4,
        IncludeClosedBranches = 8,
        IncludeMultipleHeads = 16,
        IncludeLogStat = 32
    }
}
