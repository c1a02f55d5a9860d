/*
 * Immutable progress report holding a percentage and a status message.
 */
using System;

namespace SourceTree.Api.Benchmark.Models
{
    /// <summary>
    /// Tells users current Benchmarking progress
    /// </summary>
    public struct BenchmarkProgress
    {
        public int Progress { get; private set; }
        public string Text { get; private set; }

        /// <summary>
        /// this() zero-initializes the struct before the auto-properties are assigned.
        /// </summary>
        public BenchmarkProgress(int progress, string text)
            : this()
        {
            Progress = progress;
            Text = text;
        }
    }
}
