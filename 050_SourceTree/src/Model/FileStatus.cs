/*
 * Flags with one bit per status plus composite masks written as decimal literals. A new single bit
 * joins a mask only if that mask's literal is changed. Placeholder and FromSettings are both 0.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum FileStatus
    {
        Placeholder = 0,
        Clean = 1 << 0,
        Modified = 1 << 1,
        Added = 1 << 2,
        Deleted = 1 << 3,
        MergeConflicted = 1 << 4,
        MergeResolved = 1 << 5,
        Missing = 1 << 6,
        Unknown = 1 << 7,
        Ignored = 1 << 8,
        Renamed = 1 << 9,
        Copied = 1 << 10,
        SubrepoTrackedCommitChanged = 1 << 13,
        Default = 9982,
        AllModified = 9854,
        All = 65535,
        AllExceptIgnored = 65279,
        Pending = 65278,
        FromSettings = 0,
        PatchExcluding = 388,
        UnderSourceControl = 65143,
        Binary = 1 << 11
    }
}
