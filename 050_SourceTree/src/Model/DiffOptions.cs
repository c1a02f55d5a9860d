/*
 * The low two bits pick the diff content, read as opts & DiffContentMask; for example, 6 & 3 gives
 * DiffIndexAgainstRepo.
 */
using System;

namespace SourceTree.Model
{
    [Flags]
    public enum DiffOptions
    {
        DiffTreeAgainstRepo = 0,
        DiffTreeAgainstIndex = 1,
        DiffIndexAgainstRepo = 2,
        DiffContentMask = DiffTreeAgainstRepo | DiffTreeAgainstIndex | DiffIndexAgainstRepo,
        IgnoreWhitespace = 4,
        PatchAllowFuzzy = 8,
        None = 0
    }
}
