/*
 * Flags 1, 2 and 8, with no member for 4.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum MergeOptions
    {
        Commit = 1,
        NoFastForward = 2,
        IncludeLog = 8
    }
}
