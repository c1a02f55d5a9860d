/*
 * Holds a read-only snapshot of repository statistics that is filled once through the constructor.
 * Authors are copied into an observable collection for binding, and disk size arrives in KiB and
 * is stored as MiB.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SourceTree.Model
{
    public class RepoDetails
    {
        public ObservableCollection<RepoInfoAuthor> Authors { get; }

        public DateTime FirstCommit { get; }
        public DateTime LastCommit { get; }
        public int FileCount { get; }
        public int BranchCount { get; }
        public int TagCount { get; }
        public int CommitCount { get; }
        public float SizeOnDiskMiB { get; }

        /// <summary>
        /// The parameter order differs from the property order: branchCount, tagCount, fileCount,
        /// commitCount. Size is divided by 1024, so 1536 KiB becomes 1.5 MiB.
        /// </summary>
        public RepoDetails(IList<RepoInfoAuthor> authors, DateTime firstCommit, DateTime lastCommit, int branchCount, int tagCount, int fileCount, int commitCount, float sizeOnDiskKiB)
        {
            // The list is copied, so later changes to the caller's list do not show here.
            Authors = new ObservableCollection<RepoInfoAuthor>(authors);
            FirstCommit = firstCommit;
            LastCommit = lastCommit;
            BranchCount = branchCount;
            TagCount = tagCount;
            FileCount = fileCount;
            CommitCount = commitCount;
            // strictly speaking this should be in bytes / 1048576, but the Windows UI uses binary
            // 1024 MB = 1 GB
            // not 976.56 MB, so binary KiB should be / 1024
            SizeOnDiskMiB = (sizeOnDiskKiB) / 1024f;
        }

    }

    /// <summary>
    /// Holds one author's commit count for the Authors collection.
    /// </summary>
    public class RepoInfoAuthor
    {
        public string Author { get; }
        public int CommitCount { get; }

        public RepoInfoAuthor(string author, int commitCount)
        {
            Author = author;
            CommitCount = commitCount;
        }
    }
}
