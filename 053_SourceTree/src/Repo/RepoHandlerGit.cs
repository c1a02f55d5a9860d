/*
 * Answers read-only repository queries for Git working copies through LibGit2Sharp, falling back
 * to the base handler's implementation (which the log messages call git.exe) when in-process
 * access is switched off or fails. Every query follows the same path: ShouldUseLibGit decides, a
 * short-lived Repository is opened and disposed inside a using block, and any exception is logged
 * and answered by the matching base method instead. A partial LibGit2Sharp result is thrown away
 * whenever the fallback runs. Listing submodules is the one exception: a suspected corrupt
 * .gitmodules file is raised to the caller rather than retried. ByBranchNameComparer orders the
 * branch list built by GetBranchesFull.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using LibGit2Sharp;
using Microsoft.Extensions.Logging;
using SourceTree.Diagnostics;
using SourceTree.Excceptions;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Conflicts;
using SourceTree.Model.Dvcss;
using SourceTree.Repositories;
using SourceTree.Utils;
using Conflict = SourceTree.Model.Conflicts.Conflict;
using Stash = SourceTree.Model.Stash;
using Repository = LibGit2Sharp.Repository;

namespace SourceTree.Repo
{
    public class RepoHandlerGit : RepoHandlerGitOld
    {
        /// <summary>
        /// Shared by all instances; each LibGit2Sharp failure is logged here before the base method
        /// is called.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RepoHandlerGit));

        /// <summary>
        /// MEF builds the handler through this constructor; every dependency is passed to the base
        /// unchanged, and this class keeps no state of its own.
        /// </summary>
        [ImportingConstructor]
        public RepoHandlerGit(IDvcs dvcs,
            Security.IInteractionsManager interactionsManager,
            Web.IWebManager webManager,
            Scheduler.IDispatcher dispatcher,
            Configuration.IConfigurationManager configurationManager,
            Utils.IRepoProcessFactory repoProcessFactory,
            IFailureHandler failureHandler,
            Applications.IApplicationManager applicationManager,
            Notifications.INotificationsManager notificationsManager,
            Download.IDownloadManager downloadManager,
            IEnumerable<IDvcsExtension> extensions,
            Security.ISecretManager secretManager,
            Notifications.IDvcsFlagNotificationsManager dvcsFlagNotificationsManager) : base(dvcs, interactionsManager, webManager, dispatcher, configurationManager, repoProcessFactory, failureHandler, applicationManager, notificationsManager, downloadManager, extensions, secretManager, dvcsFlagNotificationsManager)
        {
        }

        /// <summary>
        /// Gate called at the start of every query, so each query rereads the setting, the
        /// .git/config file and the repository layout. Checks run in order: the user setting, then
        /// a GVFS-enabled repository, then whether LibGit2Sharp recognises the path as a
        /// repository. Any exception counts as false, so the caller falls back rather than failing.
        /// </summary>
        private bool ShouldUseLibGit(string path)
        {
            try
            {
                if (!CanUseLibGit())
                {
                    return false;
                }

                if (IsConfiguredForGVFS(path))
                    return false;

                // Only a path LibGit2Sharp accepts as a repository gets true; anything else falls
                // through to false.
                if (Repository.IsValid(path))
                    return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"LibGit2Sharp exception for path: {path}");
            }
            return false;
        }

        /// <summary>
        /// Remote-tracking branches come back by friendly name, such as "origin/main" for
        /// refs/remotes/origin/main.
        /// </summary>
        public override IEnumerable<string> GetRemoteBranches(string path)
        {
            List<string> result = new List<string>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        // IsRemote keeps only remote-tracking branches; GetBranches uses the
                        // opposite filter.
                        foreach (var branch in repo.Branches.Where(p => p.IsRemote))
                        {
                            result.Add(branch.FriendlyName);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Names already added before the failure stay in the list, and the fallback's
                    // names are appended after them.
                    Logger.LogError(e, "Get remote branches failed, falling back to git.exe");
                    result.AddRange(base.GetRemoteBranches(path));
                }
            }
            else
            {
                result.AddRange(base.GetRemoteBranches(path));
            }
            return result;
        }

        /// <summary>
        /// Returns the checked-out branch's short name, or DetachedBranchText when HEAD points
        /// directly at a commit.
        /// </summary>
        public override string CurrentBranch(string path)
        {
            string branchName = "";
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        branchName = repo.Info.IsHeadDetached ? DetachedBranchText : repo.Head.FriendlyName;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Get current branch failed, falling back to git.exe");
                    branchName = base.CurrentBranch(path);
                }
            }
            else
            {
                branchName = base.CurrentBranch(path);
            }
            return branchName;
        }

        /// <summary>
        /// Returns the full SHA of the commit HEAD points to; an unborn branch with no commits has
        /// no tip, so the result stays an empty string.
        /// </summary>
        public override string GetCurrentRevision(string path)
        {
            string revision = "";
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        if (repo.Head != null && repo.Head.Tip != null)
                            revision = repo.Head.Tip.Sha;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Get current revision failed, falling back to git.exe");
                    revision = base.GetCurrentRevision(path);
                }
            }
            else
            {
                revision = base.GetCurrentRevision(path);
            }
            return revision;
        }

        /// <summary>
        /// Maps each configured remote's name to its URL. On failure the whole dictionary is
        /// replaced by the fallback's result rather than merged with it.
        /// </summary>
        public override Dictionary<string, string> GetRemoteRepositories(string path)
        {
            var remoteRepositories = new Dictionary<string, string>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        foreach (var remote in repo.Network.Remotes)
                        {
                            remoteRepositories.Add(remote.Name, remote.Url);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get remote repos, falling back to git.exe");
                    remoteRepositories = base.GetRemoteRepositories(path);
                }
            }
            else
            {
                remoteRepositories = base.GetRemoteRepositories(path);
            }
            return remoteRepositories;
        }

        /// <summary>
        /// Builds the "Name &lt;email&gt;" string from user.name and user.email as LibGit2Sharp
        /// resolves them across all configuration levels. If either value is unset the result stays
        /// empty, and the fallback is not tried.
        /// </summary>
        public override string GetDefaultAuthorDisplayString(string path)
        {
            string result = string.Empty;
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        var userName = repo.Config.Get<string>(GitConfigUserName);
                        var email = repo.Config.Get<string>(GitConfigEmail);
                        if (userName != null && email != null)
                            result = string.Format("{0} <{1}>", userName.Value, email.Value);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get author and email, falling back to git.exe");
                    result = base.GetDefaultAuthorDisplayString(path);
                }
            }
            else
            {
                result = base.GetDefaultAuthorDisplayString(path);
            }
            return result;
        }

        /// <summary>
        /// Reads one setting from the repository's own config file only; global and system values
        /// are ignored here. An unset name yields null through the ?. operator, not the empty
        /// string the variable starts with.
        /// </summary>
        internal override string GetRepoConfig(string path, string name)
        {
            string result = string.Empty;
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        result = repo.Config.Get<string>(name, ConfigurationLevel.Local)?.Value;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get repo config, falling back to git.exe");
                    result = base.GetRepoConfig(path, name);
                }
            }
            else
            {
                result = base.GetRepoConfig(path, name);
            }
            return result;
        }

        /// <summary>
        /// Fills a CommitDetails from one commit. A blank revision or the literal "0" skips
        /// LibGit2Sharp and goes straight to the base method. A revision that resolves to something
        /// other than a commit leaves the details at their defaults.
        /// </summary>
        public override CommitDetails GetCommitDetails(string path, string revision, string hgBundle = null)
        {
            CommitDetails details = new CommitDetails();
            if (ShouldUseLibGit(path) && !string.IsNullOrWhiteSpace(revision) && revision != "0")
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        // Lookup accepts any revision string LibGit2Sharp can resolve; the as-cast
                        // yields null when the object is not a commit.
                        var commit = repo.Lookup(revision, ObjectType.Commit) as Commit;
                        if (commit != null)
                        {
                            details.sha = details.revision = commit.Sha;
                            // The short SHA is the first seven hex characters of the full
                            // 40-character SHA.
                            details.shaShort = commit.Sha.Substring(0,7);
                            // Author is formatted as "Name <email>", while committer gets the name
                            // alone.
                            details.author = commit.Author.Name + " <" + commit.Author.Email + ">";
                            details.authorDate = commit.Author.When.DateTime;
                            details.committer = commit.Committer.Name;
                            details.commitDate = commit.Committer.When.DateTime;
                            details.message = commit.Message;
                            details.messageFirstLine = commit.MessageShort;
                            List<string> tags = new List<string>();
                            // Scans every tag and keeps those whose target SHA equals this
                            // commit's, so the cost grows with the number of tags.
                            foreach (var tag in repo.Tags)
                            {
                                if (tag.Target.Sha == commit.Sha)
                                {
                                    tags.Add(tag.FriendlyName);
                                }
                            }
                            details.tags = tags.ToArray();
                            List<string> parents = new List<string>();
                            // Parents keep Git's order, so for a merge the first entry is the
                            // branch that was merged into.
                            foreach (var parent in commit.Parents)
                            {
                                parents.Add(parent.Sha);
                            }
                            details.parents = parents.ToArray();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get commit details, falling back to git.exe");
                    details = base.GetCommitDetails(path, revision);
                }
            }
            else
            {
                details = base.GetCommitDetails(path, revision);
            }
            return details;
        }

        /// <summary>
        /// Lists the paths a commit changed, diffing its tree against its first parent only; for a
        /// merge commit this shows what the merge brought in relative to that parent.
        /// </summary>
        public override List<string> GetModifiedFilesInCommit(string path, string revision)
        {
            List<string> result = new List<string>();
            if (ShouldUseLibGit(path) && !string.IsNullOrWhiteSpace(revision) && revision != "0")
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        var commit = repo.Lookup(revision, ObjectType.Commit) as Commit;

                        if (commit != null)
                        {
                            Commit previousCommit = commit.Parents.FirstOrDefault();

                            if (null != previousCommit)
                            {
                                TreeChanges treeChanges = repo.Diff.Compare<TreeChanges>(previousCommit.Tree, commit.Tree);
                                // Paths are the change's path, and entries reported as Unmodified
                                // are dropped.
                                result = treeChanges.Where(change => change.Status != ChangeKind.Unmodified).Select(change => change.Path).ToList();
                            }
                            else
                            {
                                // A root commit has no parent to diff against. It is compared
                                // with an empty tree instead.
                                TreeChanges treeChanges = repo.Diff.Compare<TreeChanges>(null, commit.Tree);
                                result = treeChanges.Where(change => change.Status != ChangeKind.Unmodified).Select(change => change.Path).ToList();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to GetModifiedFilesInCommit, falling back to git.exe");
                    result = base.GetModifiedFilesInCommit(path, revision);
                }
            }
            else
            {
                result = base.GetModifiedFilesInCommit(path, revision);
            }
            return result;
        }

        /// <summary>
        /// Reports how far the current branch is behind (incoming) and ahead of (outgoing) its
        /// upstream. Both out values are zeroed first so they hold a defined value on every path.
        /// Returns true once the counts have been read, even when HEAD has no upstream and both
        /// stay 0.
        /// </summary>
        public override bool GetIncomingOutgoingChanges(string path, bool localOnly, bool prune, bool fetchTags,
            out uint incoming, out uint outgoing)
        {
            bool result = false;
            incoming = 0;
            outgoing = 0;
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        // Unless localOnly is set, fetch processes run before the counts are read.
                        // The ahead and behind numbers are computed against the local
                        // remote-tracking refs, so skipping the fetch gives counts as of the last
                        // fetch.
                        if (!localOnly)
                        {
                            var processes = new List<IRepoProcess>();
                            processes.AddRange(GetFetchProcesses(path, null, null, prune, fetchTags, false));
                            // Repositories with SVN interop also get the SVN fetch processes
                            // appended, running after the Git fetches.
                            if (HasSvnInterop(path))
                                processes.AddRange(GetSvnFetchProcesses(path));
                            foreach (var proc in processes)
                            {
                                // Prompts are suppressed because this runs as a background
                                // refresh; each process runs to completion in turn, on the
                                // caller's thread.
                                proc.SuppressUserPrompts = true;
                                proc.Run();
                            }
                        }

                        Branch localBranch = repo.Head;
                        if (localBranch != null && localBranch.TrackingDetails != null)
                        {
                            // A null count is treated as 0; for example, BehindBy 3 and AheadBy
                            // null give incoming 3 and outgoing 0.
                            incoming = (uint)(localBranch.TrackingDetails.BehindBy ?? 0);
                            outgoing = (uint) (localBranch.TrackingDetails.AheadBy ?? 0);
                        }
                       
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    // Unlike the other queries, this failure is logged at debug level and only its
                    // message is kept.
                    Logger.LogDebug("GetIncomingOutgoingChanges failed: " + e.Message);
                    result = base.GetIncomingOutgoingChanges(path, localOnly, prune, fetchTags, out incoming, out outgoing);
                }        
            }
            else
            {
                result = base.GetIncomingOutgoingChanges(path, localOnly, prune, fetchTags, out incoming, out outgoing);
            }
            return result;
        }

        /// <summary>
        /// Builds a map keyed by local branch name that describes each branch's upstream for
        /// pulling. A branch without an upstream is left out. Writing through the indexer means a
        /// repeated key overwrites the earlier entry instead of throwing.
        /// </summary>
        public override Dictionary<string, TrackingBranchInfo> GetTrackingBranchesForPull(string path)
        {
            Dictionary<string, TrackingBranchInfo> branches = new Dictionary<string, TrackingBranchInfo>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        // Use the local branches and ignore the remote ones because they don't have TrackingDetails
                        foreach (var branch in repo.Branches)
                        {
                            if (branch != null && branch.TrackedBranch != null)
                            {
                                var remote = branch.TrackedBranch.RemoteName;
                                var remoteBranch = branch.TrackedBranch.FriendlyName;
                                // The upstream's short name has its "remote/" prefix removed. For
                                // example, a local "main" tracking "origin/main" gets Branch
                                // "main", RemoteBranchForPull "origin/main" and Remote "origin".
                                var remotePrefix = remote + "/";
                                if (remoteBranch.StartsWith(remotePrefix, StringComparison.Ordinal))
                                {
                                    remoteBranch = remoteBranch.Substring(remotePrefix.Length);
                                }
                                var tracking = new TrackingBranchInfo()
                                {
                                    Branch = remoteBranch,
                                    RemoteBranchForPull = branch.TrackedBranch.FriendlyName,
                                    Remote = remote
                                };
                                if (branch.TrackingDetails != null)
                                {
                                    // Ahead and Behind are set only when tracking details exist
                                    // and otherwise keep their default values.
                                    tracking.Ahead = (uint)(branch.TrackingDetails.AheadBy ?? 0);
                                    tracking.Behind = (uint)(branch.TrackingDetails.BehindBy ?? 0);
                                }
                                branches[branch.FriendlyName] = tracking;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get tracking branches, falling back to git.exe");
                    // Returns the fallback directly, discarding any entries already collected.
                    return base.GetTrackingBranchesForPull(path);
                }
            }
            else
            {
                branches = base.GetTrackingBranchesForPull(path);
            }
            return branches;
        }

        /// <summary>
        /// Converts each stash into the app's Stash model. Newlines are removed from the message so
        /// the description fits on one line.
        /// </summary>
        public override IEnumerable<Stash> ListStashes(string path)
        {
            List<Stash> stashes = new List<Stash>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        foreach (var stash in repo.Stashes)
                        {
                            stashes.Add(new Stash
                            {
                                Name = stash.FriendlyName,
                                Description = stash.Message.Replace("\n", ""),
                                Date = stash.WorkTree.Author.When.ToUniversalTime().LocalDateTime.ToString()
                            });
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get stashes, falling back to git.exe");
                    stashes.AddRange(base.ListStashes(path));
                }
            }
            else
            {
                stashes.AddRange(base.ListStashes(path));
            }
            return stashes;
        }

        /// <summary>
        /// Local branch short names only; remote-tracking branches are filtered out by IsRemote.
        /// </summary>
        public override IEnumerable<string> GetBranches(string path)
        {
            List<string> result = new List<string>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        foreach (var branch in repo.Branches.Where(b => !b.IsRemote))
                        {
                            result.Add(branch.FriendlyName);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get local branches, falling back to git.exe");
                    result.AddRange(base.GetBranches(path));
                }
            }
            else
            {
                result.AddRange(base.GetBranches(path));
            }
            return result;
        }

        /// <summary>
        /// Builds full details for local branches, sorted by name with ByBranchNameComparer.
        /// Because a SortedSet rejects elements the comparer calls equal, two branches whose names
        /// differ only in letter case (say "Feature" and "feature") produce one entry, and the one
        /// enumerated first is kept.
        /// </summary>
        public override IEnumerable<BranchInfo> GetBranchesFull(string path)
        {
            SortedSet<BranchInfo> result = new SortedSet<BranchInfo>(new ByBranchNameComparer());
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        foreach (var branch in repo.Branches)
                        {
                            if (branch.IsRemote)
                                continue;

                            BranchInfo branchInfo = new BranchInfo
                            {
                                Commit = branch.Tip.Sha,
                                FriendlyName = branch.FriendlyName,
                                LabelType = LabelType.Branch,
                                IsCurrent = branch.IsCurrentRepositoryHead
                            };

                            if (branch.TrackedBranch != null)
                            {
                                string trackedBranchName = branch.TrackedBranch.FriendlyName;
                                // When the upstream's friendly name begins with its remote name,
                                // that name and the following separator are removed. For example,
                                // "origin/dev" with remote "origin" becomes "dev".
                                if (trackedBranchName.StartsWith(branch.TrackedBranch.RemoteName))
                                {
                                    trackedBranchName = trackedBranchName.Substring(
                                        branch.TrackedBranch.RemoteName.Length + 1);
                                }

                                TrackingBranchInfo trackingBranchInfo = new TrackingBranchInfo
                                {
                                    Branch = trackedBranchName,
                                    RemoteBranchForPull = branch.TrackedBranch.FriendlyName,
                                    Remote = branch.TrackedBranch.RemoteName
                                };

                                if (branch.TrackingDetails != null)
                                {
                                    trackingBranchInfo.Ahead = (uint) (branch.TrackingDetails.AheadBy ?? 0);
                                    trackingBranchInfo.Behind = (uint) (branch.TrackingDetails.BehindBy ?? 0);
                                }

                                branchInfo.TrackingBranchInfo = trackingBranchInfo;
                            }
                            // A tracking branch is attached only when the local branch has an
                            // upstream; otherwise TrackingBranchInfo stays unset.
                            result.Add(branchInfo);         
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get full branches, falling back to git.exe");
                    // Both this failure path and the else branch return the base result directly,
                    // so the sorted set is used only on success.
                    return base.GetBranchesFull(path);
                }
            }
            else
            {
                return base.GetBranchesFull(path);
            }
            return result;
        }

        /// <summary>
        /// Turns every reference in the repository into a LogLabel of name, type and target commit,
        /// and returns them ordered by label text.
        /// </summary>
        public override IEnumerable<LogLabel> GetAllCommitLabels(string path, LogOptions opts)
        {
            List<LogLabel> logLabels = new List<LogLabel>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        foreach (var reference in repo.Refs)
                        {
                            LabelType type = LabelType.Other;
                            string name = reference.CanonicalName;
                            // A symbolic reference's target is another ref name, such as HEAD
                            // pointing at "refs/heads/main", so it is resolved to the direct
                            // reference's SHA. This gives null if resolution fails.
                            string target = reference.TargetIdentifier;
                            if (target.StartsWith("refs/"))
                                target = reference.ResolveToDirectReference()?.TargetIdentifier;

                            if (reference.IsLocalBranch && !reference.IsTag)
                            {
                                // Strips the 11-character "refs/heads/" prefix, so
                                // "refs/heads/feature/x" becomes "feature/x".
                                name = reference.CanonicalName.Substring(11); //refs/heads/
                                type = LabelType.Branch;
                            }
                            else if (reference.IsTag)
                            {
                                if (reference.IsRemoteTrackingBranch && opts.HasFlag(LogOptions.IncludeRemotes))
                                {
                                    name = reference.CanonicalName.Substring(18);
                                    type = LabelType.RemoteTag;
                                }
                                else
                                {
                                    // Strips the 10-character "refs/tags/" prefix, so
                                    // "refs/tags/v1" becomes "v1".
                                    name = reference.CanonicalName.Substring(10);
                                    type = LabelType.Tag;
                                }
                                // For tags, the target is replaced by the SHA of the object the
                                // tag collection reports for that short name, or null when no tag
                                // by that name is found.
                                target = repo.Tags[name]?.Target.Sha;
                            }
                            else if (reference.IsRemoteTrackingBranch && opts.HasFlag(LogOptions.IncludeRemotes))
                            {
                                // Strips the 13-character "refs/remotes/" prefix, so
                                // "refs/remotes/origin/main" becomes "origin/main".
                                name = reference.CanonicalName.Substring(13); //refs/remotes/
                                type = LabelType.RemoteBranch;
                            }

                            // References matching none of the branches above are still added, with
                            // their full canonical name and LabelType.Other. This includes
                            // remote-tracking branches when IncludeRemotes is not set.
                            if(name != null)
                            {
                                LogLabel logLabel = new LogLabel(name, type, target, target);
                                logLabels.Add(logLabel);
                            }
                            
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Failed to get commit labels, falling back to git.exe");
                    logLabels.AddRange(base.GetAllCommitLabels(path, opts));
                }
            }
            else
            {
                logLabels.AddRange(base.GetAllCommitLabels(path, opts));
            }
            // OrderBy is deferred, but the list is complete by this point, so sorting happens when
            // the caller enumerates.
            return logLabels.OrderBy(x => x.Label);
        }

        /// <summary>
        /// Lists submodules that are recorded in the index, taking each one's commit, path and URL.
        /// An empty submodule list alongside a non-empty .gitmodules file is treated as a corrupt
        /// file and thrown to the caller instead of falling back.
        /// </summary>
        public override List<SubmoduleRecord> ListSubmodules(string path)
        {
            List<SubmoduleRecord> subModuleRecords = new List<SubmoduleRecord>();
            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        if (repo.Submodules.Any())
                        {
                            foreach (var submodule in repo.Submodules)
                            {
                                if (submodule.IndexCommitId == null)
                                {
                                    //does not exist to submodule records are just offline submodules in .gitmodules
                                    continue;
                                }

                                // Each submodule is wrapped on its own, so one that fails to read
                                // is logged and skipped while the rest are still listed.
                                try
                                {
                                    subModuleRecords.Add(new SubmoduleRecord
                                    {
                                        commit = submodule.HeadCommitId?.Sha,
                                        localPath = submodule.Path,
                                        sourceLocal = submodule.Url,
                                        sourceOriginal = submodule.Url,
                                        repoType = RepoType.Git,
                                        branch = submodule.Name
                                    });
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError(e, $"Adding {submodule?.Name} submodule failed.");
                                }
                            }
                        }
                        else
                        {
                            //suspect file corrupted
                            var submoduleFile = Path.Combine(path, GitModulesFileName);
                            if (FileHelper.FileExists(submoduleFile) && new FileInfo(submoduleFile).Length > 0)
                            {
                                // This exception is rethrown by the dedicated catch below, so it
                                // bypasses the generic fallback to the base method.
                                throw new SubmoduleFileException(this, "File corrupted.");
                            }
                            
                        } 
                    }
                }
                catch (SubmoduleFileException) //Caught by parent caller
                {
                    throw;
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "ListSubmodules failed, falling back to git.exe");
                    subModuleRecords = base.ListSubmodules(path);
                }
            }
            else
            {
                subModuleRecords = base.ListSubmodules(path);
            }
            return subModuleRecords;
        }

        /// <summary>
        /// Reads core.gvfs straight from .git/config without opening a repository, so the check
        /// still works on repositories ShouldUseLibGit would reject. A missing config file or an
        /// unset key gives false. Any exception is swallowed and the base method decides instead.
        /// </summary>
        public override bool IsConfiguredForGVFS(string path)
        {
            try
            {
                var filePath = Path.Combine(path, ".git", "config");
                if (FileHelper.FileExists(filePath))
                {
                    using (var repo = LibGit2Sharp.Configuration.BuildFrom(filePath))
                    {
                        if (repo != null)
                        {
                            var gvfs = repo.Get<string>("core.gvfs");
                            // The value is compared with "True" ignoring case, so "true" and
                            // "TRUE" both count.
                            if (gvfs != null)
                                return string.Equals(gvfs.Value, Boolean.TrueString,
                                    StringComparison.CurrentCultureIgnoreCase);
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return base.IsConfiguredForGVFS(path);
        }

        /// <summary>
        /// With LibGit2Sharp enabled, the version reads as the git executable's version, a slash,
        /// then "LibGit2Sharp" and the library's informational version.
        /// </summary>
        public override string GetVersionNumber()
        {
            if (CanUseLibGit())
            {
                return $"{Dvcs.GetVersionNumber(ExePath)}/LibGit2Sharp {GlobalSettings.Version.InformationalVersion}";
            }
            return base.GetVersionNumber();
        }

        /// <summary>
        /// LibGit2Sharp is used unless the "DisableLibGit2" setting is true; the setting defaults
        /// to false.
        /// </summary>
        bool CanUseLibGit()
        {
            return !ConfigurationManager.GetSettingValue("DisableLibGit2", false);
        }

        /// <summary>
        /// Goes through Status, so it gets the same LibGit2Sharp-or-fallback behaviour.
        /// </summary>
        public override bool IsClean(string path)
        {
            return Status(path).isClean;
        }

        /// <summary>
        /// Counts working-tree and index changes by category. The report starts clean with every
        /// count at zero and is replaced entirely by the fallback on failure.
        /// </summary>
        public override Status Status(string path)
        {
            Status report = new Status
            {
                isClean = true,
                numFilesAdded = 0,
                numFilesModified = 0,
                numFilesRemoved = 0,
                numFilesUnresolved = 0,
                numFilesUnknown = 0,
                numFilesMissing = 0,
                numFilesRenamed = 0,
                
            };

            if (ShouldUseLibGit(path))
            {
                try
                {
                    using (var repo = new Repository(path))
                    {
                        StatusOptions options = new StatusOptions();
                        // Submodules and ignored files are left out, so neither affects the counts
                        // or the clean flag.
                        options.ExcludeSubmodules = true;
                        options.IncludeIgnored = false;
                        options.RecurseIgnoredDirs = false;
                        var status = repo.RetrieveStatus(options);
                        report.numFilesAdded = (uint) status.Added.Count();
                        report.numFilesModified = (uint) status.Modified.Count();
                        report.numFilesRemoved = (uint) status.Removed.Count();
                        report.numFilesMissing = (uint) status.Missing.Count();
                        report.numFilesUnknown = (uint) status.Untracked.Count();
                        // Unresolved files are counted from the index's conflict entries rather
                        // than from the status list.
                        report.numFilesUnresolved = (uint) repo.Index.Conflicts.Count();
                        // Renames staged in the index and renames detected in the working
                        // directory are added together.
                        report.numFilesRenamed = (uint) (status.RenamedInIndex.Count() +
                                                         status.RenamedInWorkDir.Count());
                        report.isClean = !status.IsDirty;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Status failed, falling back to git.exe");
                    report = base.Status(path);
                }
            }
            else
            {
                report = base.Status(path);
            }
            return report;
        }     
    }

    /// <summary>
    /// Orders BranchInfo objects by FriendlyName without regard to case, using a case-insensitive
    /// comparer built for the current culture. GetBranchesFull relies on it, so names it calls
    /// equal collapse into one entry.
    /// </summary>
    internal class ByBranchNameComparer : IComparer<BranchInfo>
    {
        static System.Collections.CaseInsensitiveComparer _caseComp = new System.Collections.CaseInsensitiveComparer();

        public int Compare(BranchInfo x, BranchInfo y)
        {
            return _caseComp.Compare(x.FriendlyName, y.FriendlyName);
        }
    }
}
