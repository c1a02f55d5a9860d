/*
 * Builds real repositories with GitFixture and checks what the handler reads from them: branch,
 * cleanliness, status, history, labels, blame, search, remotes, tracking, tags, stashes,
 * submodules and diffs. Most tests are theories run with commandLine false and true, and Open
 * writes the core.gvfs setting before the handler is requested. Setup commands go through F.Git,
 * so a failing setup step fails the test with git's error output rather than a misleading
 * assertion.
 */
using System.IO;
using System.Linq;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Utils;
using Xunit;

namespace SourceTree.Tests.Git
{
    /// <summary>
    /// Reading a repository through the handler IDvcsManager gives for its path. With gvfs set the handler
    /// reads through the git command line instead of LibGit2Sharp, so each job runs both ways.
    /// </summary>
    [Collection("git")]
    public class GitReadTests
    {
        /// <summary>
        /// The fixture instance is shared by every test in the "git" collection, so repositories
        /// from all tests sit side by side under the same Root.
        /// </summary>
        private readonly GitFixture F;

        public GitReadTests(GitFixture fixture) => F = fixture;

        /// <summary>
        /// When repo is null a fresh repository is made. Passing a path lets a test open a
        /// repository it built itself in the chosen mode.
        /// </summary>
        private (string repo, IRepoHandler handler) Open(bool commandLine, string repo = null)
        {
            repo = repo ?? F.NewRepo();
            if (commandLine) F.Git(repo, "config", "core.gvfs", "true");
            return (repo, F.Handler(repo));
        }

        [Theory, InlineData(false), InlineData(true)]
        public void OpensRepositoryWithTypeBranchCleanlinessAndSummary(bool commandLine)
        {
            var (repo, handler) = Open(commandLine);
            Assert.Equal(RepoType.Git, handler.RepositoryType);
            // A folder with no repository yields no handler at all.
            Assert.Null(F.Handler(F.NewFolder("plain")));
            Assert.Equal("master", handler.CurrentBranch(repo));
            Assert.True(handler.IsClean(repo));

            File.AppendAllText(Path.Combine(repo, "a.txt"), "three\n");
            Assert.False(handler.IsClean(repo));
            var summary = handler.Summary(repo);
            // After one tracked file is changed, exactly one file counts as modified, and the only
            // parent is the current HEAD.
            Assert.Equal(1u, summary.numFilesModified);
            Assert.Equal(new[] { handler.GetCurrentRevision(repo) }, summary.parents);
            Assert.False(summary.isMergeInProgress || summary.isNewBranch);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ReportsFileStatusOfEveryKindOfChange(bool commandLine)
        {
            var (repo, handler) = Open(commandLine);
            // Three more files are committed so each can be changed a different way. b.txt is
            // removed with git rm (a staged delete), c.txt is deleted only on disk (missing), and
            // d.txt is moved with git mv (a staged rename).
            foreach (var name in new[] { "b.txt", "c.txt", "d.txt" }) F.Commit(repo, name, name, "add " + name);
            GitFixture.Write(repo, "a.txt", "changed\n");
            GitFixture.Write(repo, "e.txt", "new");
            F.Git(repo, "add", "e.txt");
            F.Git(repo, "rm", "-q", "b.txt");
            File.Delete(Path.Combine(repo, "c.txt"));
            F.Git(repo, "mv", "d.txt", "d2.txt");
            GitFixture.Write(repo, "f.txt", "untracked");

            var status = handler.Status(repo);
            // Together with the staged e.txt, the modified a.txt and the untracked f.txt, each of
            // the six counters gets exactly one file.
            Assert.Equal(new uint[] { 1, 1, 1, 1, 1, 1 }, new[] { status.numFilesAdded, status.numFilesModified, status.numFilesRemoved, status.numFilesMissing, status.numFilesRenamed, status.numFilesUnknown });
            var files = handler.GetFileStatus(repo, FileStatus.Default, true).Result;
            // Results are sorted before comparing because only the membership of the staged list
            // is checked, not its order.
            Assert.Equal(new[] { "b.txt:Deleted", "d2.txt:Renamed", "e.txt:Added" }, files.stagingStatus.Select(r => $"{r.Filepath}:{r.Status}").OrderBy(s => s));
            Assert.Equal("d.txt", files.stagingStatus.Single(r => r.Status == FileStatus.Renamed).PreviousFilename);
            Assert.Equal(new[] { "a.txt:Modified", "c.txt:Missing", "f.txt:Unknown" }, files.workingCopyStatus.Select(r => $"{r.Filepath}:{r.Status}").OrderBy(s => s));

            // Both branches change a.txt from the same commit, so the merge must stop with one
            // conflicted file.
            var conflicted = F.NewRepo();
            F.Git(conflicted, "checkout", "-q", "-b", "other");
            F.Commit(conflicted, "a.txt", "theirs\n", "theirs");
            F.Git(conflicted, "checkout", "-q", "master");
            F.Commit(conflicted, "a.txt", "mine\n", "mine");
            // The first repository's handler is used with the conflicted repository's path. Run
            // returns false because the merge exits with an error on conflict.
            Assert.False(handler.GetGeneralRepoProcess(new() { "merge", "other" }, conflicted).Run());
            Assert.Equal(1u, handler.Status(conflicted).numFilesUnresolved);
            Assert.True(handler.Summary(conflicted).isMergeInProgress);
            Assert.Equal(FileStatus.MergeConflicted, handler.GetFileStatus(conflicted, FileStatus.Default, true).Result.workingCopyStatus.Single().Status);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ReadsHistoryDetailsBlameAndSearch(bool commandLine)
        {
            var (repo, handler) = Open(commandLine);
            F.Git(repo, "branch", "feature");
            GitFixture.Write(repo, "a.txt", "one\nTWO\n");
            // --author gives this commit an author different from the fixture's configured
            // identity, which details, blame and author search then check.
            F.Git(repo, "commit", "-q", "-a", "-m", "fix bug", "--author=Someone Else <se@example.com>");
            F.Git(repo, "tag", "v1");

            var rows = handler.LogRevisions(repo, 0, 0, null, LogOptions.None, null).ToList();
            // Rows come newest first: the "fix bug" commit, then the initial one.
            Assert.Equal(new[] { "fix bug", "first" }, rows.Select(r => r.MessageFirstLine));
            Assert.Equal(new[] { "master:Branch", "v1:Tag" }, rows[0].Labels.Select(l => $"{l.Label}:{l.Type}").OrderBy(s => s));
            // feature was branched before the second commit, so its label stays on the first
            // commit.
            Assert.Equal("feature", rows[1].Labels.Single().Label);

            var details = handler.GetCommitDetails(repo, rows[0].CommitSHA);
            Assert.Equal("Someone Else <se@example.com>", details.author);
            Assert.Equal(new[] { rows[1].CommitSHA }, details.parents);
            Assert.Equal(new[] { "v1" }, details.tags);
            // The file history of a.txt has both commits.
            Assert.Equal(2, handler.LogRevisions(repo, "a.txt", true, null).Count());

            var root = F.NewFolder();
            F.Git(root, "init", "-q");
            GitFixture.Write(root, "d/n.txt", "n");
            F.Git(root, "add", "-A");
            // d/n.txt was staged beforehand, so this first commit of the new repository contains
            // both files. That checks a commit with no parent.
            F.Commit(root, "a.txt", "a", "root");
            // Open with root builds a handler for this repository in the same mode as the theory
            // case.
            Assert.Equal(new[] { "a.txt", "d/n.txt" }, Open(commandLine, root).handler.GetModifiedFilesInCommit(root, F.Git(root, "rev-parse", "HEAD")).OrderBy(f => f));

            var blame = handler.Blame(repo, "a.txt").ToList();
            // Blame lines are numbered from 1 and show the content of the latest commit.
            Assert.Equal(new[] { "1:one", "2:TWO" }, blame.Select(b => $"{b.Line}:{b.Content}"));
            Assert.StartsWith("Someone Else", blame[1].Author);

            foreach (var (text, mode) in new[] { ("bug", SearchMode.CommitMessage), ("Someone", SearchMode.Author) })
            {
                // The search output is split into lines and parsed as log lines. Lines that give
                // null are dropped, and exactly one commit must match each text.
                var found = handler.GetSearchProcess(repo, text, mode).RunThis().Output.ToArrayOfLines().Select(handler.ParseLogLine).Where(r => r != null);
                Assert.Equal(rows[0].CommitSHA, found.Single().CommitSHA);
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ReadsBranchesRemotesTagsStashesAndSubmodules(bool commandLine)
        {
            var (repo, handler) = Open(commandLine);
            var bare = F.NewBare();
            F.Git(repo, "remote", "add", "origin", bare);
            // -u sets origin/master as master's upstream, which the tracking checks below depend
            // on.
            F.Git(repo, "push", "-q", "-u", "origin", "master");
            var other = F.NewFolder("clone");
            F.Git(other, "clone", "-q", bare, ".");
            F.Commit(other, "b.txt", "b", "theirs");
            F.Git(other, "push", "-q");
            F.Commit(repo, "c.txt", "c", "mine");
            // The clone pushed one commit and repo made its own, so after the fetch master is 1
            // ahead and 1 behind origin/master.
            F.Git(repo, "fetch", "-q");
            F.Git(repo, "branch", "feature");

            Assert.Equal(new[] { "feature", "master" }, handler.GetBranches(repo).OrderBy(b => b));
            Assert.Contains("origin/master", handler.GetRemoteBranches(repo));
            Assert.Equal(bare, handler.GetRemoteRepositories(repo)["origin"]);
            // A bare repository path is used as a remote URL here.
            Assert.Equal(("master", "master"), (handler.GetRemoteBranchesForUrl(bare).Single(), handler.GetDefaultBranch(bare)));
            var tracking = handler.GetTrackingBranchesForPull(repo)["master"];
            Assert.Equal(("origin", 1u, 1u), (tracking.Remote, tracking.Ahead, tracking.Behind));
            var aheadBehind = handler.GetBranchesWithCommitsAheadBehind(repo)["master"];
            Assert.Equal((1, 1), (aheadBehind.Ahead, aheadBehind.Behind));
            Assert.Equal("origin/master", handler.GetBranchesFull(repo).Single(b => b.IsCurrent).TrackingBranchInfo.Value.RemoteBranchForPull);

            // An annotated tag is used so the tag details include its message.
            F.Git(repo, "tag", "-a", "v2", "-m", "release two");
            Assert.Contains("v2", handler.GetTags(repo));
            Assert.Contains("release two", handler.GetTagDetails(repo, "v2"));

            GitFixture.Write(repo, "a.txt", "stashed\n");
            // Stashing leaves exactly one entry, named stash@{0}.
            F.Git(repo, "stash", "-q");
            Assert.Equal("stash@{0}", handler.ListStashes(repo).Single().Name);

            var module = F.NewRepo();
            // Adding a submodule from a local path relies on the fixture's protocol.file.allow
            // setting.
            F.Git(repo, "submodule", "add", "-q", module, "sub");
            F.Git(repo, "commit", "-q", "-m", "submodule");
            var submodule = handler.ListSubmodules(repo).Single();
            Assert.Equal(("sub", module), (submodule.localPath, submodule.sourceOriginal));
            // The recorded submodule commit equals the module repository's HEAD.
            Assert.Equal(F.Git(module, "rev-parse", "HEAD"), submodule.commit);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void DiffsWorkingCopyFileAndCommit(bool commandLine)
        {
            var (repo, handler) = Open(commandLine);
            // The configuration manager is taken from the container because ParseDiffToModel
            // requires one.
            var config = F.Container.GetExportedValue<SourceTree.Configuration.IConfigurationManager>();
            File.AppendAllText(Path.Combine(repo, "a.txt"), "three\n");
            // Diffs the working copy of a.txt against the repository with 3 lines of context.
            var output = handler.GetFileDiffAgainstBaseProcess(repo, new[] { "a.txt" }, DiffOptions.DiffTreeAgainstRepo, 3).RunThis().Output;
            var file = DvcsHelper.ParseDiffToModel(output, 10, new DiffEnvironment(), config).Single();
            Assert.Equal("a.txt", file.Filename);
            Assert.Contains(file.Hunks.Single().HunkLines, l => l.Prefix == '+' && l.Line == "three");

            F.Git(repo, "commit", "-q", "-a", "-m", "three");
            var sha = handler.GetCurrentRevision(repo);
            // Diffs the new commit with no file given. The single parsed file shows the one added
            // line.
            output = handler.GetCommitFileDiffProcess(repo, sha, null, DiffOptions.None, 3).RunThis().Output;
            Assert.Equal(1, DvcsHelper.ParseDiffToModel(output, 10, new DiffEnvironment(), config).Single().LinesAdded);
            Assert.Equal("a.txt:Modified", handler.GetCommitFileChanges(repo, sha).Select(r => $"{r.Filepath}:{r.Status}").Single());
        }

        [Fact]
        public void FileWatchingSkipsIgnoredFilesAtTheRoot()
        {
            var repo = F.NewRepo();
            GitFixture.Write(repo, ".gitignore", "*.log\n");
            // Only the handler, configuration and Path are given. The .gitignore is written to
            // disk but never committed.
            var repository = new Repository(null, null, F.Handler(repo), F.Container.GetExportedValue<SourceTree.Configuration.IConfigurationManager>(), null) { Path = repo };
            Assert.False(repository.IgnoreChangesToThisFilePath(Path.Combine(repo, "a.txt")));
            // b.log matches "*.log" at the root and is ignored. a.txt and the .gitignore file
            // itself are not.
            Assert.True(repository.IgnoreChangesToThisFilePath(Path.Combine(repo, "b.log")));
            Assert.False(repository.IgnoreChangesToThisFilePath(Path.Combine(repo, ".gitignore")));
        }
    }
}
