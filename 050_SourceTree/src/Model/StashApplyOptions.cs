/*
 * Flags where None is 0 and ApplyToIndex is 1.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum StashApplyOptions
    {
        None,
        ApplyToIndex
    }
}
