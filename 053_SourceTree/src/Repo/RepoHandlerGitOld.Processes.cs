/*
 * Builds git command lines for the repository jobs, handing most of them back as IRepoProcess
 * objects for the caller to run in list order. A few jobs run git at once and return only a flag,
 * a value or nothing: push-default settings, submodule removal, stash drop, and the large-file and
 * svn queries. Arguments start from GetDefaultGitArgs or GetDefaultExeArgs, and option flags are
 * then added. Where paths follow, most calls put "--" first. Commit messages and annotated-tag
 * messages travel in temporary files attached to the process. Interactive and continued rebases
 * point git's editors at stree_gri and answer it over a named pipe served on a background task,
 * which the static RebaseEditorRequest callback drives.
 */
namespace SourceTree.Repo
{
    using Microsoft.Extensions.Logging;
    using Model;
    using Repositories;
    using Shared;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Utils;
    using Lang = Localisation.Messages;

    /// <summary>
    /// The jobs that change a repository: each builds the git command and returns its process (or runs it
    /// and reports the result).
    /// </summary>
    public partial class RepoHandlerGitOld
    {
        /// <summary>
        /// Lowest git-lfs version counted as recommended.
        /// IsLargeFileSupportRecommendedVersionInstalled compares against it, and
        /// CheckLargeFilesInstalled asks for an upgrade below it.
        /// </summary>
        public const string RequiredGitLfsVersion = "2.0.0";
        public const string BundlesGitLfsVersion = "3.3.0";
        public const string BundlesGitFlowVersion = "1.12.3";
        /// <summary>
        /// Base file name of the rebase editor in the installation folder; ServeRebaseEditor adds
        /// ".exe" on Windows.
        /// </summary>
        private const string RebaseEditorName = "stree_gri";

        /// <summary>
        /// Answers the rebase editor (stree_gri) during an interactive rebase: given the pipe name, the
        /// command ("start" for the todo list, "continue" for a commit message) and the file, it may edit
        /// the file and returns false to cancel. Unset, every request continues with the file as git wrote it.
        /// </summary>
        public static Func<string, string, string, bool> RebaseEditorRequest { get; set; }

        /// <summary>
        /// Assigns a new one-item TempFiles list, replacing any list the process already had, and
        /// returns the same process so it can be returned directly. The file stays with the process
        /// instead of being deleted here, because git reads it only when the process runs.
        /// </summary>
        private IRepoProcess WithTempFile(IRepoProcess process, TempFile file)
        {
            process.TempFiles = new List<TempFile> { file };
            return process;
        }

        /// <summary>
        /// Writes the text to a fresh temporary file; a null text becomes an empty file.
        /// </summary>
        private static TempFile TempFileWith(string text)
        {
            var file = new TempFile();
            File.WriteAllText(file.FilePath, text ?? string.Empty);
            return file;
        }

        /// <summary>
        /// Extra arguments for commands that talk to a remote, used only when the repository is set
        /// up for git-lfs. Otherwise the result is null, which is passed on to GetDefaultGitArgs in
        /// place of a list.
        /// </summary>
        private List<string> LfsArgs(string path) => IsConfiguredForGitLfs(path) ? GetConfigForGitLfsRemoteCommands() : null;

        #region Init, clone, fetch, pull, push

        /// <summary>
        /// CreateDirectory also makes missing parent folders and does nothing if the folder exists.
        /// "git init" then receives the folder as its argument.
        /// </summary>
        public IRepoProcess GetCreateRepoProcess(string path)
        {
            Directory.CreateDirectory(path);
            return GitProcess(path, "init", new[] { path });
        }

        public CloneOptions GetCloneOptions() => new CloneOptions();

        public CloneOptions GetCloneOptions(string checkoutBranch) => new CloneOptions { Branch = checkoutBranch };

        public CloneOptions GetCloneOptions(bool GetWorkingCopy, string Branch, string CloneToRevision, string UpdateToRevision, int CloneDepth, bool NoHardlinks, bool RecurseSubmodules)
        {
            return new CloneOptions
            {
                GetWorkingCopy = GetWorkingCopy,
                Branch = Branch,
                CloneToRevision = CloneToRevision,
                UpdateToRevision = UpdateToRevision,
                CloneDepth = CloneDepth,
                NoHardlinks = NoHardlinks,
                RecurseSubmodules = RecurseSubmodules,
            };
        }

        /// <summary>
        /// Clones with progress reported as it comes, so the caller can show it while the clone runs.
        /// </summary>
        public IRepoProcess GetCloneProcess(string source, string destinationPath, CloneOptions opts)
        {
            // A rejected source gives back an invalid process carrying the message instead of a
            // clone process.
            if (!Dvcs.PathIsSafe(source, out var message))
                return RepoProcessFactory.CreateInvalidProcess(message);
            // A null options object means the defaults from the parameterless GetCloneOptions.
            opts = opts ?? GetCloneOptions();
            // Git runs in the temp folder because no repository exists yet. A relative
            // destinationPath would therefore be resolved there, not in the caller's current
            // folder.
            var workingDir = Path.GetTempPath();
            var args = GetDefaultGitArgs(workingDir, "clone", null);
            args.Add("--progress");
            // Each option adds one flag. For example, Branch "dev", CloneDepth 1 and
            // GetWorkingCopy false add "--progress --branch dev --depth 1 --no-checkout -- source
            // destination" after the default arguments.
            if (!string.IsNullOrEmpty(opts.Branch)) args.AddRange(new[] { "--branch", opts.Branch });
            // A depth of zero or less clones the full history.
            if (opts.CloneDepth > 0) args.AddRange(new[] { "--depth", opts.CloneDepth.ToString() });
            if (opts.NoHardlinks) args.Add("--no-hardlinks");
            if (opts.RecurseSubmodules) args.Add("--recurse-submodules");
            if (!opts.GetWorkingCopy) args.Add("--no-checkout");
            // The "--" stops a source or destination that begins with a dash from being read as an
            // option.
            args.Add("--");
            args.Add(source);
            args.Add(destinationPath);
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, workingDir, args, CustomEnvironment, nameof(GetCloneProcess));
            // Output is delivered while git runs, so the clone's --progress lines can be shown as
            // they arrive.
            process.ReturnProgressiveOutput = true;
            // No repository path is passed for the askpass setup, since the repository is only
            // being created; the source URL is used.
            ConfigureSshAskPass(null, source, process);
            return process;
        }

        public IEnumerable<IRepoProcess> GetFetchProcesses(string path, string remote, string branch, bool prune, bool tags, bool forceFetchTags)
        {
            var args = GetDefaultGitArgs(path, "fetch", LfsArgs(path));
            if (prune) args.Add("--prune");
            if (tags) args.Add("--tags");
            if (forceFetchTags) args.Add("--force");
            // With no remote, every remote is fetched with --all. A branch is only sent after a
            // named remote and is ignored otherwise.
            if (string.IsNullOrEmpty(remote))
            {
                args.Add("--all");
            }
            else
            {
                args.Add(remote);
                if (!string.IsNullOrEmpty(branch)) args.Add(branch);
            }
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetFetchProcesses));
            // A null remote is treated as "origin" only for the askpass setup; the command itself
            // still fetches with --all.
            ConfigureSshAskPass(path, remote ?? "origin", process);
            return new List<IRepoProcess> { process };
        }

        public IEnumerable<IRepoProcess> GetPullProcesses(string path, string remote, string remoteBranch, PullOptions opts, bool prune, bool fetchTags, bool forceFetchTags)
        {
            // The branch name is checked before anything is built; an illegal name yields a list
            // holding a single invalid process.
            if (!string.IsNullOrEmpty(remoteBranch) && !DvcsHelper.IsLegalName(remoteBranch))
                return new List<IRepoProcess> { RepoProcessFactory.CreateInvalidProcess(string.Format(Lang.InvalidRefNameMsg, "branch name")) };
            var args = GetDefaultGitArgs(path, "pull", LfsArgs(path));
            // --no-edit makes git take its default merge message without opening an editor.
            args.Add("--no-edit");
            // A rebase pull ignores Commit, NoFastForward and IncludeLog, because those only shape
            // the merge form. For example, opts = NoFastForward alone gives "--no-rebase
            // --no-commit --no-ff", since Commit is absent.
            if (opts.HasFlag(PullOptions.Rebase))
            {
                args.Add("--rebase");
            }
            else
            {
                args.Add("--no-rebase");
                if (!opts.HasFlag(PullOptions.Commit)) args.Add("--no-commit");
                if (opts.HasFlag(PullOptions.NoFastForward)) args.Add("--no-ff");
                if (opts.HasFlag(PullOptions.IncludeLog)) args.Add("--log");
            }
            if (prune) args.Add("--prune");
            if (fetchTags) args.Add("--tags");
            if (forceFetchTags) args.Add("--force");
            if (!string.IsNullOrEmpty(remote)) args.Add(remote);
            // The remote branch is only passed after a remote. Without a remote, git pulls from
            // the branch's configured upstream.
            if (!string.IsNullOrEmpty(remote) && !string.IsNullOrEmpty(remoteBranch)) args.Add(remoteBranch);
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetPullProcesses));
            ConfigureSshAskPass(path, remote ?? "origin", process);
            // The submodule update comes after the pull, so submodules move to the commits the
            // pull brought in. The caller must run the list in this order.
            return new List<IRepoProcess> { process, GetSubmoduleUpdateInitProcess(path) };
        }

        /// <summary>
        /// Returns only the first entry, the pull itself, which is a committing merge pull with no
        /// prune or tag flags. The submodule update that GetPullProcesses adds after it is left
        /// out.
        /// </summary>
        public IRepoProcess GetPullProcess(string path, string remote, HgPostPullMode postPullMode, string branch = null, string commit = null, string bundleFile = null)
        {
            return GetPullProcesses(path, remote, branch, PullOptions.Commit, false, false, false).First();
        }

        /// <summary>
        /// One push for the branches to track (with --set-upstream) and one for the others; each entry pushes
        /// its local branch to its remote branch.
        /// </summary>
        public IEnumerable<IRepoProcess> GetPushProcesses(string path, string remote, IEnumerable<PushBranchEntry> branches, bool force = false)
        {
            var processes = new List<IRepoProcess>();
            // Only entries marked Push are considered. All of them are validated before any
            // process is built, so one bad name returns a single invalid process and nothing is
            // pushed.
            var toPush = branches.Where(b => b.Push).ToList();
            foreach (var entry in toPush)
            {
                if (!DvcsHelper.IsLegalName(entry.LocalBranch) || (!string.IsNullOrEmpty(entry.RemoteBranch) && !DvcsHelper.IsLegalName(entry.RemoteBranch)))
                    return new List<IRepoProcess> { RepoProcessFactory.CreateInvalidProcess(string.Format(Lang.InvalidRefNameMsg, "branch name")) };
            }
            // Sorting the bool key in descending order puts the tracking group (true) first, and
            // at most two processes come out. For example, entries a (track), b and c (track) give
            // one push with --set-upstream for a and c, then one push for b.
            foreach (var group in toPush.GroupBy(b => b.Track).OrderByDescending(g => g.Key))
            {
                var args = GetDefaultGitArgs(path, "push", LfsArgs(path));
                // -v is added only when the default arguments lack it, so it never appears twice.
                if (!args.Contains("-v")) args.Add("-v");
                if (force) args.Add("--force");
                if (group.Key) args.Add("--set-upstream");
                args.Add(remote);
                // Each refspec is refsHeadsConstant plus the local name, a colon, then
                // refsHeadsConstant plus the remote name. An empty RemoteBranch reuses the local
                // name, so "feat" alone pushes to feat on the remote.
                args.AddRange(group.Select(b => $"{refsHeadsConstant}{b.LocalBranch}:{refsHeadsConstant}{(string.IsNullOrEmpty(b.RemoteBranch) ? b.LocalBranch : b.RemoteBranch)}"));
                var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetPushProcesses));
                ConfigureSshAskPass(path, remote, process);
                processes.Add(process);
            }
            return processes;
        }

        public PushBranchDefaultOption ConvertPushBranchStringToOption(string value)
        {
            // Matching ignores case and surrounding spaces, and "tracking" is treated as another
            // name for "upstream". Null, empty or unknown values fall back to Simple.
            switch (value?.Trim().ToLowerInvariant())
            {
                case "matching": return PushBranchDefaultOption.Matching;
                case "upstream":
                case "tracking": return PushBranchDefaultOption.Upstream;
                case "current": return PushBranchDefaultOption.Current;
                case "nothing": return PushBranchDefaultOption.Nothing;
                default: return PushBranchDefaultOption.Simple;
            }
        }

        public PushBranchDefaultOption GetPushBranchDefaultOption(string path)
        {
            // The repository's own value wins. With no path, or when GitOutput gives null, the
            // global value is used; when that is also null, the result is Simple.
            var value = string.IsNullOrEmpty(path) ? null : GitOutput(path, "config", "--get", GitPushBranchDefault);
            return ConvertPushBranchStringToOption(value ?? GetGlobalConfig(GitPushBranchDefault));
        }

        public void SetPushBranchDefaultOption(PushBranchDefaultOption pushDefault) => SetPushBranchDefaultOption(null, pushDefault);

        /// <summary>
        /// Without a path the option goes into the user's global configuration.
        /// </summary>
        public void SetPushBranchDefaultOption(string path, PushBranchDefaultOption pushDefault)
        {
            // The git value is the enum name in lower case, for example Upstream becomes
            // "upstream". It reads back through ConvertPushBranchStringToOption only while the
            // enum names match those words.
            var value = pushDefault.ToString().ToLowerInvariant();
            if (string.IsNullOrEmpty(path)) SetGlobalConfig(GitPushBranchDefault, value);
            else SetRepoConfig(path, GitPushBranchDefault, value);
        }

        #endregion

        #region Working copy: stage, unstage, discard, commit, update

        public IEnumerable<IRepoProcess> AddProcesses(string path, IEnumerable<string> files)
        {
            // The base arguments end in "-A --", and the files go to SplitTaskIfRequired
            // separately. Because it returns a sequence, one request can yield several processes.
            return SplitTaskIfRequired(path, GetDefaultExeArgs(path, GitCommandAdd).Concat(new[] { "-A", "--" }).ToList(), ExePath, files, CustomEnvironment);
        }

        public IEnumerable<IRepoProcess> AddRemoveProcesses(string path)
        {
            // Stages every change in the working tree, deletions included, with no path list.
            return new List<IRepoProcess> { GitProcess(path, GitCommandAdd, new[] { "-A" }) };
        }

        public IEnumerable<IRepoProcess> RemoveProcesses(string path, IEnumerable<string> files)
        {
            // -f also removes files with local changes, and --ignore-unmatch keeps paths that are
            // already missing from failing the command.
            return SplitTaskIfRequired(path, GetDefaultExeArgs(path, GitCommandRemove).Concat(new[] { "-r", "-f", "--ignore-unmatch", "--" }).ToList(), ExePath, files, CustomEnvironment);
        }

        public IEnumerable<IRepoProcess> StopTrackingProcesses(string path, IEnumerable<string> files)
        {
            // --cached drops the files from the index only; they stay on disk as untracked files.
            return SplitTaskIfRequired(path, GetDefaultExeArgs(path, GitCommandRemove).Concat(new[] { "-r", "--cached", "--" }).ToList(), ExePath, files, CustomEnvironment);
        }

        /// <summary>
        /// Takes the files out of the index back to HEAD; before the first commit there is no HEAD, so they
        /// are dropped from the index instead.
        /// </summary>
        public IEnumerable<IRepoProcess> UnstageProcesses(string path, IEnumerable<string> files)
        {
            // The current revision is checked once for the whole list, so every file takes the
            // same branch. An empty revision selects "rm --cached"; otherwise "reset -q HEAD" is
            // used.
            var args = string.IsNullOrEmpty(GetCurrentRevision(path))
                ? GetDefaultExeArgs(path, GitCommandRemove).Concat(new[] { "-r", "-q", "--cached", "--" })
                : GetDefaultExeArgs(path, "reset").Concat(new[] { "-q", "HEAD", "--" });
            return SplitTaskIfRequired(path, args.ToList(), ExePath, files, CustomEnvironment);
        }

        /// <summary>
        /// Working-copy-only discards restore from the index; all changes restore index and file from the
        /// target commit (HEAD by default).
        /// </summary>
        public List<IRepoProcess> DiscardProcesses(string path, IEnumerable<string> files, DiscardOptions opts, string targetCommit = null)
        {
            var args = GetDefaultGitArgs(path, "checkout", LfsArgs(path));
            // For example, targetCommit "abc123" with any option other than WorkingCopyOnly gives
            // "checkout abc123 -- files". WorkingCopyOnly gives "checkout -- files".
            if (opts != DiscardOptions.WorkingCopyOnly) args.Add(string.IsNullOrEmpty(targetCommit) ? "HEAD" : targetCommit);
            args.Add("--");
            return SplitTaskIfRequired(path, args, ExePath, files, CustomEnvironment).ToList();
        }

        public IRepoProcess CommitProcess(string path, string commitMessage, string useAuthor, CommitOptions opts)
        {
            return CommitProcess(path, null, commitMessage, useAuthor, opts);
        }

        /// <summary>
        /// The message goes through a file, so it needs no quoting; with files given only those are
        /// committed.
        /// </summary>
        public IRepoProcess CommitProcess(string path, IEnumerable<string> files, string commitMessage, string useAuthor, CommitOptions opts)
        {
            // Each CommitOptions flag adds its own switch. CommitAll also stages changes to
            // tracked files before committing, and Sign asks git to sign the commit with -S.
            var args = GetDefaultExeArgs(path, "commit");
            if (opts.HasFlag(CommitOptions.CommitAll)) args.Add("-a");
            if (opts.HasFlag(CommitOptions.Amend)) args.Add("--amend");
            if (opts.HasFlag(CommitOptions.Signoff)) args.Add("--signoff");
            if (opts.HasFlag(CommitOptions.NoVerify)) args.Add("--no-verify");
            if (opts.HasFlag(CommitOptions.Sign)) args.Add("-S");
            if (!string.IsNullOrEmpty(useAuthor)) args.Add($"--author={useAuthor}");
            var messageFile = TempFileWith(commitMessage);
            // --cleanup=strip removes comment lines, trailing whitespace and surrounding blank
            // lines from the message file.
            args.AddRange(new[] { "--cleanup=strip", "-F", messageFile.FilePath });
            var fileList = files?.ToList();
            // "--" is added only when paths follow. An empty or null file list commits the whole
            // index.
            if (fileList != null && fileList.Count > 0) args.Add("--");
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, fileList, CustomEnvironment, nameof(CommitProcess));
            return WithTempFile(process, messageFile);
        }

        public IEnumerable<IRepoProcess> GetUpdateProcesses(string path, bool cleanUpdate)
        {
            // A clean update is a hard reset to HEAD, which discards staged and unstaged changes,
            // followed by the submodule update. Otherwise HEAD is checked out, which keeps local
            // changes.
            if (cleanUpdate)
                return new List<IRepoProcess> { GitProcess(path, "reset", new[] { "--hard", "-q", "HEAD" }), GetSubmoduleUpdateInitProcess(path) };
            return GetUpdateProcesses(path, "HEAD", false);
        }

        public IEnumerable<IRepoProcess> GetUpdateProcesses(string path, string commit, bool cleanUpdate)
        {
            var args = GetDefaultGitArgs(path, "checkout", LfsArgs(path));
            // --force throws away local changes that would otherwise block the checkout.
            if (cleanUpdate) args.Add("--force");
            args.Add(commit);
            // The trailing "--" marks the commit as a revision rather than a path when a file has
            // the same name.
            args.Add("--");
            return new List<IRepoProcess>
            {
                RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetUpdateProcesses)),
                GetSubmoduleUpdateInitProcess(path),
            };
        }

        /// <summary>
        /// Always returns an invalid process; no git command is built.
        /// </summary>
        public IRepoProcess GetStripProcess(string p1, string p2, bool p3)
        {
            return RepoProcessFactory.CreateInvalidProcess("strip is not a git command");
        }

        #endregion

        #region Branches and tags

        public IEnumerable<IRepoProcess> GetBranchProcesses(string path, string newBranch, string commit = null)
        {
            if (!DvcsHelper.IsLegalName(newBranch))
                return new List<IRepoProcess> { RepoProcessFactory.CreateInvalidProcess(string.Format(Lang.InvalidRefNameMsg, "branch name")) };
            var args = new List<string> { newBranch };
            // Without a commit, the branch starts at the current HEAD. The branch is created but
            // not checked out.
            if (!string.IsNullOrEmpty(commit)) args.Add(commit);
            return new List<IRepoProcess> { GitProcess(path, "branch", args) };
        }

        public IRepoProcess GetSetTrackingBranchProcess(string p, string localBranch, string remoteBranch)
        {
            // The remote branch is joined into one argument, for example "origin/main" gives
            // "--set-upstream-to=origin/main".
            return GitProcess(p, "branch", new[] { "--set-upstream-to=" + remoteBranch, localBranch });
        }

        public IRepoProcess GetDeleteLocalBranchesProcess(string p, List<string> branchesList, bool forceDelete)
        {
            // -d refuses to delete branches that are not merged, while -D deletes them anyway. All
            // names go into one git call.
            return GitProcess(p, "branch", new[] { forceDelete ? "-D" : "-d" }.Concat(branchesList));
        }

        /// <summary>
        /// Git has no closed branches: closing one deletes it.
        /// </summary>
        public IEnumerable<IRepoProcess> GetCloseBranchProcesses(string p1, string branch, string revision, string p2)
        {
            // Uses the non-forced -d, so an unmerged branch is refused. Only branch and p1 are
            // used.
            return new List<IRepoProcess> { GetDeleteLocalBranchesProcess(p1, new List<string> { branch }, false) };
        }

        public IRepoProcess GetResetBranchProcess(string p)
        {
            return GetResetBranchProcess(p, "HEAD", ResetMode.Mixed);
        }

        public IRepoProcess GetTagProcess(string path, string tagName, string commit, bool moveTags, bool localOrLightweight, string message = null)
        {
            if (!DvcsHelper.IsLegalName(tagName))
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Lang.InvalidRefNameMsg, "tag name"));
            var args = GetDefaultExeArgs(path, "tag");
            // -f lets an existing tag of the same name be moved.
            if (moveTags) args.Add("-f");
            TempFile messageFile = null;
            // Annotated tags need a message; an empty one falls back to the tag name. For example,
            // tag "release" with no message is annotated "release".
            if (!localOrLightweight)
            {
                messageFile = TempFileWith(string.IsNullOrEmpty(message) ? tagName : message);
                args.AddRange(new[] { "-a", "-F", messageFile.FilePath });
            }
            args.Add(tagName);
            // Without a commit, git tags the current HEAD.
            if (!string.IsNullOrEmpty(commit)) args.Add(commit);
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetTagProcess));
            // Only annotated tags carry a temp file; a lightweight tag returns the process
            // unchanged.
            return messageFile == null ? process : WithTempFile(process, messageFile);
        }

        public IRepoProcess GetRemoveTagProcess(string path, string tagName)
        {
            return GitProcess(path, "tag", new[] { "-d", tagName });
        }

        #endregion

        #region Merge, rebase, cherry-pick, stash

        public IEnumerable<IRepoProcess> GetMergeProcesses(string path, List<string> mergeSources, MergeOptions opts, int renameSimilarity)
        {
            var args = GetDefaultGitArgs(path, "merge", LfsArgs(path));
            // --no-edit takes git's default merge message without an editor.
            args.Add("--no-edit");
            if (!opts.HasFlag(MergeOptions.Commit)) args.Add("--no-commit");
            if (opts.HasFlag(MergeOptions.NoFastForward)) args.Add("--no-ff");
            if (opts.HasFlag(MergeOptions.IncludeLog)) args.Add("--log");
            // A similarity is passed only when it is from 1 to 100; 0 or any value outside that
            // range leaves git's own rename threshold. For example, 50 gives "-Xfind-renames=50%".
            if (renameSimilarity > 0 && renameSimilarity <= 100) args.Add($"-Xfind-renames={renameSimilarity}%");
            // All sources go into one merge. With more than one, git makes a single merge commit
            // with several parents.
            args.AddRange(mergeSources);
            return new List<IRepoProcess> { RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetMergeProcesses)) };
        }

        public IRepoProcess GetAbortMergeProcess(string path) => GitProcess(path, "merge", new[] { "--abort" });

        public IEnumerable<IRepoProcess> GetGraftAbortProcesses(string p)
        {
            return new List<IRepoProcess> { GitProcess(p, "cherry-pick", new[] { "--abort" }) };
        }

        public IRepoProcess GetGraftContinueProcess(string p)
        {
            var process = GitProcess(p, "cherry-pick", new[] { "--continue" });
            // "true" exits successfully without touching the file, so git keeps the prepared
            // message and continues without waiting on an editor.
            process.EnvironmentCustomisations["GIT_EDITOR"] = "true";
            return process;
        }

        public IRepoProcess GetRebaseProcess(string path, string dest)
        {
            if (!DvcsHelper.IsLegalName(dest))
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Lang.InvalidRefNameMsg, "branch name"));
            return GitProcess(path, "rebase", new[] { dest });
        }

        public IRepoProcess GetRebaseAbortProcess(string path) => GitProcess(path, "rebase", new[] { "--abort" });

        /// <summary>
        /// With a session the commit messages that the continued rebase asks for go to the rebase editor;
        /// without one they are kept as they are.
        /// </summary>
        public IRepoProcess GetContinueRebaseProcess(string path, string guid = null)
        {
            var process = GitProcess(path, "rebase", new[] { "--continue" });
            // An empty guid means no session, so messages are kept through the "true" editor.
            // Otherwise stree_gri and its pipe server are wired in.
            if (string.IsNullOrEmpty(guid)) process.EnvironmentCustomisations["GIT_EDITOR"] = "true";
            else ServeRebaseEditor(process, guid);
            return process;
        }

        public IRepoProcess GetInteractiveRebaseProcess(string path, string guid)
        {
            return GetInteractiveRebaseProcess(path, null, guid);
        }

        /// <summary>
        /// "rebase -i" onto the commit (or the upstream) with stree_gri as git's editors; the named pipe it
        /// talks to is served until the process completes.
        /// </summary>
        public IRepoProcess GetInteractiveRebaseProcess(string path, string sha, string _guid)
        {
            // Without a sha, git rebases onto the branch's configured upstream.
            var args = new List<string> { "-i" };
            if (!string.IsNullOrEmpty(sha)) args.Add(sha);
            var process = GitProcess(path, "rebase", args);
            // The pipe server is started here, when the process is built, not when it runs.
            ServeRebaseEditor(process, _guid);
            return process;
        }

        private void ServeRebaseEditor(IRepoProcess process, string guid)
        {
            // The backslashes are turned into forward slashes and the path is quoted, so git's
            // shell keeps spaces in the path and does not read backslashes as escapes.
            var editor = FileHelper.CombinePath(ConfigurationManager.InstallationFolder, OperatingSystem.IsWindows() ? RebaseEditorName + ".exe" : RebaseEditorName);
            var command = "\"" + editor.Replace('\\', '/') + "\"";
            process.EnvironmentCustomisations["GIT_SEQUENCE_EDITOR"] = command;
            process.EnvironmentCustomisations["GIT_EDITOR"] = command;
            // The "guid" variable carries the same name the server pipe is created with.
            process.EnvironmentCustomisations["guid"] = guid;
            var stop = new CancellationTokenSource();
            // Completion cancels the token, which ends the server loop at its next wait or read.
            process.Completed += (s, e) => stop.Cancel();
            // The server runs on the thread pool and is not awaited; its errors are logged inside
            // it.
            Task.Run(() => RebaseEditorServer(guid, stop.Token));
        }

        /// <summary>
        /// Each editor run connects once, sends the command and the file's full path on two lines, and reads
        /// the answer ("continue" or "cancel") until the pipe closes.
        /// </summary>
        private static async Task RebaseEditorServer(string guid, CancellationToken token)
        {
            // One pipe instance is made per pass, and the instance limit is 1. After each editor
            // run the stream is disposed and a new one waits, so a rebase that stops several times
            // is served one editor run at a time.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(guid, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await pipe.WaitForConnectionAsync(token);
                        var received = new StringBuilder();
                        var buffer = new byte[1024];
                        while (received.ToString().Count(c => c == '\n') < 2)
                        {
                            var read = await pipe.ReadAsync(buffer, 0, buffer.Length, token);
                            if (read == 0) break;
                            received.Append(Encoding.ASCII.GetString(buffer, 0, read));
                        }
                        var lines = received.ToString().Split('\n');
                        // Fewer than two lines, such as a client that closed early, or no callback
                        // means "continue". Otherwise the callback gets the guid, the trimmed
                        // command and the trimmed path, and false sends "cancel". Trim also
                        // removes a trailing "\r".
                        var ok = lines.Length < 2 || RebaseEditorRequest == null || RebaseEditorRequest(guid, lines[0].Trim(), lines[1].Trim());
                        var answer = Encoding.ASCII.GetBytes(ok ? "continue" : "cancel");
                        await pipe.WriteAsync(answer, 0, answer.Length, token);
                        await pipe.FlushAsync(token);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Rebase editor pipe [{0}] failed", guid);
                }
            }
        }

        public void DeleteStash(string path, string name)
        {
            // Runs at once with the name passed as given, for example "stash@{1}"; the result is
            // not returned.
            GitRun(path, "stash", "drop", name);
        }

        #endregion

        #region Submodules and subtrees

        public IRepoProcess GetSubmoduleUpdateInitProcess(string path)
        {
            // --recursive also initializes nested submodules. Pulls and checkouts append this
            // process after their own.
            return GitProcess(path, GitCommandSubmodule, new[] { "update", "--init", "--recursive" });
        }

        public IRepoProcess GetSubmoduleUpdateInitProcess(string path, string localpath)
        {
            // Only the submodule at localpath is updated; the "--" keeps that path from being read
            // as an option.
            return GitProcess(path, GitCommandSubmodule, new[] { "update", "--init", "--recursive", "--", localpath });
        }

        public IEnumerable<IRepoProcess> GetAddSubmoduleProcesses(string path, string localPath, string source, RepoType subtype, string branch, bool recurse)
        {
            return GetAddSubmoduleProcesses(path, localPath, source, branch, recurse);
        }

        public IEnumerable<IRepoProcess> GetAddSubmoduleProcesses(string path, string localPath, string source, string branch, bool recurse)
        {
            if (!Dvcs.PathIsSafe(source, out var message))
                return new List<IRepoProcess> { RepoProcessFactory.CreateInvalidProcess(message) };
            var args = new List<string> { "add" };
            if (!string.IsNullOrEmpty(branch)) args.AddRange(new[] { "-b", branch });
            // -b records the branch to follow for the submodule; "--" comes before the source and
            // the target path.
            args.AddRange(new[] { "--", source, localPath });
            var add = GitProcess(path, GitCommandSubmodule, args);
            ConfigureSshAskPass(path, source, add);
            var processes = new List<IRepoProcess> { add };
            // With recurse, the new submodule's own submodules are fetched by an update limited to
            // localPath.
            if (recurse) processes.Add(GetSubmoduleUpdateInitProcess(path, localPath));
            return processes;
        }

        public IEnumerable<IRepoProcess> GetRemoveSubmoduleProcesses(string repoPath, string subpath, bool force)
        {
            var deinit = new List<string> { "deinit" };
            if (force) deinit.Add("-f");
            deinit.AddRange(new[] { "--", subpath });
            var remove = new List<string> { "-r" };
            if (force) remove.Add("-f");
            remove.AddRange(new[] { "--", subpath });
            // deinit comes first and clears the submodule's working tree and its config entry; "rm
            // -r" then removes the path from the index and disk. force adds -f to both.
            return new List<IRepoProcess> { GitProcess(repoPath, GitCommandSubmodule, deinit), GitProcess(repoPath, GitCommandRemove, remove) };
        }

        public void RemoveSubmodule(string path, string subpath, bool force)
        {
            foreach (var process in GetRemoveSubmoduleProcesses(path, subpath, force))
            {
                // Stops at the first failure and reports it through HandleGitFailure, so rm never
                // runs after a failed deinit.
                if (!process.Run())
                {
                    HandleGitFailure(path, "git submodule remove", process.ExitCode, process.ErrorOutput, true);
                    return;
                }
            }
        }

        public bool DeinitSubmodule(string path, string subpath, bool force)
        {
            return force ? GitRun(path, GitCommandSubmodule, "deinit", "-f", "--", subpath) : GitRun(path, GitCommandSubmodule, "deinit", "--", subpath);
        }

        public void ChangeSubmoduleSource(string path, string localPath, string src, RepoType subtype)
        {
            var record = ListSubmodules(path).FirstOrDefault(s => s.localPath == localPath);
            // A local path that is not among the listed submodules changes nothing.
            if (record == null) return;
            // sync runs only when the write to the modules file succeeded, and it copies the URL
            // from that file into the repository's config.
            if (GitRun(path, GitCommandConfig, "-f", GitModulesFileName, $"submodule.{record.branch}.url", src))
                GitRun(path, GitCommandSubmodule, "sync", "--", localPath);
        }

        private IRepoProcess SubtreeProcess(string path, string action, string prefix, string url, string refspec, bool squash)
        {
            // For example, add with prefix "lib" and squash gives "subtree add --prefix=lib
            // --squash url refspec".
            var args = new List<string> { action, "--prefix=" + prefix };
            if (squash) args.Add("--squash");
            args.AddRange(new[] { url, refspec });
            var process = GitProcess(path, "subtree", args);
            ConfigureSshAskPass(path, url, process);
            return process;
        }

        public IRepoProcess GetAddSubtreeProcess(string p, string relativePrefixPath, string SourcePathUrl, string Refspec, bool SquashCommits)
            => SubtreeProcess(p, "add", relativePrefixPath, SourcePathUrl, Refspec, SquashCommits);

        public IRepoProcess GetPullSubtreeProcess(string p1, string p2, string p3, string p4, bool p5)
            => SubtreeProcess(p1, "pull", p2, p3, p4, p5);

        public IRepoProcess GetPushSubtreeProcess(string p1, string p2, string p3, string p4, bool p5)
            => SubtreeProcess(p1, "push", p2, p3, p4, false);

        #endregion

        #region Patches and external tools

        private IRepoProcess GetCreatePatchProcess(string path, IEnumerable<string> files, DiffOptions opts, string filename)
        {
            var args = GetDefaultExeArgs(path, "diff");
            // --binary keeps binary changes in the patch so it can be applied again. --no-ext-diff
            // and --no-color keep the output plain diff text.
            args.AddRange(new[] { "--no-color", "--no-ext-diff", "--binary" });
            // The DiffContentMask bits choose the comparison: index against repository adds
            // --cached, tree against index adds nothing, and any other value diffs the working
            // tree against HEAD.
            if ((opts & DiffOptions.DiffContentMask) == DiffOptions.DiffIndexAgainstRepo) args.Add("--cached");
            else if ((opts & DiffOptions.DiffContentMask) != DiffOptions.DiffTreeAgainstIndex) args.Add("HEAD");
            args.Add("--");
            args.AddRange(files);
            return RepoProcessFactory.CreateFileOutputRepoProcess(ExePath, path, args, CustomEnvironment, filename, nameof(GetCreatePatchProcess));
        }

        /// <summary>
        /// Applies to the index, the working copy, or as commits (a mailbox patch); strip level 0 leaves git's
        /// default of one leading path part.
        /// </summary>
        public IRepoProcess ApplyPatchFromFileProcess(string path, string patchFile, PatchMode mode, bool reverse, DiffOptions opts, int stripLevel = 0, string basePath = null, bool dryRun = false)
        {
            // ApplyAsCommit uses "git am" to make commits from a mailbox patch; every other mode
            // uses "git apply".
            var args = GetDefaultExeArgs(path, mode == PatchMode.ApplyAsCommit ? "am" : "apply");
            if (mode == PatchMode.ApplyToIndex) args.Add("--index");
            // -R, --check and -C1 are only given to apply. -C1 lets a hunk match with just one
            // line of context.
            if (mode != PatchMode.ApplyAsCommit)
            {
                if (reverse) args.Add("-R");
                if (dryRun) args.Add("--check");
                if (opts.HasFlag(DiffOptions.PatchAllowFuzzy)) args.Add("-C1");
            }
            if (opts.HasFlag(DiffOptions.IgnoreWhitespace)) args.Add("--ignore-whitespace");
            // For example, stripLevel 2 gives -p2, which removes two leading path parts.
            if (stripLevel > 0) args.Add($"-p{stripLevel}");
            // basePath becomes a forward-slash prefix, for example "sub\dir" gives
            // "--directory=sub/dir".
            if (!string.IsNullOrEmpty(basePath)) args.Add("--directory=" + basePath.Replace('\\', '/'));
            args.Add(patchFile);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(ApplyPatchFromFileProcess));
        }

        public IRepoProcess GetApplyPatchProcess(string path, string file, string basePath, int stripLevel, PatchMode applyMode, bool dryRun)
        {
            // Never reversed; the other settings come from the arguments.
            return ApplyPatchFromFileProcess(path, file, applyMode, false, DiffOptions.DiffTreeAgainstRepo, stripLevel, basePath, dryRun);
        }

        private IRepoProcess DiffToolProcess(string path, IEnumerable<string> revisions, string file)
        {
            var args = GetDefaultExeArgs(path, "difftool");
            args.Add("-y");
            // With a custom tool, the choice of tool is left to git's configuration; otherwise the
            // tool name fixed in --tool is forced.
            if (DiffTool != DiffMergeTool.Custom) args.Add("--tool=sourcetree");
            // Null and empty revisions are dropped, which is how an unused --cached slot or a
            // missing baseCommit disappears.
            args.AddRange(revisions.Where(r => !string.IsNullOrEmpty(r)));
            args.Add("--");
            args.Add(file);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetExternalDiffProcess));
        }

        public IRepoProcess GetExternalDiffProcess(string path, string file, DiffOptions opts)
        {
            // Only index-against-repository diffs pass --cached; every other option compares the
            // working tree with the index.
            return DiffToolProcess(path, new[] { (opts & DiffOptions.DiffContentMask) == DiffOptions.DiffIndexAgainstRepo ? "--cached" : null }, file);
        }

        public IRepoProcess GetExternalDiffProcess(string path, string file, string baseCommit, DiffOptions opts)
        {
            return DiffToolProcess(path, new[] { (opts & DiffOptions.DiffContentMask) == DiffOptions.DiffIndexAgainstRepo ? "--cached" : null, baseCommit }, file);
        }

        public IRepoProcess GetStashExternalDiffProcess(string path, string file, string stashName)
        {
            // A stash's first parent is the commit it was made on, so this shows what the stash
            // changed. For example, "stash@{0}" gives "stash@{0}^1 stash@{0}".
            return DiffToolProcess(path, new[] { stashName + "^1", stashName }, file);
        }

        public IRepoProcess GetExternalDiffProcess(string path, string file, string commit)
        {
            // commit^ is the first parent, so the diff shows what the commit introduced.
            return DiffToolProcess(path, new[] { commit + "^", commit }, file);
        }

        public IRepoProcess GetExternalDiffProcess(string path, string file, string commitFrom, String commitTo)
        {
            return DiffToolProcess(path, new[] { commitFrom, commitTo }, file);
        }

        #endregion

        #region Extensions (git has none of its own)

        /// <summary>
        /// Each call returns a fresh empty collection, and the two setters below store nothing.
        /// </summary>
        public Dictionary<string, string> GetUserExtensions() => new Dictionary<string, string>();

        public HashSet<string> GetEnabledUserExtensions() => new HashSet<string>();

        public Dictionary<string, string> GetCoreExtensions() => new Dictionary<string, string>();

        public HashSet<string> GetDisabledInternalExtensions() => new HashSet<string>();

        public void SetUserExtensionsEnabled(HashSet<string> enabledExtSet, HashSet<string> disabledExtSet)
        {
        }

        public void SaveExtensions()
        {
        }

        public List<DvcsExtension> LoadExtensions()
        {
            // Lists the imported extension parts, all reported as enabled and internal; a null
            // import gives an empty list.
            return (DvcsExtensions ?? Enumerable.Empty<Model.Dvcss.IDvcsExtension>())
                .Select(e => new DvcsExtension { Name = e.Name, Location = e.InstallationPath, Enabled = true, IsInternal = true }).ToList();
        }

        #endregion

        #region git-flow

        /// <summary>
        /// The name after the flow prefix when the current branch is of that kind, else an empty string.
        /// </summary>
        private string GetFlowCurrentState(string path, string kind)
        {
            var prefix = GetFlowPrefixes(path)[kind];
            var branch = CurrentBranch(path);
            // For example, prefix "feature/" with current branch "feature/login" gives "login". An
            // empty prefix gives an empty string.
            return !string.IsNullOrEmpty(prefix) && branch.StartsWith(prefix) ? branch.Substring(prefix.Length) : string.Empty;
        }

        private IEnumerable<string> GetFlowListAndCurrent(string path, string kind, out string current)
        {
            var prefix = GetFlowPrefixes(path)[kind];
            current = GetFlowCurrentState(path, kind);
            // With no prefix, the list is empty, but current has already been set.
            if (string.IsNullOrEmpty(prefix)) return new List<string>();
            // Keeps only branches under the prefix and strips the prefix from each name.
            return GetBranches(path).Where(b => b.StartsWith(prefix)).Select(b => b.Substring(prefix.Length)).ToList();
        }

        #endregion

        #region git-lfs

        public IRepoProcess GetLargeFileSupportVersionProcess()
        {
            // Runs from the temp folder, so no repository is needed.
            return GitProcess(Path.GetTempPath(), "lfs", new[] { "version" });
        }

        public Version GetLargeFileSupportVersion()
        {
            var process = GetLargeFileSupportVersionProcess();
            process.Run();
            // Takes two or three numeric parts after "git-lfs/"; for example, "git-lfs/3.4.0
            // (GitHub; windows amd64)" yields 3.4.0.
            var match = Regex.Match(process.Output ?? string.Empty, @"git-lfs/(\d+\.\d+(\.\d+)?)");
            // A failed run or no match gives new Version(), which is 0.0, and the callers read
            // that as not installed.
            return process.Success && match.Success ? new Version(match.Groups[1].Value) : new Version();
        }

        public bool IsLargeFileSupportInstalled() => GetLargeFileSupportVersion() > new Version();

        public bool IsLargeFileSupportRecommendedVersionInstalled(Version version) => version >= new Version(RequiredGitLfsVersion);

        public bool CheckLargeFilesInstalled(bool fixAndpromptUser)
        {
            var version = GetLargeFileSupportVersion();
            // A missing git-lfs pushes the install notice, and an old one pushes the upgrade
            // notice. Nothing is pushed when fixAndpromptUser is false. The result only says
            // whether any version was found.
            if (fixAndpromptUser && version <= new Version())
                PushDvcsFlagNotification(typeof(Notifications.ILargeFileSupportRequiresInstallationNotification));
            else if (fixAndpromptUser && !IsLargeFileSupportRecommendedVersionInstalled(version))
                PushDvcsFlagNotification(typeof(Notifications.ILargeFileSupportRequiresUpgradingNotification));
            return version > new Version();
        }

        public string GetLargeFileSupportInstallationStatusMessage(Version version)
        {
            if (version <= new Version()) return Lang.GitLfsInstallationRequiredHeader;
            // An empty string means the installed version needs no message.
            return IsLargeFileSupportRecommendedVersionInstalled(version) ? string.Empty : Lang.GitLfsUpgradeRequiredHeader;
        }

        /// <summary>
        /// The install check runs first and may push a notification; "lfs install --local" runs
        /// only if a version was found.
        /// </summary>
        public bool LargeFilesInit(string path) => CheckLargeFilesInstalled(true) && GitRun(path, "lfs", "install", "--local");

        /// <summary>
        /// The patterns "git lfs track" lists, without the attributes file each comes from.
        /// </summary>
        public IEnumerable<string> GetLargeFilesTracked(string path)
        {
            var output = GitOutput(path, "lfs", "track") ?? string.Empty;
            // Keeps indented lines that end in a parenthesised source and takes the pattern before
            // it. For example, "    *.psd (.gitattributes)" gives "*.psd", while the header line
            // does not match.
            return output.ToArrayOfLines().Select(l => Regex.Match(l, @"^\s+(.+?) \(.*\)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>
        /// All patterns go into a single "git lfs track" call.
        /// </summary>
        public bool LargeFilesTrack(string path, IEnumerable<string> exts) => GitRun(path, "lfs", new[] { "track" }.Concat(exts).ToArray());

        public bool LargeFilesUnTrack(string path, IEnumerable<string> exts) => GitRun(path, "lfs", new[] { "untrack" }.Concat(exts).ToArray());

        /// <summary>
        /// A pull is needed while any tracked file is still only a pointer ("-" in "git lfs ls-files").
        /// </summary>
        public bool NeedsLargeFilesPull(string path)
        {
            var output = GitOutput(path, "lfs", "ls-files") ?? string.Empty;
            // Each line is an object id, a marker and a path. For example, "a1b2c3d4 - big.bin"
            // matches, while "a1b2c3d4 * big.bin" does not.
            return output.ToArrayOfLines().Any(l => Regex.IsMatch(l, @"^\S+ - "));
        }

        /// <summary>
        /// True when a file is above the size the repository's large-file setting allows.
        /// </summary>
        public bool CheckForOversizedFiles(IEnumerable<string> files, Repository repo)
        {
            // The setting is in megabytes with a default of 100. Multiplying by long values avoids
            // int overflow, so 100 gives 104857600 bytes.
            var limit = ConfigurationManager.GetSettingValue("LargeFileSizeLimitMB", 100) * 1024L * 1024L;
            // Relative paths are resolved against repo.Path, missing files are skipped, and the
            // first file over the limit stops the search.
            return files.Select(f => Path.IsPathRooted(f) ? f : FileHelper.CombinePath(repo.Path, f))
                .Any(f => FileHelper.FileExists(f) && new FileInfo(f).Length > limit);
        }

        private IEnumerable<IRepoProcess> LfsProcesses(string path, string remote, params string[] args)
        {
            var process = GitProcess(path, "lfs", args);
            // A null remote is treated as "origin" for the askpass setup only; the lfs arguments
            // are unchanged.
            ConfigureSshAskPass(path, remote ?? "origin", process);
            return new List<IRepoProcess> { process };
        }

        public IEnumerable<IRepoProcess> LargeFilesPullProcesses(string path) => LfsProcesses(path, null, "pull");

        public IEnumerable<IRepoProcess> LargeFilesPullProcesses(string path, string remote) => LfsProcesses(path, remote, "pull", remote);

        public IEnumerable<IRepoProcess> LargeFilesFetchProcesses(string path, string remote) => LfsProcesses(path, remote, "fetch", remote);

        public IEnumerable<IRepoProcess> LargeFilesCheckoutProcesses(string path) => LfsProcesses(path, null, "checkout");

        public IEnumerable<IRepoProcess> LargeFilesPruneProcesses(string path, bool verifyRemote)
            => verifyRemote ? LfsProcesses(path, null, "prune", "--verify-remote") : LfsProcesses(path, null, "prune");

        #endregion

        #region git-svn

        /// <summary>
        /// The repository counts as using git-svn when its config has a non-empty
        /// svn-remote.svn.url.
        /// </summary>
        public bool HasSvnInterop(string path) => !string.IsNullOrEmpty(GetRepoConfig(path, "svn-remote.svn.url"));

        public string GetSvnUrl(string path) => GetRepoConfig(path, "svn-remote.svn.url");

        public IEnumerable<IRepoProcess> GetSvnDCommitProcesses(string path, string dcommitbranch)
        {
            var args = new List<string> { "dcommit" };
            // --commit-url sends the commits to the given URL instead of the one in config.
            if (!string.IsNullOrEmpty(dcommitbranch)) args.AddRange(new[] { "--commit-url", dcommitbranch });
            return new List<IRepoProcess> { GitProcess(path, "svn", args) };
        }

        public IRepoProcess GetSvnCloneProcess(string source, string destination, int svnStartRevision = 0, string authorMapFile = null)
        {
            var args = new List<string> { "clone" };
            // For example, start 1200 gives "-r1200:HEAD", so earlier history is skipped; 0 or
            // less clones everything.
            if (svnStartRevision > 0) args.Add($"-r{svnStartRevision}:HEAD");
            if (!string.IsNullOrEmpty(authorMapFile)) args.Add("--authors-file=" + authorMapFile);
            args.AddRange(new[] { source, destination });
            // Runs from the temp folder since the destination does not exist yet, and output is
            // delivered while it runs.
            var process = GitProcess(Path.GetTempPath(), "svn", args);
            process.ReturnProgressiveOutput = true;
            return process;
        }

        public IEnumerable<IRepoProcess> GetSvnFetchProcesses(string path) => new List<IRepoProcess> { GitProcess(path, "svn", new[] { "fetch" }) };

        public IRepoProcess GetSvnRebaseProcess(string path) => GitProcess(path, "svn", new[] { "rebase" });

        public IRepoProcess GetSvnTagProcess(string path, string tagName, string message)
        {
            // A null message falls back to the tag name.
            return GitProcess(path, "svn", new[] { "tag", "-m", message ?? tagName, tagName });
        }

        public IRepoProcess GetSvnBranchProcess(string p, string sanitisedName) => GitProcess(p, "svn", new[] { "branch", sanitisedName });

        /// <summary>
        /// The last commit may be amended while it is not in Subversion yet, that is, ahead of the svn branch.
        /// </summary>
        public bool GitSvnIsSafeToEditLastCommit(string path)
        {
            var output = GitOutput(path, "svn", "dcommit", "--dry-run");
            // The dry run prints a diff-tree line for each commit it would send; at least one such
            // line means local commits are not in Subversion yet. Null output counts as false.
            return output != null && output.Contains("diff-tree");
        }

        public bool ValidateSvnUrl(string s, StringBuilder svnoutput)
        {
            // Runs the svn client directly rather than git, from the temp folder. When a builder
            // is given, it receives the output on success or the error text on failure.
            var process = RepoProcessFactory.CreateRepoProcess("svn", Path.GetTempPath(), new List<string> { "info", s }, CustomEnvironment, nameof(ValidateSvnUrl));
            process.Run();
            svnoutput?.Append(process.Success ? process.Output : process.ErrorOutput);
            return process.Success;
        }

        #endregion
    }
}
