/*
 * Runs two repository services against real Git repositories from the shared Git fixture. The diff
 * test writes a shell script as the tool, chooses it through the settings and the diff-tool
 * manager, and reads back what the script received. The monitor test composes the repository
 * monitor around a fake repository manager and collects the repository's Updated events in a
 * blocking queue. Both tests put back what they change in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using SourceTree.Configuration;
using SourceTree.Interfaces.DiffMergeTools;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Tests.Git;
using Xunit;

namespace SourceTree.Tests.App
{
    /// <summary>
    /// The services that act on a Git repository: the configured diff tool is launched with both
    /// versions of a file, and the monitor notices changes the repository does not ignore.
    /// </summary>
    [Collection("git")]
    public class GitServiceTests
    {
        private readonly GitFixture F;

        public GitServiceTests(GitFixture fixture) => F = fixture;

        [Fact]
        public void ConfiguredDiffToolLaunchedWithTheFiles()
        {
            // The script needs /bin/sh and Unix file modes, so on Windows the test returns early
            // and counts as passed.
            if (OperatingSystem.IsWindows()) return;
            var repo = F.NewRepo();
            var tool = Path.Combine(F.NewFolder("tool"), "mydiff");
            // The script writes its first two arguments, concatenated, to a file named after
            // itself plus ".out", so the test can read what the tool was given.
            File.WriteAllText(tool, "#!/bin/sh\ncat \"$1\" \"$2\" > \"$0.out\"\n");
            // Without the execute bit, the process could not be started.
            File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            using var container = AppParts.Compose(out _);
            var settings = container.GetExportedValue<IConfigurationManager>();
            settings.SetSettingValue(AppSettings.DiffTool, DiffMergeTool.KDiff3);
            // The path setting points the chosen tool at the script.
            settings.SetSettingValue(AppSettings.DiffToolPath, tool);
            try
            {
                // As AppRoot's startup tasks hand the chosen tool to each handler.
                var diffTool = container.GetExportedValue<IDiffMergeToolsManager>().DiffTool;
                var handler = (IExternalDiffSupport)F.Handler(repo);
                handler.ConfigureDiffTool(diffTool.ToolPath, diffTool.DiffCommandArgs);
                // The working copy now differs from the repository's version of a.txt.
                GitFixture.Write(repo, "a.txt", "one\nthree\n");

                var process = handler.GetExternalDiffProcess(repo, "a.txt", DiffOptions.DiffTreeAgainstIndex);
                Assert.True(process.Run(), process.ErrorOutput);
                // The older side comes first: "one\ntwo\n" and then the working file's
                // "one\nthree\n", so $1 is the earlier version.
                Assert.Equal("one\ntwo\none\nthree\n", File.ReadAllText(tool + ".out"));
            }
            finally
            {
                // Resets both settings to WinMerge and an empty path whether or not the assertions
                // passed.
                settings.SetSettingValue(AppSettings.DiffTool, DiffMergeTool.WinMerge);
                settings.SetSettingValue(AppSettings.DiffToolPath, string.Empty);
            }
        }

        [Fact]
        public void MonitorNoticesChangedFilesNotIgnoredOnes()
        {
            var path = F.NewRepo();
            // Commits a rule ignoring *.log, so the write to logs/build.log below must raise no
            // update.
            F.Commit(path, ".gitignore", "*.log\n", "ignore logs");
            Directory.CreateDirectory(Path.Combine(path, "logs"));
            using var container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(DefaultRepositoryMonitorManager).Assembly), new TypeCatalog(typeof(DefaultConfigurationManager))));
            var repos = new List<Repository>();
            // The monitor is given repositories only through these two members. The second maps
            // each path to that repository's own ignore check. Both lambdas read repos at call
            // time, so the repository added below is seen.
            container.ComposeExportedValue(Fake.Of<IRepositoryManager>(
                ("GetAllRepositories", _ => repos),
                ("GetAllWatchableRepositoryPaths", _ => repos.ToDictionary(r => r.Path, r => (Func<string, bool>)r.IgnoreChangesToThisFilePath))));
            var repository = new Repository(null, null, F.Handler(path), container.GetExportedValue<IConfigurationManager>(), null) { Path = path };
            repos.Add(repository);
            var updates = new BlockingCollection<RepoUpdatedEventArgs>();
            repository.Updated += (s, e) => updates.Add(e);
            var monitor = container.GetExportedValue<IRepositoryMonitorManager>();
            // Starts the monitor, then refreshes so that it watches the listed paths.
            monitor.OnStartUp();
            monitor.RefreshFileSystemMonitoring();
            try
            {
                GitFixture.Write(path, "logs/build.log", "x");
                // Waits 1.5 s for an event after writing an ignored file. False shows only that
                // none arrived within that window.
                Assert.False(updates.TryTake(out _, 1500));

                GitFixture.Write(path, "src/b.txt", "new\n");
                Assert.True(updates.TryTake(out var changed, 5000));
                Assert.True(changed.WorkingCopyUpdated);
                // Waits and then drains the queue, so late events from the file write are not
                // taken for the commit's log update.
                Thread.Sleep(500);
                while (updates.TryTake(out _)) { }

                F.Git(path, "add", "src/b.txt");
                F.Git(path, "commit", "-q", "-m", "second");
                var logUpdated = false;
                // Takes events until one reports LogUpdated, or until 5 s pass with no event.
                while (!logUpdated && updates.TryTake(out var e, 5000))
                    logUpdated = e.LogUpdated;
                Assert.True(logUpdated);
            }
            finally
            {
                // Stops monitoring even when an assertion has failed.
                monitor.OnExit();
            }
        }
    }
}
