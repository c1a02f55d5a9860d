/*
 * Drives the Mercurial repository handler against real repositories made by the shared HgFixture,
 * which xUnit injects once for the "hg" collection. Each test starts from F.NewRepo, a repository
 * at revision 0 that tracks a.txt and c.txt. It changes that repository through handler processes
 * or direct hg calls via F.Hg, then reads the outcome back through the handler's query methods or
 * the files on disk. Process lists are run with HgFixture.RunAll, and single processes with Run,
 * whose boolean result the tests assert.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.Shared;
using Xunit;

namespace SourceTree.Tests.Hg
{
    /// <summary>
    /// Mercurial jobs through the handler IDvcsManager gives for a repository's path, on repositories
    /// made here with Debian's hg.
    /// </summary>
    [Collection("hg")]
    public class HgJobTests
    {
        private readonly HgFixture F;

        public HgJobTests(HgFixture fixture) => F = fixture;

        [Fact]
        public async Task OpenedRepositoryReportsStatusAndSummary()
        {
            var repo = F.NewRepo();
            var handler = F.Handler(repo);
            Assert.IsType<RepoHandlerHg>(handler);
            // Each working-copy state is produced once: a.txt edited, b.txt added, c.txt removed
            // and d.txt left untracked. So every summary count is 1 and the copy is not clean.
            File.AppendAllText(Path.Combine(repo, "a.txt"), "three\n");
            HgFixture.Write(repo, "b.txt", "b\n");
            HgFixture.RunAll(handler.AddProcesses(repo, new[] {"b.txt"}));
            HgFixture.RunAll(handler.RemoveProcesses(repo, new[] {"c.txt"}));
            HgFixture.Write(repo, "d.txt", "d\n");

            var summary = handler.Summary(repo);
            Assert.Equal((1u, 1u, 1u, 1u, false), (summary.numFilesModified, summary.numFilesAdded, summary.numFilesRemoved, summary.numFilesUnknown, summary.isClean));
            Assert.Equal(new[] {"0"}, summary.parents);
            // Status rows are keyed by path; hg's removed state comes back as FileStatus.Deleted.
            var status = (await handler.GetFileStatus(repo, FileStatus.Default, false)).workingCopyStatus.ToDictionary(r => r.Filepath, r => r.Status);
            Assert.Equal(FileStatus.Modified, status["a.txt"]);
            Assert.Equal(FileStatus.Added, status["b.txt"]);
            Assert.Equal(FileStatus.Deleted, status["c.txt"]);
            Assert.Equal(FileStatus.Unknown, status["d.txt"]);

            // After hg mv the new name e.txt is reported as a single Renamed row.
            F.Hg(repo, "mv", "a.txt", "e.txt");
            Assert.Equal(FileStatus.Renamed, (await handler.GetFileStatus(repo, FileStatus.Default, false)).workingCopyStatus.Single(r => r.Filepath == "e.txt").Status);
        }

        [Fact]
        public void MercurialRunsWithNoGitComposed()
        {
            // Composes the container without the Git parts and enables hg support explicitly, so
            // the Mercurial handler must resolve on its own.
            using var container = HgFixture.Compose(F, withGit: false);
            var manager = container.GetExportedValue<IDvcsManager>();
            manager.EnableSupport("hg");
            Assert.IsType<RepoHandlerHg>(manager.GetRepositoryHandler(F.NewRepo()));
        }

        [Fact]
        public void LogCarriesLabels_DetailsBlameAndSearchReadTheCommits()
        {
            var repo = F.NewRepo();
            F.Commit(repo, "a.txt", "one\nTWO\n", "second change\n\nbody");
            // Tagging commits a .hgtags change, so the log holds three revisions: 2 (the tag
            // commit), 1 (the F.Commit above) and 0.
            F.Hg(repo, "tag", "-r", "0", "v1.0");
            F.Hg(repo, "bookmark", "-r", "1", "feature-x");
            var handler = F.Handler(repo);

            var log = handler.LogRevisions(repo, 0, 10, null, LogOptions.None, null).ToList();
            Assert.Equal(new[] {"2", "1", "0"}, log.Select(r => r.Revision));
            Assert.Equal("second change", log[1].MessageFirstLine);
            Assert.Equal("Test User <test@example.com>", log[1].Author);
            Assert.True(Math.Abs((DateTime.Now - log[1].Date).TotalHours) < 24);
            Assert.Contains(log[0].Labels, l => l.Label == "default" && l.Type == LabelType.Branch);
            Assert.Contains(log[1].Labels, l => l.Label == "feature-x" && l.Type == LabelType.Bookmark);
            Assert.Contains(log[2].Labels, l => l.Label == "v1.0" && l.Type == LabelType.Tag);
            // Asking with 1 and 1 instead of 0 and 10 yields only revision 1, the second-newest
            // row.
            Assert.Equal("1", handler.LogRevisions(repo, 1, 1, null, LogOptions.None, null).Single().Revision);

            var details = handler.GetCommitDetails(repo, log[1].CommitSHA);
            Assert.Equal("second change\n\nbody", details.message);
            // Parents come back in the same form as CommitSHA, here that of revision 0.
            Assert.Equal(new[] {log[2].CommitSHA}, details.parents);

            var blame = handler.Blame(repo, "a.txt", null).ToList();
            // Blame rows follow file lines: line one dates from revision 0 and TWO from revision
            // 1.
            Assert.Equal(new[] {"0", "1"}, blame.Select(b => b.Revision));
            Assert.Equal("TWO", blame[1].Content.Trim());

            var search = handler.GetSearchProcess(repo, "second", SearchMode.CommitMessage).RunThis();
            // The search process returns raw log text; each line goes through ParseLogLine,
            // unparsable lines come back null and are dropped, leaving the one commit whose
            // message contains "second".
            Assert.Equal(new[] {"1"}, search.Output.Split('\n').Select(handler.ParseLogLine).Where(r => r != null).Select(r => r.Revision));
        }

        [Fact]
        public void CommitOnANewBranch_BookmarksTagsAndUpdate()
        {
            var repo = F.NewRepo();
            var handler = F.Handler(repo);
            // A new named branch only enters history with the next commit, so b.txt is added and
            // committed before branches are listed.
            HgFixture.RunAll(handler.GetBranchProcesses(repo, "feature"));
            HgFixture.Write(repo, "b.txt", "b\n");
            HgFixture.RunAll(handler.AddProcesses(repo, new[] {"b.txt"}));
            // The message holds quotes and a newline, and the round trip below checks that it
            // reaches hg intact.
            Assert.True(handler.CommitProcess(repo, "say \"hi\"\nsecond line", null, default).Run());
            F.Hg(repo, "bookmark", "mark");

            Assert.Equal("say \"hi\"\nsecond line", handler.GetLatestCommitDetails(repo).message);
            Assert.Equal("feature", handler.CurrentBranch(repo));
            Assert.Equal(new[] {"default", "feature"}, handler.GetBranches(repo).OrderBy(b => b));
            // Only labels on the working copy's parent are kept: the named branch and the bookmark
            // made right after the commit.
            var full = handler.GetBranchesFull(repo).Where(b => b.IsCurrent).Select(b => (b.FriendlyName, b.LabelType));
            Assert.Equal(new[] {("feature", LabelType.Branch), ("mark", LabelType.Bookmark)}, full);

            // The two tag calls differ only in the last flag; the second tag is then removed by
            // name, leaving tip, which hg always lists, and v2.
            Assert.True(handler.GetTagProcess(repo, "v2", null, false, false).Run());
            Assert.True(handler.GetTagProcess(repo, "here", null, false, true).Run());
            Assert.Contains("here", handler.GetTags(repo));
            Assert.True(handler.GetRemoveTagProcess(repo, "here").Run());
            Assert.Equal(new[] {"tip", "v2"}, handler.GetTags(repo).OrderBy(t => t));

            // Going back to default removes b.txt, which exists only on the feature branch.
            HgFixture.RunAll(handler.GetUpdateProcesses(repo, "default", false));
            Assert.Equal("default", handler.CurrentBranch(repo));
            Assert.False(File.Exists(Path.Combine(repo, "b.txt")));
        }

        [Fact]
        public void PullAndPushAgainstASecondRepository()
        {
            var origin = F.NewRepo();
            var clone = F.NewFolder("clone");
            var handler = F.Handler(origin);
            Assert.True(handler.GetCloneProcess(origin, clone, handler.GetCloneOptions()).Run());
            // One commit made in origin after the clone gives the clone 1 incoming and 0 outgoing.
            F.Commit(origin, "a.txt", "upstream\n", "upstream");
            var cloneHandler = F.Handler(clone);

            Assert.True(cloneHandler.GetIncomingOutgoingChanges(clone, false, false, false, out var incoming, out var outgoing));
            Assert.Equal((1u, 0u), (incoming, outgoing));
            Assert.True(cloneHandler.GetPullProcess(clone, "default", HgPostPullMode.Update).Run());
            Assert.Equal("upstream\n", HgFixture.Read(clone, "a.txt"));

            // This commit is the clone's one outgoing change; it is pushed to default and then
            // read back as origin's tip.
            F.Commit(clone, "b.txt", "b\n", "downstream");
            Assert.Equal(1, cloneHandler.GetOutgoingChangesCount(clone, origin));
            Assert.True(cloneHandler.GetPushProcess(clone, "default").Run());
            Assert.Equal("downstream", handler.GetCommitDetails(origin, "tip").message);

            // Rewrites the clone's hgrc so it has both default and default-push; removing default
            // must leave default-push in place.
            HgFixture.Write(clone, ".hg/hgrc", $"[paths]\ndefault-push = {origin}\ndefault = {origin}\n[ui]\nverbose = false\n");
            cloneHandler.RemoveRemote(clone, "default");
            Assert.Equal(new[] { "default-push" }, cloneHandler.GetRemoteRepositories(clone).Keys);
            Assert.Equal("ann@https://hg.example.com/r", F.Manager.GetDvcs(RepoType.Mercurial).CurrentInstallationConfiguration.VersionConfiguration.GetCredentialsKey("hg.example.com", "ann", "https://hg.example.com/r"));
        }

        [Fact]
        public void ShelveIsCreatedListedAppliedAndDeleted()
        {
            var repo = F.NewRepo();
            var handler = F.Handler(repo);
            HgFixture.Write(repo, "a.txt", "shelved\n");

            // Shelving the edit leaves the working copy clean; the shelf name begins with the
            // given name but may carry more, so later calls use the listed name.
            Assert.True(handler.GetCreateStashProcess(repo, "wip", "notes", default).Run());
            Assert.True(handler.IsClean(repo));
            var shelf = Assert.Single(handler.ListStashes(repo)).Name;
            Assert.StartsWith("wip", shelf);
            Assert.Equal("a.txt", Assert.Single(handler.GetStashFileChanges(repo, shelf, handler.GetStashDiffProcess(repo, shelf))).Filepath);

            Assert.True(handler.GetApplyStashProcess(repo, shelf, false, default).Run());
            Assert.Equal("shelved\n", HgFixture.Read(repo, "a.txt"));
            handler.DeleteStash(repo, shelf);
            Assert.Empty(handler.ListStashes(repo));
        }

        [Fact]
        public void FailingCommandsReachTheCaller()
        {
            var repo = F.NewRepo();
            var handler = F.Handler(repo);

            // The update list holds a single process; its failure comes back as false, with hg's
            // message in ErrorOutput.
            var update = handler.GetUpdateProcesses(repo, "no-such-rev", false).Single();
            Assert.False(update.Run());
            Assert.Contains("unknown revision", update.ErrorOutput);
            // A failing blame yields an empty sequence, not an exception; the failure shows up in
            // the fixture's Failures log.
            Assert.Empty(handler.Blame(repo, "missing.txt", null));
            Assert.Contains(F.Failures, f => f.StartsWith("hg blame"));
            // hg refuses a tag name containing a space, so Run returns false.
            Assert.False(handler.GetTagProcess(repo, "bad name", null, false, false).Run());
        }
    }
}
