/*
 * Flags 1 to 16, combined with |, where None is 0.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum StashCreateOptions
    {
        KeepIndex = 1,
        IncludeUntracked = 2,
        All = 4,
        AddRemove = 8,
        OnlyStagedOrSelected = 16,
        None = 0
    }
}
