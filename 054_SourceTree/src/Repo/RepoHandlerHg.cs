/*
 * Builds Mercurial command lines for a repository handler, then either wraps them as repo
 * processes for callers to run or runs them here and parses their output. Most methods follow one
 * path: GetDefaultExeArgs starts the argument list for an hg subcommand, options are appended, the
 * target (remote, bundle, revision or file) goes last, and RepoProcessFactory combines the list
 * with ExePath, CustomEnvironment and the calling method's name. Network commands also pass their
 * process to ConfigureSshAskPass. Names that fail DvcsHelper.IsLegalName become an invalid
 * process, so no hg command starts. User, remote and ignore settings are read and written through
 * ConfigFile on the global or per-repository hgrc.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Utils;
using WeeGems.Require;

// ReSharper disable StringLiteralTypo

namespace SourceTree.Repo
{
    public partial class RepoHandlerHg
        : RepoHandlerBase, IRepoHandler, ICoreSupport, IInitSupport, IFetchSupport, ICommitSupport, IPullSupport,
          IPushSupport, ICloneSupport, IMergeSupport, ILogSupport, ITagSupport, IStashSupport, IBranchSupport,
          IDiffSupport, IStatusSupport, IUpdateSupport, IGraftSupport, IFileInteractionSupport, IArchiveSupport,
          ISearchSupport, IStripSupport, IMoveSupport,
          ICherryPickSupport, ILargeFileSupport, ISubmoduleSupport, IFlowSupport, IConfigurationSupport,
          IExtensionSupport,
          IPatchSupport, ISubtreeSupport, IRebaseSupport, ISvnSupport, IExternalDiffSupport, ITerminalSupport,
          IIgnoreSupport
    {
        #region IRepoHandler
        #region IFetchSupport
        /// <summary>
        /// Returns an empty list rather than null, so callers can enumerate the result without a
        /// null check.
        /// </summary>
        public IEnumerable<IRepoProcess> GetSvnFetchProcesses(string path)
        {
            // This does not apply to DVCS.
            return new List<IRepoProcess>();
        }

        public IRepoProcess GetSvnRebaseProcess(string path)
        {
            // Null from the _outside_ represents no process.
            return null;
        }
        #endregion

        #region IPullSupport
        public IEnumerable<IRepoProcess> GetPullProcesses(string path, string remote, string remoteBranch,
                                                          PullOptions opts, bool prune, bool fetchTags, bool forceFetchTags)
        {
            // This does not apply to Mercurial.
            return new List<IRepoProcess>();
        }

        /// <summary>
        /// Builds a single pull command and picks hg fetch or hg pull by postPullMode. A
        /// bundleFile, when given, replaces the remote as the last (source) argument.
        /// </summary>
        public IRepoProcess GetPullProcess(string path, string remote, HgPostPullMode postPullMode,
                                           string branch = null, string commit = null, string bundleFile = null)
        {
            // Branch and commit are checked only when supplied. An illegal value returns an
            // invalid process that carries the localized message, so nothing runs; an empty branch
            // skips the check entirely.
            if (!string.IsNullOrEmpty(branch) && !DvcsHelper.IsLegalName(branch)) {
                return RepoProcessFactory.CreateInvalidProcess(
                    string.Format(Messages.InvalidRefNameMsg, "branch name"));
            }

            if (!string.IsNullOrEmpty(commit) && !DvcsHelper.IsLegalName(commit)) {
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "commit"));
            }

            // 1. If we want to fetch only, it's quite easy (hg fetch)
            if (postPullMode == HgPostPullMode.FetchExtension) {
                // The fetch path uses only commit and the source. The branch is not added, and
                // every other mode is handled further down.
                var args = GetDefaultExeArgs(path, "fetch");
                if (!string.IsNullOrEmpty(commit)) {
                    args.Add("-r");
                    args.Add(commit);
                }

                if (!string.IsNullOrEmpty(bundleFile)) {
                    args.Add(bundleFile);
                } else {
                    args.Add(remote);
                }

                // The SSH password prompt is set up from the remote argument even when a bundle
                // file is the source.
                var process =RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetPullProcess");
                ConfigureSshAskPass(path, remote, process);
                return process;
            }

            // 2. Otherwise pull from the command line
            var pullArgs = GetDefaultExeArgs(path, "pull");
            if (!string.IsNullOrEmpty(branch)) {
                pullArgs.Add("-b");
                pullArgs.Add(branch);
            }

            if (!string.IsNullOrEmpty(commit)) {
                pullArgs.Add("-r");
                pullArgs.Add(commit);
            }

            // Only Update and Rebase add a flag. DoNothing adds none, and FetchExtension has
            // already returned above. For example, Rebase with remote "origin" and no branch or
            // commit ends as the pull defaults, --rebase, origin.
            switch (postPullMode) {
                case HgPostPullMode.Update: // possibly update
                    pullArgs.Add(SearchModeAuthor);
                    break;
                case HgPostPullMode.Rebase: // possibly rebase 
                    pullArgs.Add("--rebase");
                    break;
                case HgPostPullMode.DoNothing: // pull without update
                    break;
            }

            // The source must come last, after every option, for both the bundle and the remote
            // case.
            if (!string.IsNullOrEmpty(bundleFile)) {
                pullArgs.Add(bundleFile);
            } else {
                pullArgs.Add(remote);
            }

            var pull = RepoProcessFactory.CreateRepoProcess(ExePath, path, pullArgs, CustomEnvironment,"GetPullProcess");

            ConfigureSshAskPass(path, remote, pull);

            return pull;
        }

        /// <summary>
        /// Lists the changesets a pull from remote would bring in. -n gives newest-first order, and
        /// the output is rendered with the same template constants the log and outgoing commands
        /// here use.
        /// </summary>
        public IRepoProcess GetIncomingProcess(string path, string remote, string bundleFile = null)
        {
            var args = GetDefaultExeArgs(path, "incoming");
            args.Add("-n");
            // When a bundle file is given, its path follows --bundle; the remote is still appended
            // as the final argument.
            if (!string.IsNullOrEmpty(bundleFile)) {
                args.Add("--bundle");
                args.Add(bundleFile);
            }

            args.Add(LogTemplateParameter);
            args.Add(LogStandardTemplate);

            args.Add(remote);
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetIncomingProcess");
            ConfigureSshAskPass(path, remote, process);
            return process;
        }
        #endregion

        #region IPushSupport
        /// <summary>
        /// Mirror of GetIncomingProcess for changesets that would be pushed: newest first, same
        /// template, remote last. There is no bundle option.
        /// </summary>
        public IRepoProcess GetOutgoingProcess(string path, string remote)
        {
            var args = GetDefaultExeArgs(path, "outgoing");
            args.Add("-n");
            args.Add(LogTemplateParameter);
            args.Add(LogStandardTemplate);

            args.Add(remote);
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetOutgoingProcess");
            ConfigureSshAskPass(path, remote, process);
            return process;
        }
        #endregion

        #region ICloneSupport
        /// <summary>
        /// The target path is passed as the init argument, and the process runs in the system temp
        /// folder, so the target does not have to be the working directory.
        /// </summary>
        public IRepoProcess GetCreateRepoProcess(string path)
        {
            var args = GetDefaultExeArgs(path, "init");
            args.Add(path);
            return RepoProcessFactory.CreateRepoProcess(ExePath, Path.GetTempPath(), args, CustomEnvironment,"GetCreateRepoProcess");
        }
        #endregion

        #region Config methods
        /// <summary>
        /// Reads ui.username from the global hgrc. Returns true only when both the name and the
        /// email part are non-empty. The out values may still be partly filled when it returns
        /// false, for example a name without an email.
        /// </summary>
        public bool GetGlobalUserDetails(out string name, out string email)
        {
            name  = null;
            email = null;

            try {
                var      file    = new ConfigFile(GetGlobalHgrc(), true, true);
                var user    = file.GetConfigValueForKey("ui.username");

                if (!string.IsNullOrEmpty(user)) {
                    // ParseUserNameString splits the stored value into its name and email parts;
                    // each part is copied out only if non-empty.
                    if (user.ParseUserNameString(out var n, out var e)) {
                        if (!string.IsNullOrEmpty(n)) {
                            name = n;
                        }

                        if (!string.IsNullOrEmpty(e)) {
                            email = e;
                        }

                        if (!string.IsNullOrEmpty(n) && !string.IsNullOrEmpty(e)) {
                            return true;
                        }
                    }
                }
            } catch (Exception ex) {
                Logger.LogError(ex, "Unable to read file {0} to get user settings", GetGlobalHgrc());
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Stores "name &lt;email&gt;" as ui.username in the global hgrc. A failure is only logged,
        /// and the caller gets no signal.
        /// </summary>
        public void SetGlobalUserDetails(string name, string email)
        {
            try {
                var file    = new ConfigFile(GetGlobalHgrc(), true, true);
                var user    = string.Format("{0} <{1}>", name, email);

                file.SetConfigValue("ui.username", user);
                file.Save();
            } catch (Exception ex) {
                Logger.LogError(ex, "Unable to write file {0} to update user settings", GetGlobalHgrc());
            }
        }

        #region IUpdateSupport
        /// <summary>
        /// Returns a one-element list holding hg update. With a commit it adds -r commit, and
        /// cleanUpdate adds --clean, which discards local changes.
        /// </summary>
        public IEnumerable<IRepoProcess> GetUpdateProcesses(string path, string commit, bool cleanUpdate)
        {
            var      args = GetDefaultExeArgs(path, "update");

            if (!string.IsNullOrEmpty(commit)) {
                args.Add("-r");
                args.Add(commit);
            }

            if (cleanUpdate) {
                args.Add("--clean");
            }

            var update = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetUpdateProcesses");


            return new List<IRepoProcess> {update};
        }

        /// <summary>
        /// Same as above with no -r argument, so hg update chooses its own default target.
        /// </summary>
        public IEnumerable<IRepoProcess> GetUpdateProcesses(string path, bool cleanUpdate)
        {
            return GetUpdateProcesses(path, null, cleanUpdate);
        }
        #endregion

        #region IDvcsBranchSupport
        /// <summary>
        /// An illegal branch name returns a list holding only an invalid process, so nothing is
        /// run.
        /// </summary>
        public IEnumerable<IRepoProcess> GetBranchProcesses(string path, string newBranch, string commit = null)
        {
            if (!DvcsHelper.IsLegalName(newBranch)) {
                return new List<IRepoProcess>
                {
                    RepoProcessFactory.CreateInvalidProcess(
                        string.Format(Messages.InvalidRefNameMsg, "branch name"))
                };
            }

            var      processes = new List<IRepoProcess>();

            // The update has to come before hg branch. hg branch only labels the working
            // directory's next commit, so updating first makes the new branch start from the given
            // commit.
            if (!string.IsNullOrEmpty(commit)) {
                processes.AddRange(GetUpdateProcesses(path, commit, false));
            }

            var      args       = GetDefaultExeArgs(path, "branch");
            args.Add(newBranch);

            processes.Add(RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetBranchProcesses"));

            return processes;
        }

        /// <summary>
        /// Returns null, not an empty sequence, so callers must handle null.
        /// </summary>
        public IEnumerable<PushBranchEntry> GetBranchesForPush(string path, string remote)
        {
            return null;
        }
        #endregion

        #region Tag Handling
        /// <summary>
        /// Runs hg tags synchronously and returns the tag names. Returns an empty list if the
        /// command fails.
        /// </summary>
        public List<string> GetTags(string path)
        {
            var      args = GetDefaultExeArgs(path, "tags");
            var      proc = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetTags");
            proc.Run(ProcessPriorityClass.Normal);

            var      tags = new List<string>();

            if (proc.Success) {
                var      lines = proc.Output.ToArrayOfLines();

                foreach (var line in lines) {
                    // Each line is a name followed by whitespace and the revision. Only the last
                    // blank separates them, so names with spaces stay whole. Example: "v1 beta
                    // 3:1a2b" has its last blank at index 10, giving "v1 beta" after Trim. Lines
                    // with no blank are skipped.
                    var      lastBlankIndex = line.LastIndexOfAny(new[] {' ', '\t'});

                    if (lastBlankIndex != -1) {
                        var      tagName = line.Substring(0, lastBlankIndex).Trim();
                        tags.Add(tagName);
                    }
                }
            }

            return tags;
        }

        public IRepoProcess GetTagProcess(string path, string tagName, string commit, bool moveTags,
                                          bool localOrLightweight, string message = null)
        {
            // An illegal tag name returns an invalid process instead of an hg command.
            if (!DvcsHelper.IsLegalName(tagName)) {
                return RepoProcessFactory.CreateInvalidProcess(
                    string.Format(Messages.InvalidRefNameMsg, "tag name"));
            }

            var      args = GetDefaultExeArgs(path, "tag");

            if (!string.IsNullOrEmpty(commit)) {
                args.Add("-r");
                args.Add(commit);
            }

            // -f lets an existing tag be moved, and -l makes the tag local; the tag name always
            // goes last.
            if (moveTags) {
                args.Add("-f");
            }

            if (localOrLightweight) {
                args.Add("-l");
            }

            args.Add(tagName);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetTagProcess");
        }

        #region IDvcsTagSupport
        /// <summary>
        /// Turns null into an empty string and returns any other value unchanged.
        /// </summary>
        public string SanitiseBranchTagName(string inName) => inName ?? string.Empty;
        #endregion

        /// <summary>
        /// Returns null, the value that represents no process to callers.
        /// </summary>
        public IRepoProcess GetSvnTagProcess(string path, string tagName, string message)
        {
            return null;
        }

        public IRepoProcess GetRemoveTagProcess(string path, string tagName)
        {
            var      args = GetDefaultExeArgs(path, "tag");
            args.Add("--remove");

            // When IsTagLocal reports the tag as local, -l is added so the removal applies to the
            // local tag.
            if (IsTagLocal(path, tagName)) {
                args.Add("-l");
            }

            args.Add(tagName);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetRemoveTagProcess");
        }
        #endregion

        #region IDvcsRebaseSupport
        public IRepoProcess GetRebaseProcess(string path, string dest)
        {
            // The internal:merge tool leaves conflict markers in files instead of opening an
            // interactive tool, and --keepbranches keeps the rebased changesets on their original
            // branch names.
            var      args = GetDefaultExeArgs(path, "rebase");
            args.Add("--config");
            args.Add("ui.merge=internal:merge");
            args.Add("--dest");
            args.Add(dest);
            args.Add("--keepbranches");
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetRebaseProcess");
        }

        public IRepoProcess GetContinueRebaseProcess(string path, string guid = null)
        {
            // Continuing uses the same internal:merge setting, so conflicts in later changesets
            // are handled the same way as in the first step.
            var      args = GetDefaultExeArgs(path, "rebase");
            args.Add("--config");
            args.Add("ui.merge=internal:merge");
            args.Add("--continue");
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetContinueRebaseProcess");
        }

        public IRepoProcess GetRebaseAbortProcess(string path)
        {
            var      args = GetDefaultExeArgs(path, "rebase");
            args.Add("--abort");
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetRebaseAbortProcess");
        }
        #endregion

        #region IMergeSupport
        /// <summary>
        /// Only the first entry of mergeSources is passed to hg merge, and internal:merge is forced
        /// so conflicts leave markers. FirstOrDefault yields null for an empty list.
        /// </summary>
        public IEnumerable<IRepoProcess> GetMergeProcesses(string path, List<string> mergeSources, MergeOptions opts, int renameSimilarity)
        {
            var      args = GetDefaultExeArgs(path, "merge");
            args.Add("--config");
            args.Add("ui.merge=internal:merge");

            args.Add(mergeSources.FirstOrDefault());
            return new List<IRepoProcess>
            {
                RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetMergeProcesses")
            };
        }

        /// <summary>
        /// Returns null, meaning there is no abort process.
        /// </summary>
        public IRepoProcess GetAbortMergeProcess(string path)
        {
            return null;
        }
        #endregion

        #region IIgnoreSupport
        /// <summary>
        /// Hides the base member with new and points to IgnoreFilename inside the repository root.
        /// </summary>
        public new string GetRepositoryIgnoreFilename(string path) 
            => FileHelper.CombinePath(path, IgnoreFilename);
        #endregion
        #endregion

        #region Repository Configuration
        /// <summary>
        /// Reads ui.username from the repository's .hg/hgrc. There is no catch here, so any
        /// exception from ConfigFile reaches the caller. If the key is empty, both out values are
        /// null and the result is false.
        /// </summary>
        public bool GetRepositoryUserInformation(string path, out string username, out string email)
        {
            var      configFile     = GetRepoConfigFilename(path);
            var      configReader   = new ConfigFile(configFile, true, true);

            var user    = configReader.GetConfigValueForKey("ui.username");

            if (!string.IsNullOrEmpty(user)) {
                return user.ParseUserNameString(out username, out email);
            } 

            username = null;
            email    = null;
            return false;
        }

        public void SetRepositoryUserInformation(string path, string username, string email)
        {
            var      configFile     = GetRepoConfigFilename(path);
            var      configWriter   = new ConfigFile(configFile, true, true);

            // The key is written only when both parts are present. Otherwise ui.username is
            // removed from the repository hgrc, so an empty username or email clears the setting.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(email)) {
                var      user    = string.Format("{0} <{1}>", username, email);
                configWriter.SetConfigValue("ui.username", user);
            } else { 
                configWriter.RemoveConfigValueForKey("ui.username");
            }

            configWriter.Save();
        }

        /// <summary>
        /// Writes every remote name and URL pair into the [paths] section of the repository hgrc,
        /// then saves the file.
        /// </summary>
        public void SetRemotePaths(string path, Dictionary<string, string> remotes)
        {
            var      configFile     = GetRepoConfigFilename(path);
            var      configReader   = new ConfigFile(configFile, true, true);

            configReader.SetConfigKeysAndValues(remotes, "paths", true);
            configReader.Save();
        }

        /// <summary>
        /// Per-repository config path: .hg/hgrc under the repository root.
        /// </summary>
        public string GetRepoConfigFilename(string path)
        {
            return FileHelper.CombinePath(path, ".hg/hgrc");
        }
        #endregion

        #region Removing Remotes 
        /// <summary>
        /// Returns false, telling callers to use RemoveRemote, which edits the config, instead of
        /// running a process.
        /// </summary>
        public bool IsRemoveRemoteDoneWithProcess()
        {
            return false;
        }

        public IRepoProcess GetRemoveRemoteProcess(string path, string remote)
        {
            // Not a process under Mercurial
            return null;
        }

        /// <summary>
        /// Deletes the remote's key from the [paths] section and saves the file.
        /// </summary>
        public void RemoveRemote(string path, string remote)
        {
            var      configFile     = GetRepoConfigFilename(path);
            var      configWriter   = new ConfigFile(configFile, true, true);

            configWriter.RemoveConfigValueForKey(remote, "paths");
            configWriter.Save();
        }
        #endregion

        #region Renaming Remotes 
        /// <summary>
        /// Makes no change; the call returns without touching any file.
        /// </summary>
        public void RenameRemote(string path, string remote, string newName)
        {
            // Not working under Mercurial, yet.

        }
        #endregion

        /// <summary>
        /// Delegates with a null base commit, so no -r argument is added.
        /// </summary>
        public IRepoProcess GetExternalDiffProcess(string path, string file, DiffOptions opts)
        {
            return GetExternalDiffProcess(path, file, null, opts);
        }

        public IRepoProcess GetStashExternalDiffProcess(string path, string file, string stashName)
        {
            // Builds the custom sourcetreediff command for a stash. "name^:name" asks for the
            // range from the stash's parent to the stash itself, for example "s1^:s1".
            var      args = GetDefaultExeArgs(path, "sourcetreediff");
            args.Add("--rev");


            if (!string.IsNullOrEmpty(stashName)){
                args.Add(string.Format("{0}^:{1}", stashName, stashName));
            }
            args.Add(file);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetStashExternalDiffProcess");
        }

        /// <summary>
        /// The file is added before the optional -r baseCommit, so here the revision follows the
        /// file rather than preceding it.
        /// </summary>
        public IRepoProcess GetExternalDiffProcess(string path, string file, string baseCommit, DiffOptions opts)
        {
            var      args = GetDefaultExeArgs(path, "sourcetreediff");
            args.Add(file);
            if (!string.IsNullOrEmpty(baseCommit)) {
                args.Add("-r");
                args.Add(baseCommit);
            }
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetExternalDiffProcess");
        }

        /// <summary>
        /// --change shows the changes that the given commit introduced to the file.
        /// </summary>
        public IRepoProcess GetExternalDiffProcess(string path, string file, string commit)
        {
            var      args = GetDefaultExeArgs(path, "sourcetreediff");
            args.Add("--change");
            args.Add(commit);
            args.Add(file);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetExternalDiffProcess");
        }

        public IRepoProcess GetExternalDiffProcess(string path, string file, string commitFrom, string commitTo)
        {
            var      args = GetDefaultExeArgs(path, "sourcetreediff");

            // "-1" as commitTo stands for "no end revision": only commitFrom is passed. Otherwise
            // a range is built, for example commitFrom "5" and commitTo "9" become "--rev 5:9".
            if (commitTo.Equals("-1")) {
                args.Add("--rev");
                args.Add(commitFrom);
            } else {
                args.Add("--rev");
                args.Add(string.Format("{0}:{1}", commitFrom, commitTo));
            }

            args.Add(file);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetExternalDiffProcess");

        }

        /// <summary>
        /// Runs hg resolve with the SearchModeAuthor argument constant on the given files,
        /// synchronously. SplitTaskIfRequired returns the tasks, which run one after another, and
        /// their results are ignored.
        /// </summary>
        public void MarkUnresolved(string path, IEnumerable<string> files)
        {
            var      args = GetDefaultExeArgs(path, "resolve");
            args.Add(SearchModeAuthor);

            var      tasks = SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files), CustomEnvironment);
            foreach (var task in tasks) {
                task.Run(ProcessPriorityClass.Normal);
            }
        }

        /// <summary>
        /// -m marks the files as resolved without re-merging them. Task results are ignored here
        /// too.
        /// </summary>
        public void MarkResolved(string path, IEnumerable<string> files)
        {
            var      args = GetDefaultExeArgs(path, "resolve");
            args.Add("-m");

            var      tasks = SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files), CustomEnvironment);
            foreach (var task in tasks) {
                task.Run(ProcessPriorityClass.Normal);
            }
        }

        #region IResolveSupport Interface
        /// <summary>
        /// hg parents with a "{node}\n" template prints one node per line. The first line is the
        /// working directory's first parent, the "mine" side.
        /// </summary>
        public string GetResolveUsingMineSummaryText(string path)
        {
            var      args = GetDefaultExeArgs(path, "parents");
            args.Add(LogTemplateParameter);
            args.Add("{node}\n");
            var      proc = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetResolveUsingMineSummaryText");
            proc.Run(ProcessPriorityClass.Normal);

            if (proc.Success) {
                return proc.Output.FirstLine().Trim();
            }

            // "-1" is returned when hg parents fails.
            return "-1";
        }

        /// <summary>
        /// During a merge the second output line is the second parent, the "theirs" side. With only
        /// one parent, or on failure, "-1" is returned.
        /// </summary>
        public string GetResolveUsingTheirsSummaryText(string path)
        {
            var      args = GetDefaultExeArgs(path, "parents");
            args.Add(LogTemplateParameter);
            args.Add("{node}\n");
            var      proc = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetResolveUsingTheirsSummaryText");
            proc.Run(ProcessPriorityClass.Normal);

            if (proc.Success) {
                var      lines = proc.Output.ToArrayOfLines();

                if (lines.Length > 1) {
                    return lines[1].Trim();
                }
            }

            return "-1";
        }

        /// <summary>
        /// MarkUnresolved runs on the same files first, then hg resolve re-merges them with
        /// internal:local, which keeps the working-copy version.
        /// </summary>
        public bool ResolveUsingMine(string path, IEnumerable<string> files, out string errorMessage)
        {
            errorMessage = string.Empty;
            MarkUnresolved(path, files);

            var      args = GetDefaultExeArgs(path, "resolve");
            args.Add("--config");
            args.Add("ui.merge=internal:local");

            var      tasks = SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files),CustomEnvironment);
            var      success = true;

            foreach (var task in tasks) {
                task.Run(ProcessPriorityClass.Normal);
                // & does not short-circuit, and every task runs either way. Once one task fails,
                // success stays false, so the ErrorOutput of every later task is appended too,
                // whether or not that task succeeded.
                success = task.Success & success;

                if (!success) {
                    errorMessage += task.ErrorOutput;
                }
            }

            return success;
        }

        /// <summary>
        /// Same sequence as ResolveUsingMine, but internal:other takes the version from the other
        /// merge parent.
        /// </summary>
        public bool ResolveUsingTheirs(string path, IEnumerable<string> files, out string errorMessage)
        {
            errorMessage = string.Empty;
            MarkUnresolved(path, files);

            var      args = GetDefaultExeArgs(path, "resolve");
            args.Add("--config");
            args.Add("ui.merge=internal:other");

            var      tasks = SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files), CustomEnvironment);
            var      success = true;

            foreach (var task in tasks) {
                task.Run(ProcessPriorityClass.Normal);
                success = task.Success & success;

                if (!success) {
                    errorMessage += task.ErrorOutput;
                }
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Two passes over the same files. The first runs hg resolve with the SearchModeAuthor
        /// argument constant. The second re-resolves with internal:merge, so the files end with
        /// conflict markers again. The order matters, and results of both passes are ignored.
        /// </summary>
        public void RestartMerge(string path, IEnumerable<string> files)
        {
            var      args = GetDefaultExeArgs(path, "resolve");
            args.Add(SearchModeAuthor);

            var      tasks = SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files),CustomEnvironment);
            foreach (var task in tasks) {
                task.Run(ProcessPriorityClass.Normal);
            }

            args = GetDefaultExeArgs(path, "resolve");
            args.Add("--config");
            args.Add("ui.merge=internal:merge");

            tasks = SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files), CustomEnvironment);
            foreach (var task in tasks) {
                task.Run(ProcessPriorityClass.Normal);
            }
        }

        /// <summary>
        /// Resolves one file with the merge tool configured under the name sourcetreemerge.
        /// </summary>
        public IRepoProcess GetVisualMergeProcess(string path, string filename)
        {
            var      args = GetDefaultExeArgs(path, "resolve");
            args.Add("--config");
            args.Add("ui.merge=sourcetreemerge");
            args.Add(SanitizeFilePath(filename));
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetVisualMergeProcess");
        }

        /// <summary>
        /// hg cat writes the file's content at commit, and the file-output process sends it to
        /// destFilename. On failure HandleHgFailure gets the exit code and stderr; the method
        /// returns the success flag.
        /// </summary>
        public bool ExportFileAtCommit(string path, string filename, string commit, string destFilename)
        {
            var      args = GetDefaultExeArgs(path, "cat");
            args.Add("-r");
            args.Add(commit);
            args.Add(SanitizeFilePath(filename));

            var      hg = RepoProcessFactory.CreateFileOutputRepoProcess(ExePath, path, args, CustomEnvironment, destFilename,"ExportFileAtCommit");
            hg.Run(ProcessPriorityClass.Normal);
            if (!hg.Success)
                HandleHgFailure(path, "hg cat", hg.ExitCode, hg.ErrorOutput);

            return hg.Success;
        }

        #region IFileInteractionSupport
        /// <summary>
        /// Unlike the resolve methods, all files go into a single hg revert -r commit process with
        /// no splitting.
        /// </summary>
        public IEnumerable<IRepoProcess> ResetFilesToCommitProcesses(string path, IEnumerable<string> files, string commit)
        {
            var      args     = GetDefaultExeArgs(path, "revert");

            args.Add("-r");
            args.Add(commit);
            args.AddRange(SanitizeFilePaths(files));

            var      resetProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"ResetFilesToCommitProcesses");

            return new List<IRepoProcess>() {resetProcess}; 
        }
        #endregion

        #region IBlameSupport
        /// <summary>
        /// Runs hg blame synchronously with these flags and the optional revision, then parses one
        /// BlameRow per usable output line. An empty list is returned after HandleHgFailure when
        /// the command fails.
        /// </summary>
        public IEnumerable<BlameRow> Blame(string path, string filename, string commit)
        {
            var      args = GetDefaultExeArgs(path, "blame");
            args.Add("-n");
            args.Add("-c");
            args.Add(SearchModeAuthor);
            args.Add("-v");
            args.Add("-a");
            if (!string.IsNullOrEmpty(commit)) {
                args.Add("-r");
                args.Add(commit);
            }
            args.Add(SanitizeFilePath(filename));
            var      process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"Blame");
            process.Run(ProcessPriorityClass.Normal);

            var      blameRows = new List<BlameRow>();

            if (process.Success) {
                var      lines = process.Output.ToArrayOfLines();
                // i counts every output line, skipped ones included, so Line stays the 1-based
                // position in the file.
                var      i     = 1;

                // the output lines are:
                //  $1 $2
                //  where $1 = " " ("rev author")+ ":"
                //     $2 = the_line (or possibly empty)
                foreach (var line in lines) {
                    // The first colon ends the annotation prefix; a line without a colon is
                    // skipped.
                    var      contentSeparator = line.IndexOf(':');
                    if (contentSeparator == -1) {
                        i++;
                        continue; // ignore this bit;
                    }

                    string content;
                    if (line.Length > contentSeparator) {
                        content = line.Substring(contentSeparator + 1);
                    } else {
                        content = string.Empty;
                    }
                    var      beforeContent = line.Substring(0, contentSeparator);
                    // Example: "  alice 12 1a2b3c: x = 1" gives prefix chunks ["", "", "alice",
                    // "12", "1a2b3c"], so sha is "1a2b3c", rev is "12", and the author is the rest
                    // joined and trimmed, "alice". Content keeps the leading space: " x = 1".
                    var      beforeContentChunks = beforeContent.Split(new[] {' ', '\t'});
                    var      chunkCount = beforeContentChunks.Length;
                    // At least two chunks are needed for the revision and the hash; shorter
                    // prefixes are skipped.
                    if (chunkCount < 2) {
                        i++;
                        continue;
                    }
                    var      sha    = beforeContentChunks[chunkCount - 1];
                    var      rev    = beforeContentChunks[chunkCount - 2];
                    var      author = string.Join(" ", beforeContentChunks.Take(chunkCount-2)).Trim();
                    blameRows.Add(new BlameRow
                    {
                        Line = i,
                        Revision = rev,
                        CommitSHA = sha,
                        Author = author,
                        Content = content,
                        IsSelected = false
                    });

                    i++;
                }
            } else {
                HandleHgFailure(path, "hg blame", process.ExitCode, process.ErrorOutput);
            }

            return blameRows;
        }
        #endregion

        #region ISearchSupport
        public IRepoProcess GetSearchProcess(string path, string searchText, SearchMode mode)
        {
            // hg log arguments, then any search filter, then the standard log template, so results
            // come in the same format as the other log output here.
            var      args = GetDefaultExeArgs(path, CommandLog)//hg log method
                .Concat(GetSearchArgs(searchText, mode))
                .Concat(new[] {LogTemplateParameter, LogStandardTemplate})
                .ToList();

            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,"GetSearchProcess");
        }

        public IEnumerable<string> GetSearchArgs(string searchText, SearchMode mode)
        {
            // Empty search text adds no filter arguments. A mode with no entry in
            // SearchArgsFunctions also adds none, because TryGetValue leaves func null.
            if (string.IsNullOrEmpty(searchText))
                return Enumerable.Empty<string>();

            SearchArgsFunctions.TryGetValue(mode, out var func);
            return func == null ? Enumerable.Empty<string>() : func(searchText);
        }

        /// <summary>
        /// Emits the author option constant followed by the search text as its value.
        /// </summary>
        private static IEnumerable<string> GetSearchAuthorArgs(string searchText)
        {
            yield return SearchModeAuthor;
            yield return searchText;
        }

        /// <summary>
        /// Emits the commit-message option constant followed by the search text as its value.
        /// </summary>
        private static IEnumerable<string> GetSearchCommitMessageArgs(string searchText)
        {
            yield return SearchModeCommitMessage;
            yield return searchText;
        }
        #endregion

        /// <summary>
        /// Delegates to the two-argument overload with null as the second argument.
        /// </summary>
        public LogRow ParseLogLine(string line)
        {
            return ParseLogLine(line, null);
        }
    }
}
