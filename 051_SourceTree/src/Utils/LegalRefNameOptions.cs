using System;

namespace SourceTree.Utils
{
    [Flags]
    public enum LegalRefNameOptions
    {
        /// <summary>
        /// Zero means no option is set. HasFlag(Default) is true for every value.
        /// </summary>
        Default = 0,
        SlashPostfix = 1,
        Spaces = 2,
        NoSlashes = 3
    }
}
