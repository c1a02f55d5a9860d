/*
 * Commit, NoFastForward and IncludeLog share MergeOptions' values.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum PullOptions
    {
        Commit = 1,
        NoFastForward = 2,
        Rebase = 4,
        IncludeLog = 8
    }
}
