/*
 * Runs the read-only Git benchmark on a fresh fixture repository that holds one extra untracked
 * file. It collects every progress report in order and checks the progress sequence, the final
 * text, the file count and the hardware statistics count. It also checks that a
 * default-constructed Repository is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SourceTree.Api.Benchmark;
using SourceTree.Api.Benchmark.Models;
using SourceTree.Configuration;
using SourceTree.Model;
using SourceTree.Scheduler;
using SourceTree.Tests.Git;
using Xunit;

namespace SourceTree.Tests.Benchmark
{
    [Collection("git")]
    public class BenchmarkTests
    {
        private readonly GitFixture F;

        public BenchmarkTests(GitFixture fixture) => F = fixture;

        /// <summary>
        /// Report appends synchronously, so the reports are kept in the exact order they were made.
        /// Progress&lt;T&gt; would instead post them to a context.
        /// </summary>
        private class Steps : List<BenchmarkProgress>, IProgress<BenchmarkProgress>
        {
            public void Report(BenchmarkProgress value) => Add(value);
        }

        [Fact]
        public async Task ReadOnlyBenchmark_ReportsEachStepAndItsResult()
        {
            var path = F.NewRepo();
            GitFixture.Write(path, "new.txt", "untracked");
            var repo = new Repository(null, null, F.Handler(path), F.Container.GetExportedValue<IConfigurationManager>(), path, Empty.Of<IDispatcher>());
            var steps = new Steps();

            var result = await new GitBenchmark(repo).RunReadOnlyBenchmark(steps);

            Assert.Equal(new[] { 0, 20, 30, 40, 50, 60, 70, 80, 90, 100 }, steps.Select(s => s.Progress));
            Assert.Equal("Finished", steps.Last().Text);
            Assert.Equal(1, result.TotalFiles);
            // Three hardware statistics on Windows, none on other systems.
            Assert.Equal(OperatingSystem.IsWindows() ? 3 : 0, result.HardwareStats.Count);
            // A default-constructed Repository is rejected with an ArgumentException.
            Assert.Throws<ArgumentException>(() => new GitBenchmark(new Repository()));
        }
    }
}
