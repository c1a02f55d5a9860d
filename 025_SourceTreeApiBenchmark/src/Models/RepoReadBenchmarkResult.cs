/*
 * Holds one benchmark run: the milliseconds each git query took, a working-copy file count, and
 * the hardware models.
 */
using System;
using System.Collections.Generic;

namespace SourceTree.Api.Benchmark.Models
{
    [Serializable]
    public class RepoReadBenchmarkResult
    {
        public int GetBranchesMs { get; set; }
        public int GetRemoteBranchesMs { get; set; }
        public int GetTrackingBranchesForPullMs { get; set; }
        public int GetSummaryMs { get; set; }
        public int GetTagsMs { get; set; }
        public int GetCommitLabelsMs { get; set; }
        public int GetStashesMs { get; set; }
        public int GetLogsMs { get; set; }
        public int GetCommitDetailsMs { get; set; }
        public int GetFileStatusAllMs { get; set; }
        public int GetRemoteReposMs { get; set; }
        /// <summary>
        /// A count, not a timing; it helps compare file-status times across repositories.
        /// </summary>
        public int TotalFiles { get; set; } //just for reference
        public List<IBenchmarkStat> HardwareStats { get; set; }
        /// <summary>
        /// GitBenchmark leaves these three at their defaults (null, null and false).
        /// </summary>
        public string SourceTreeVersion { get; set; }
        public string GitVersion { get; set; }
        public bool IsSystemGit { get; set; }
    }
}
