/*
 * Times a fixed sequence of read-only git queries against one repository and emits the timings,
 * plus hardware stats, as one RepoReadBenchmarkResult. RunReadOnlyBenchmark builds a cold
 * observable, so each subscription runs the whole sequence again on a thread-pool task and reports
 * percentages through the caller's progress sink. Each step goes through BenchmarkFunc or
 * BenchmarkFuncAsync. These wrap one handler call in a stopwatch, keep only the elapsed
 * milliseconds and discard the call's own result. Cancellation is checked only between steps.
 */
using SourceTree.Api.Benchmark.Models;
using SourceTree.Model;
using SourceTree.Repositories;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace SourceTree.Api.Benchmark
{
    /// <summary>
    /// Benchmarks provided git repository
    /// </summary>
    public class GitBenchmark
    {
        /// <summary>
        /// Checked in the constructor to be a git repository. Every step reads its Handler and
        /// Path, and the log and commit-details steps also read its CurrentBranch and
        /// CurrentRevision.
        /// </summary>
        private Repository _repo;

        public GitBenchmark(Repository repo)
        {
            // A null repository gets the same ArgumentException as a non-git one, not an
            // ArgumentNullException.
            if (repo == null || repo.RepoType != RepoType.Git)
                throw new ArgumentException("Repository must be using git");

            _repo = repo;
        }

        /// <summary>
        ///  Run cycle of read-only tests (no commits, reset, pull, etc) 
        /// </summary>
        /// <returns>Observable benchmark result</returns>
        public IObservable<RepoReadBenchmarkResult> RunReadOnlyBenchmark(IProgress<BenchmarkProgress> progress)
        {
            // Observable.Create cancels this token when the subscriber disposes its subscription.
            // Passing the token to Task.Run also keeps the body from starting if that has already
            // happened.
            return Observable.Create<RepoReadBenchmarkResult>(
                async (observer, cancelToken) => {
                    await Task.Run(async () => {
                        var benchmarkResult = new RepoReadBenchmarkResult();
                        progress.Report(new BenchmarkProgress(0, "Starting git repo benchmark..."));
                        // These checks stop the run only between steps; a handler call already
                        // under way runs to its end first.
                        cancelToken.ThrowIfCancellationRequested();

                        // get branches
                        progress.Report(new BenchmarkProgress(20, "Read all branches"));
                        // Steps run one after another, so each timing covers a single call; for
                        // example, a GetBranches call that takes 1.2 seconds stores 1200.
                        benchmarkResult.GetBranchesMs = BenchmarkFunc(() => _repo.Handler.GetBranches(_repo.Path));
                        benchmarkResult.GetRemoteBranchesMs = BenchmarkFunc(() => _repo.Handler.GetRemoteBranches(_repo.Path));
                        benchmarkResult.GetTrackingBranchesForPullMs = BenchmarkFunc(() => _repo.Handler.GetTrackingBranchesForPull(_repo.Path));
                        cancelToken.ThrowIfCancellationRequested();

                        // get summary
                        progress.Report(new BenchmarkProgress(30, "Read repo summary"));
                        benchmarkResult.GetSummaryMs = BenchmarkFunc(() => _repo.Handler.Summary(_repo.Path));
                        benchmarkResult.GetTagsMs = BenchmarkFunc(() => _repo.Handler.GetTags(_repo.Path));
                        benchmarkResult.GetCommitLabelsMs = BenchmarkFunc(() => _repo.Handler.GetAllCommitLabels(_repo.Path, LogOptions.IncludeRemotes));
                        cancelToken.ThrowIfCancellationRequested();

                        // logging
                        progress.Report(new BenchmarkProgress(40, "Log revisions"));
                        benchmarkResult.GetLogsMs = BenchmarkFunc(() => _repo.Handler.LogRevisions(_repo.Path, 0, 50, _repo.CurrentBranch, LogOptions.IncludeRemotes, null));
                        cancelToken.ThrowIfCancellationRequested();

                        // file statuses
                        progress.Report(new BenchmarkProgress(50, "Working copy file status"));
                        // The status call is asynchronous, so it uses the awaiting variant. The
                        // stopwatch spans the whole lambda, including the file count assignment.
                        benchmarkResult.GetFileStatusAllMs = await BenchmarkFuncAsync(async () => {
                            var status = await _repo.Handler.GetFileStatus(_repo.Path, FileStatus.Unknown, false, false);
                            // TotalFiles counts working-copy status entries; it gives context for
                            // the timings rather than being one of them.
                            benchmarkResult.TotalFiles = status.workingCopyStatus.Count;
                        });
                        cancelToken.ThrowIfCancellationRequested();

                        // remote repos
                        progress.Report(new BenchmarkProgress(60, "Read repo repos"));
                        benchmarkResult.GetRemoteReposMs = BenchmarkFunc(() => _repo.Handler.GetRemoteRepositories(_repo.Path));
                        cancelToken.ThrowIfCancellationRequested();

                        // getting stashes
                        progress.Report(new BenchmarkProgress(70, "List stashes"));
                        benchmarkResult.GetStashesMs = BenchmarkFunc(() => _repo.Handler.ListStashes(_repo.Path));
                        cancelToken.ThrowIfCancellationRequested();

                        // getting commit info
                        progress.Report(new BenchmarkProgress(80, "Get commit details"));
                        benchmarkResult.GetCommitDetailsMs = BenchmarkFunc(() => _repo.Handler.GetCommitDetails(_repo.Path, _repo.CurrentRevision, null));
                        cancelToken.ThrowIfCancellationRequested();

                        // getting hardware info
                        progress.Report(new BenchmarkProgress(90, "Getting hardware stats"));
                        // The WMI queries run after all git steps, so their cost never enters any
                        // git timing. WMI answers only on Windows; elsewhere there are no hardware stats.
                        benchmarkResult.HardwareStats = (OperatingSystem.IsWindows() ? HardwareInfoProvider.GetHardwareBenchmark() : Enumerable.Empty<IBenchmarkStat>()).ToList();

                        progress.Report(new BenchmarkProgress(100, "Finished"));

                        // The single result is pushed only after every step has run. A step that
                        // throws, cancellation included, ends the task before this line, so no
                        // partial result is emitted.
                        observer.OnNext(benchmarkResult);

                    }, cancelToken);
                });
        }

        /// <summary>
        /// Times one synchronous call by wall clock, so time spent waiting on I/O counts too.
        /// ElapsedMilliseconds is truncated, so a call of 0.8 ms records 0.
        /// </summary>
        private int BenchmarkFunc(Action a)
        {
            var sw = Stopwatch.StartNew();
            a();
            sw.Stop();
            return (int)sw.ElapsedMilliseconds;
        }

        /// <summary>
        /// Like BenchmarkFunc, but the stopwatch stops only after the returned task completes, so
        /// the asynchronous work is counted in full and not just the time taken to start it.
        /// </summary>
        private async Task<int> BenchmarkFuncAsync(Func<Task> a)
        {
            var sw = Stopwatch.StartNew();
            await a();
            sw.Stop();
            return (int)sw.ElapsedMilliseconds;
        }
    }
}
