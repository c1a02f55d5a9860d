/*
 * Bit flags combined with |; for example, Amend | Signoff is 5.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum CommitOptions
    {
        Amend = 1,
        CommitAll = 2,
        Signoff = 4,
        NoVerify = 8,
        Sign = 16
    }
}
