/*
 * One comparer serves every sort order, chosen once by the sorting value passed in. Null records
 * sort first, and path order breaks ties in the status and checked sorts.
 */
using System;
using System.Collections.Generic;
using SourceTree.Model;
using SourceTree.Shared;

namespace SourceTree.ViewModel.FileLists;

/// <summary>
/// Orders file records as the file lists show them for a sort description.
/// </summary>
public class FileStatusComparer : IComparer<FileStatusRecord>
{
    private readonly FileStatusSorting _sorting;

    public FileStatusComparer(FileStatusSorting sorting)
    {
        _sorting = sorting;
    }

    public int Compare(FileStatusRecord x, FileStatusRecord y)
    {
        if (ReferenceEquals(x, y)) return 0;
        if (x == null) return -1;
        if (y == null) return 1;
        // Paths are compared case-insensitively in the current culture; this is both the default
        // order and the tie-breaker.
        var byPath = StringComparer.CurrentCultureIgnoreCase.Compare(x.Filepath, y.Filepath);
        switch (_sorting)
        {
            case FileStatusSorting.PathAlphabeticallyReversed: return -byPath;
            case FileStatusSorting.FileNameAlphabetically: return StringComparer.CurrentCultureIgnoreCase.Compare(x.Filename, y.Filename);
            case FileStatusSorting.FileNameAlphabeticallyReversed: return -StringComparer.CurrentCultureIgnoreCase.Compare(x.Filename, y.Filename);
            case FileStatusSorting.FileStatus: return x.Status != y.Status ? x.Status.CompareTo(y.Status) : byPath;
            // Comparing y to x puts checked records (true) before unchecked ones.
            case FileStatusSorting.CheckedUnchecked: return x.Checked != y.Checked ? y.Checked.CompareTo(x.Checked) : byPath;
            // Every pair compares equal, so the resulting order is up to the sort that uses this
            // comparer.
            case FileStatusSorting.Nothing: return 0;
            // Any sorting value not listed above orders by path.
            default: return byPath;
        }
    }
}
