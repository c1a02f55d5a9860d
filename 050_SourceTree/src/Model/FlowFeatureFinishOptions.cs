/*
 * Flags start at 2, with no member for 0 or 1.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum FlowFeatureFinishOptions
    {
        Rebase = (1 << 1),
        KeepBranch = (1 << 2),
        ForceDeleteBranch = (1 << 3)
    }
}
