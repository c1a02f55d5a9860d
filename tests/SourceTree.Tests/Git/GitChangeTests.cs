using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.Repositories;
using Xunit;

namespace SourceTree.Tests.Git
{
    /// <summary>
    /// The jobs that change a repository, run as the handler's processes; a local bare repository stands in
    /// for the remote.
    /// </summary>
    [Collection("git")]
    public class GitChangeTests
    {
        private readonly GitFixture F;

        public GitChangeTests(GitFixture fixture) => F = fixture;

        private IRepoHandler H => F.Manager.GetRepositoryHandler(RepoType.Git);

        private static PushBranchEntry Push(string branch) => new PushBranchEntry { LocalBranch = branch, RemoteBranch = branch, Push = true, Track = true };

        private (string repo, string bare) WithRemote()
        {
            var repo = F.NewRepo();
            var bare = F.NewBare();
            F.Git(repo, "remote", "add", "origin", bare);
            GitFixture.RunAll(H.GetPushProcesses(repo, "origin", new[] { Push("master") }));
            return (repo, bare);
        }

        private string CloneOf(string bare)
        {
            var clone = F.NewFolder("clone");
            F.Git(clone, "clone", "-q", bare, ".");
            return clone;
        }

        [Fact]
        public void InitsAndClonesWithProgress()
        {
            var created = Path.Combine(F.NewFolder("init"), "new");
            Assert.True(H.GetCreateRepoProcess(created).Run());
            Assert.NotNull(F.Handler(created));

            var source = F.NewRepo();
            var dest = Path.Combine(F.NewFolder("dest"), "clone");
            var clone = H.GetCloneProcess(source, dest, H.GetCloneOptions("master"));
            var progress = false;
            using var done = new System.Threading.ManualResetEventSlim();
            clone.ErrorOutputReceived += (s, e) => progress = true;
            clone.Completed += (s, e) => done.Set();
            clone.Launch();
            Assert.True(done.Wait(60000) && clone.Success, clone.ErrorOutput);
            Assert.True(progress);
            Assert.Equal("one\ntwo\n", GitFixture.Read(dest, "a.txt"));
            Assert.Equal(source, H.GetRemoteRepositories(dest)["origin"]);
        }

        [Fact]
        public void StagesUnstagesDiscardsCommitsAndAmends()
        {
            var repo = F.NewRepo();
            GitFixture.Write(repo, "b.txt", "b");
            GitFixture.RunAll(H.AddProcesses(repo, new[] { "b.txt" }));
            Assert.Equal(FileStatus.Added, H.GetFileStatus(repo, FileStatus.Default, true).Result.stagingStatus.Single().Status);
            GitFixture.RunAll(H.UnstageProcesses(repo, new[] { "b.txt" }));
            Assert.Empty(H.GetFileStatus(repo, FileStatus.Default, true).Result.stagingStatus);

            GitFixture.Write(repo, "a.txt", "changed");
            GitFixture.RunAll(H.DiscardProcesses(repo, new[] { "a.txt" }, DiscardOptions.AllChanges));
            Assert.Equal("one\ntwo\n", GitFixture.Read(repo, "a.txt"));

            GitFixture.RunAll(H.AddProcesses(repo, new[] { "b.txt" }));
            Assert.True(H.CommitProcess(repo, "add \"b\"\n\nwith a body", "Other Person <other@example.com>", 0).Run());
            var details = H.GetLatestCommitDetails(repo);
            Assert.Equal(("Other Person <other@example.com>", "add \"b\"\n\nwith a body"), (details.author, details.message.TrimEnd()));
            Assert.True(H.IsSafeToAmendLastCommit(repo));

            Assert.True(H.CommitProcess(repo, "add b, amended", null, CommitOptions.Amend).Run());
            Assert.Equal(new[] { "add b, amended", "first" }, H.LogRevisions(repo, 0, 0, null, LogOptions.None, null).Select(r => r.MessageFirstLine));

            GitFixture.Write(repo, "a.txt", "a2");
            GitFixture.Write(repo, "b.txt", "b2");
            Assert.True(H.CommitProcess(repo, new[] { "a.txt" }, "only a", null, 0).Run());
            Assert.Equal("b.txt", H.GetFileStatus(repo, FileStatus.Default, false).Result.workingCopyStatus.Single().Filepath);
        }

        [Fact]
        public void CreatesChecksOutRenamesDeletesAndResetsBranches()
        {
            var (repo, bare) = WithRemote();
            var first = H.GetCurrentRevision(repo);
            GitFixture.RunAll(H.GetBranchProcesses(repo, "topic"));
            GitFixture.RunAll(H.GetUpdateProcesses(repo, "topic", false));
            Assert.Equal("topic", H.CurrentBranch(repo));
            F.Commit(repo, "t.txt", "t", "on topic");
            Assert.True(H.GetRenameBranchProcess(repo, "topic", "topic2").Run());
            Assert.Equal("topic2", H.CurrentBranch(repo));

            GitFixture.RunAll(H.GetUpdateProcesses(repo, "master", false));
            Assert.False(H.GetDeleteLocalBranchesProcess(repo, new List<string> { "topic2" }, false).Run());
            Assert.True(H.GetDeleteLocalBranchesProcess(repo, new List<string> { "topic2" }, true).Run());
            Assert.Equal(new[] { "master" }, H.GetBranches(repo));

            F.Commit(repo, "c.txt", "c", "second");
            Assert.True(H.GetResetBranchProcess(repo, first, ResetMode.Hard).Run());
            Assert.Equal(first, H.GetCurrentRevision(repo));

            GitFixture.RunAll(H.GetPushProcesses(repo, "origin", new[] { Push("master"), new PushBranchEntry { LocalBranch = "master", RemoteBranch = "gone", Push = true } }));
            Assert.Contains("refs/heads/gone", F.Git(repo, "ls-remote", "--heads", bare));
            F.Git(repo, "fetch", "-q");
            GitFixture.RunAll(H.GetDeleteRemoteBranchesProcesses(repo, new[] { "origin/gone" }, false));
            Assert.DoesNotContain("refs/heads/gone", F.Git(repo, "ls-remote", "--heads", bare));
            Assert.DoesNotContain("origin/gone", H.GetRemoteBranches(repo));
        }

        [Fact]
        public void FetchesPullsByMergeAndRebaseAndPushesWithTracking()
        {
            var (repo, bare) = WithRemote();
            Assert.Equal("origin/master", H.GetTrackingBranchesForPull(repo)["master"].RemoteBranchForPull);
            var other = CloneOf(bare);
            F.Commit(other, "b.txt", "b", "theirs");
            F.Git(other, "push", "-q");

            GitFixture.RunAll(H.GetFetchProcesses(repo, "origin", null, false, false, false));
            Assert.Equal(1u, H.GetTrackingBranchesForPull(repo)["master"].Behind);
            F.Commit(repo, "d.txt", "d", "mine");
            GitFixture.RunAll(H.GetPullProcesses(repo, "origin", "master", PullOptions.Rebase, false, false, false));
            var head = H.GetCommitDetails(repo, "HEAD");
            Assert.Equal(("mine", F.Git(other, "rev-parse", "HEAD")), (head.messageFirstLine, head.parents.Single()));

            F.Commit(other, "c.txt", "c", "theirs again");
            F.Git(other, "push", "-q");
            F.Commit(repo, "e.txt", "e", "mine again");
            GitFixture.RunAll(H.GetPullProcesses(repo, "origin", "master", PullOptions.Commit, false, false, false));
            Assert.Equal(("c", 2), (GitFixture.Read(repo, "c.txt"), H.GetCommitDetails(repo, "HEAD").parents.Length));

            GitFixture.RunAll(H.GetPushProcesses(repo, "origin", new[] { Push("master") }));
            Assert.Equal(H.GetCurrentRevision(repo), F.Git(bare, "rev-parse", "master"));
        }

        [Fact]
        public void SetsTheRemotesAsTheSettingsListThem()
        {
            var repo = F.NewRepo();
            F.Git(repo, "remote", "add", "origin", "https://example.com/a.git");
            H.SetRemotePaths(repo, new Dictionary<string, string> { ["upstream"] = "https://example.com/a.git" });
            Assert.Equal(KeyValuePair.Create("upstream", "https://example.com/a.git"), H.GetRemoteRepositories(repo).Single());
        }

        [Fact]
        public void StashesWithAndWithoutUntrackedFilesAppliesAndDrops()
        {
            var repo = F.NewRepo();
            GitFixture.Write(repo, "a.txt", "changed\n");
            GitFixture.Write(repo, "u.txt", "untracked");
            Assert.True(H.GetCreateStashProcess(repo, null, "wip one", 0).Run());
            Assert.True(File.Exists(Path.Combine(repo, "u.txt")));
            Assert.True(H.GetCreateStashProcess(repo, null, "wip two", StashCreateOptions.IncludeUntracked).Run());
            Assert.False(File.Exists(Path.Combine(repo, "u.txt")));
            Assert.Equal(new[] { "On master: wip two", "On master: wip one" }, H.ListStashes(repo).Select(s => s.Description));

            Assert.True(H.GetApplyStashProcess(repo, "stash@{0}", true, StashApplyOptions.None).Run());
            Assert.True(File.Exists(Path.Combine(repo, "u.txt")));
            H.DeleteStash(repo, "stash@{0}");
            Assert.Empty(H.ListStashes(repo));
        }

        [Fact]
        public void MergesRebasesCherryPicksRevertsAndResolves()
        {
            var repo = F.NewRepo();
            F.Git(repo, "checkout", "-q", "-b", "side");
            F.Commit(repo, "s.txt", "s", "side");
            var side = H.GetCurrentRevision(repo);
            F.Git(repo, "checkout", "-q", "master");
            F.Commit(repo, "m.txt", "m", "main");
            GitFixture.RunAll(H.GetMergeProcesses(repo, new List<string> { "side" }, MergeOptions.Commit | MergeOptions.NoFastForward, 50));
            Assert.Equal(2, H.GetCommitDetails(repo, "HEAD").parents.Length);

            F.Git(repo, "checkout", "-q", "-b", "later", "HEAD~1");
            F.Commit(repo, "l.txt", "l", "later");
            Assert.True(H.GetRebaseProcess(repo, "master").Run());
            Assert.Equal(F.Git(repo, "rev-parse", "master"), H.GetCommitDetails(repo, "HEAD").parents.Single());

            F.Git(repo, "checkout", "-q", "-b", "picked", "HEAD~2");
            Assert.True(H.GetCherryPickProcess(repo, side, true, true, 0).Run());
            Assert.Contains("cherry picked from commit " + side, H.GetLatestCommitDetails(repo).message);
            Assert.True(H.GetReverseCommitProcess(repo, "HEAD").Run());
            Assert.False(File.Exists(Path.Combine(repo, "s.txt")));

            var conflicted = F.NewRepo();
            F.Git(conflicted, "checkout", "-q", "-b", "other");
            GitFixture.Write(conflicted, "b.txt", "b theirs");
            F.Git(conflicted, "add", "b.txt");
            F.Commit(conflicted, "a.txt", "a theirs", "theirs");
            F.Git(conflicted, "checkout", "-q", "master");
            GitFixture.Write(conflicted, "b.txt", "b mine");
            F.Git(conflicted, "add", "b.txt");
            F.Commit(conflicted, "a.txt", "a mine", "mine");
            Assert.False(H.GetMergeProcesses(conflicted, new List<string> { "other" }, MergeOptions.Commit, 0).Single().Run());
            Assert.True(H.ResolveUsingTheirs(conflicted, new[] { "a.txt" }, out _));
            Assert.True(H.ResolveUsingMine(conflicted, new[] { "b.txt" }, out _));
            Assert.Equal(("a theirs", "b mine", 0u), (GitFixture.Read(conflicted, "a.txt"), GitFixture.Read(conflicted, "b.txt"), H.Status(conflicted).numFilesUnresolved));
        }

        [Fact]
        public void ResolvesABatchWhereTheChosenSideDeletedAFile()
        {
            foreach (var mine in new[] { true, false })
            {
                var repo = F.NewRepo();
                F.Commit(repo, "b.txt", "b", "add b");
                foreach (var (branch, deletes) in new[] { ("other", !mine), ("master", mine) })
                {
                    if (branch == "other") F.Git(repo, "checkout", "-q", "-b", "other");
                    else F.Git(repo, "checkout", "-q", "master");
                    if (deletes) F.Git(repo, "rm", "-q", "a.txt");
                    else GitFixture.Write(repo, "a.txt", "a " + branch);
                    F.Git(repo, "add", "-A");
                    F.Commit(repo, "b.txt", branch == "other" ? "b theirs" : "b mine", branch);
                }
                Assert.False(H.GetMergeProcesses(repo, new List<string> { "other" }, MergeOptions.Commit, 0).Single().Run());

                var files = new[] { "b.txt", "a.txt" };
                Assert.True(mine ? H.ResolveUsingMine(repo, files, out _) : H.ResolveUsingTheirs(repo, files, out _));
                Assert.Equal((false, mine ? "b mine" : "b theirs", 0u), (File.Exists(Path.Combine(repo, "a.txt")), GitFixture.Read(repo, "b.txt"), H.Status(repo).numFilesUnresolved));
            }
        }

        [Fact]
        public void CreatesPushesAndDeletesTags()
        {
            var (repo, bare) = WithRemote();
            Assert.True(H.GetTagProcess(repo, "v1", null, false, false, "release one").Run());
            Assert.True(H.GetTagProcess(repo, "light", "HEAD", false, true).Run());
            Assert.Contains("release one", H.GetTagDetails(repo, "v1"));
            Assert.Equal(new[] { "light", "v1" }, H.GetTags(repo));
            Assert.True(H.GetPushProcess(repo, "origin", "v1").Run());
            Assert.Contains("refs/tags/v1", F.Git(repo, "ls-remote", "--tags", bare));

            Assert.True(H.GetRemoveTagProcess(repo, "light").Run());
            Assert.True(H.GetRemoveTagFromRemoteProcess(repo, "origin", "v1").Run());
            Assert.Equal(new[] { "v1" }, H.GetTags(repo));
            Assert.Equal("", F.Git(repo, "ls-remote", "--tags", bare));
        }

        [Fact]
        public void CreatesAndAppliesPatchesAndArchivesARevision()
        {
            var repo = F.NewRepo();
            var patch = Path.Combine(F.NewFolder("patch"), "change.patch");
            File.AppendAllText(Path.Combine(repo, "a.txt"), "three\n");
            Assert.True(H.GetCreatePatchProcess(repo, new[] { "a.txt" }, patch).Run());
            GitFixture.RunAll(H.DiscardProcesses(repo, new[] { "a.txt" }, DiscardOptions.AllChanges));
            H.ApplyPatchFromFile(repo, patch, PatchMode.ApplyToWorkingCopy, false, DiffOptions.None);
            Assert.Equal("one\ntwo\nthree\n", GitFixture.Read(repo, "a.txt"));

            F.Git(repo, "commit", "-q", "-a", "-m", "three");
            GitFixture.RunAll(H.GetCreatePatchProcesses(repo, new[] { "HEAD" }, patch, false));
            Assert.Contains("Subject: [PATCH] three", File.ReadAllText(patch));

            var archive = Path.Combine(F.NewFolder("archive"), "repo.zip");
            Assert.True(H.GetArchiveProcess(repo, archive, "proj").Run());
            Assert.Equal("PK", new string(File.ReadAllBytes(archive).Take(2).Select(b => (char)b).ToArray()));
        }

        [Fact]
        public void InteractiveRebaseTalksToTheRebaseEditor()
        {
            var repo = F.NewRepo();
            var first = H.GetCurrentRevision(repo);
            F.Commit(repo, "b.txt", "b", "second");
            F.Commit(repo, "c.txt", "c", "third");
            var requests = new List<string>();
            try
            {
                RepoHandlerGitOld.RebaseEditorRequest = (guid, command, file) =>
                {
                    requests.Add(command);
                    File.WriteAllLines(file, File.ReadAllLines(file).Select(l => l.EndsWith(" second") ? "drop" + l.Substring(4) : l));
                    return true;
                };
                var process = H.GetInteractiveRebaseProcess(repo, first, Guid.NewGuid().ToString());
                Assert.True(process.Run(), process.ErrorOutput);
                Assert.Equal(new[] { "start" }, requests);
                Assert.Equal(new[] { "third", "first" }, H.LogRevisions(repo, 0, 0, null, LogOptions.None, null).Select(r => r.MessageFirstLine));

                RepoHandlerGitOld.RebaseEditorRequest = (guid, command, file) => false;
                Assert.False(H.GetInteractiveRebaseProcess(repo, first, Guid.NewGuid().ToString()).Run());
                Assert.False(H.IsRebaseInProgress(repo));
                Assert.Equal(2, H.LogRevisions(repo, 0, 0, null, LogOptions.None, null).Count());
            }
            finally
            {
                RepoHandlerGitOld.RebaseEditorRequest = null;
            }
        }

        [Fact]
        public void RunsGitFlowLargeFilesSubmodulesAndSubtrees()
        {
            var repo = F.NewRepo();
            Assert.True(H.IsFlowInstalled(repo));
            Assert.True(H.GetFlowInitProcess(repo).Run());
            Assert.True(H.IsFlowEnabled(repo));
            Assert.True(H.GetFlowFeatureStartProcess(repo, "f1", null).Run());
            Assert.Equal(("feature/f1", "f1"), (H.CurrentBranch(repo), H.GetFlowCurrentFeatureName(repo)));
            F.Commit(repo, "f.txt", "f", "feature work");
            GitFixture.RunAll(H.GetFlowFeatureFinishProcesses(repo, "f1", 0));
            Assert.Equal("develop", H.CurrentBranch(repo));
            Assert.True(H.GetFlowReleaseStartProcess(repo, "1.0", null).Run());
            GitFixture.RunAll(H.GetFlowReleaseFinishProcesses(repo, "1.0", "release 1.0", 0));
            Assert.True(H.GetFlowHotfixStartProcess(repo, "1.0.1", null).Run());
            GitFixture.RunAll(H.GetFlowHotfixFinishProcesses(repo, "1.0.1", "hotfix 1.0.1", 0));
            Assert.Equal(new[] { "1.0", "1.0.1" }, H.GetTags(repo));
            Assert.Contains("release 1.0", H.GetTagDetails(repo, "1.0"));

            Assert.True(H.IsLargeFileSupportInstalled());
            Assert.True(H.LargeFilesInit(repo) && H.LargeFilesTrack(repo, new[] { "*.bin" }));
            Assert.Equal(new[] { "*.bin" }, H.GetLargeFilesTracked(repo));
            F.Commit(repo, "data.bin", "binary", "large file");
            Assert.Contains("data.bin", F.Git(repo, "lfs", "ls-files"));

            var module = F.NewRepo();
            GitFixture.RunAll(H.GetAddSubmoduleProcesses(repo, "sub", module, null, true));
            F.Git(repo, "commit", "-q", "-m", "submodule");
            var clone = CloneOf(repo);
            Assert.True(H.GetSubmoduleUpdateInitProcess(clone).Run());
            Assert.Equal("one\ntwo\n", GitFixture.Read(clone, "sub/a.txt"));

            Assert.True(H.GetAddSubtreeProcess(repo, "lib", module, "master", true).Run());
            Assert.Equal("one\ntwo\n", GitFixture.Read(repo, "lib/a.txt"));
        }

        [Fact]
        public void FailuresReachTheCallerAsFailures()
        {
            var (repo, bare) = WithRemote();
            var other = CloneOf(bare);
            F.Commit(other, "b.txt", "b", "theirs");
            F.Git(other, "push", "-q");
            F.Commit(repo, "c.txt", "c", "mine");
            var push = H.GetPushProcesses(repo, "origin", new[] { Push("master") }).Single();
            Assert.False(push.Run());
            Assert.NotEqual(0, push.ExitCode);
            Assert.Contains("rejected", push.ErrorOutput);

            F.Git(repo, "checkout", "-q", "-b", "other");
            F.Commit(repo, "a.txt", "other", "other");
            F.Git(repo, "checkout", "-q", "master");
            GitFixture.Write(repo, "a.txt", "local change");
            var checkout = H.GetUpdateProcesses(repo, "other", false).First();
            Assert.False(checkout.Run());
            Assert.Contains("would be overwritten", checkout.ErrorOutput);
            Assert.False(H.GetBranchProcesses(repo, "bad name").Single().Run());
        }
    }
}
