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
        NoSlashes = 4,
        /// <summary>
        /// The callers' names: slashes and dots are legal by default, a path (a flow prefix such as
        /// "feature/") may end in a slash, and None allows neither slashes nor spaces.
        /// </summary>
        AllowSlashes = Default,
        AllowDots = Default,
        AllowPath = SlashPostfix,
        AllowPathSeparators = SlashPostfix,
        AllowTrailingSlash = SlashPostfix,
        None = NoSlashes
    }
}
