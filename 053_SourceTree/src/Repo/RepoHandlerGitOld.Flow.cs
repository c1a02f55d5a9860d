/*
 * Builds and runs git and git-flow command lines for a repository, and keeps the related global
 * and per-repository configuration in step with the application's settings. Most methods assemble
 * an argument list from GetDefaultExeArgs or GetDefaultGitFlowArgs, append validated options, and
 * hand the list to RepoProcessFactory together with ExePath and CustomEnvironment, returning the
 * process unrun for the caller to execute. Names supplied for git-flow branches are checked with
 * DvcsHelper.IsLegalName first, and a failing check yields an invalid process from the factory
 * instead of a command. A few methods run their process straight away and parse its output, such
 * as reading the git-flow version or listing branches that contain a commit. Configuration helpers
 * go through GetRepoConfig, SetRepoConfig, GetGlobalConfig and SetGlobalConfig, and the gitflow
 * keys written by FlowConfigure are the ones IsFlowEnabled, GetFlowPrefixes and GetFlowInitProcess
 * read back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Repositories;
using SourceTree.Utils;
using Microsoft.Extensions.Logging;
using SourceTree.Shared;
using SourceTree.Model;

namespace SourceTree.Repo
{
    /// <summary>
    /// Support for common Git operations.
    /// </summary>
    public partial class RepoHandlerGitOld : RepoHandlerBase,
                                     IRepoHandler,
                                     IBranchSupport,
                                     ICherryPickSupport,
                                     ICommitSupport,
                                     IConfigurationSupport,
                                     ICoreSupport,
                                     IDiffSupport,
                                     IExtensionSupport,
                                     IFlowSupport,
                                     IGraftSupport,
                                     IIgnoreSupport,
                                     IInitSupport,
                                     IFetchSupport,
                                     ILargeFileSupport,
                                     IMoveSupport,
                                     IExternalDiffSupport,
                                     IMergeSupport,
                                     ILogSupport,
                                     IPatchSupport,
                                     IPullSupport,
                                     IPushSupport,
                                     ISearchSupport,
                                     ICloneSupport,
                                     ISubmoduleSupport,
                                     ISubtreeSupport,
                                     ISvnSupport,
                                     IRebaseSupport,
                                     IStashSupport,
                                     IStatusSupport,
                                     IStripSupport,
                                     ITagSupport,
                                     ITerminalSupport,
                                     IUpdateSupport,
                                     IFileInteractionSupport,
                                     IArchiveSupport
    {
        // Appends the entries to the ignore file whose path is held in the GitGlobalIgnoreFile
        // application setting, taken as stored; ConfigureDefaultGlobalIgnore and
        // IsGlobalIgnoreConfigured are the methods here that fill that setting in.
        public void AddGlobalIgnores(IEnumerable<string> filenamesOrPatterns)
        {
            this.AddIgnoresToFile(ConfigurationManager.GetSettingValue<string>("GitGlobalIgnoreFile", string.Empty), filenamesOrPatterns);
        }

        // Appends the entries to the ignore file that GetRepositoryIgnoreFilename picks for the
        // given repository path.
        public void AddIgnores(string path, IEnumerable<string> filenamesOrPatterns)
        {
            this.AddIgnoresToFile(this.GetRepositoryIgnoreFilename(path), filenamesOrPatterns);
        }

        // Reports whether a global ignore file is in effect: true only when git reports a
        // non-empty global ignore path and that file exists on disk. As a side effect, it copies
        // git's path into the application setting when the two differ.
        public bool IsGlobalIgnoreConfigured()
        {
            var file = this.GetGlobalIgnoreFile();

            if (!string.IsNullOrEmpty(file) && !string.Equals(file, ConfigurationManager.GetSettingValue<string>("GitGlobalIgnoreFile", string.Empty)))
            {
                // NOTE: we never want to update the configured file if nothing is configured already.
                ConfigurationManager.SetSettingValue("GitGlobalIgnoreFile", file);
            }

            return !string.IsNullOrEmpty(file) && FileHelper.FileExists(file);
        }

        // Picks a global ignore file, records it in both the application setting and git's
        // configuration, and creates it from a bundled template when missing. Candidates are tried
        // in order: the stored setting, then git's current value, then gitignore_global.txt in the
        // user's personal folder. Each of the first two is kept only when its file exists, while
        // the last is used regardless.
        public void ConfigureDefaultGlobalIgnore()
        {
            var file = ConfigurationManager.GetSettingValue<string>("GitGlobalIgnoreFile", string.Empty);
            // Remembered so that git's configuration is only rewritten when the chosen path
            // differs from what the setting held before.
            var oldFile = file ;
            if (string.IsNullOrEmpty(file) || !FileHelper.FileExists(file))
            {       
                file = this.GetGlobalIgnoreFile();          
            }

            // Reached when neither the setting nor git names an existing file, for example on a
            // first run where both are empty.
            if (string.IsNullOrEmpty(file) || !FileHelper.FileExists(file))
                file = FileHelper.CombinePath(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Personal), "gitignore_global.txt");

            ConfigurationManager.SetSettingValue("GitGlobalIgnoreFile", file);

            // The application setting was already updated above; git's own global ignore path is
            // changed only for a new or different choice.
            if (string.IsNullOrEmpty(oldFile) || !string.Equals(oldFile, file))
            {
                this.SetGlobalIgnoreFile(file);
            }

            // Only the personal-folder fallback can reach here without an existing file, since the
            // other candidates were kept only when present; it is seeded from
            // gitignore_global_default.txt in the extras directory.
            if (!FileHelper.FileExists(file))
            {
                var defaultIgnoreFile = FileHelper.CombinePath(ConfigurationManager.ExtrasDirectory, "gitignore_global_default.txt");
                try
                {
                    // Overwrite is allowed. Any copy failure is swallowed, leaving the setting
                    // pointing at a path whose file may not exist, which IsGlobalIgnoreConfigured
                    // then reports as false.
                    File.Copy(defaultIgnoreFile, file, true);
                }
                catch (Exception)
                {
                }
            }
        }

        // Builds an unrun cherry-pick of one commit. Example: commitImmediately true,
        // includeCommitIdMsg true and mergeParentIndex 2 give cherry-pick -x -m 2 followed by the
        // commit.
        public IRepoProcess GetCherryPickProcess(string path, string commit, bool commitImmediately, bool includeCommitIdMsg, int mergeParentIndex)
        {
            var args = this.GetDefaultExeArgs(path, "cherry-pick");

            // -x records the source commit id in the message, so it is only added when a commit is
            // actually made; with --no-commit the flag is dropped even if it was requested.
            if (includeCommitIdMsg && commitImmediately) args.Add("-x");
            if (!commitImmediately) args.Add("--no-commit");

            // Zero or a negative value means the commit is not treated as a merge; git numbers
            // mainline parents from 1, so only positive indexes are passed through -m.
            if (mergeParentIndex > 0)
            {
                args.Add("-m");
                args.Add(mergeParentIndex.ToString());
            }

            args.Add(commit);

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetCherryPickProcess");
        }

        // Builds an unrun revert that takes the default message without opening an editor and
        // always names parent 1 as the mainline through -m 1.
        public IRepoProcess GetReverseCommitProcess(string path, string commit)
        {
            var args = this.GetDefaultExeArgs(path, "revert");

            args.Add("--no-edit");
            args.Add("-m");
            args.Add("1");
            args.Add(commit);

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetReverseCommitProcess");
        }

        // Builds a quiet reset of the current branch to the commit; a mode outside Soft, Mixed and
        // Hard adds no flag, so git's own default mode applies.
        public IRepoProcess GetResetBranchProcess(string path, string commit, ResetMode resetMode)
        {
            var args = this.GetDefaultExeArgs(path, "reset");

            args.Add("-q");

            switch (resetMode)
            {
                case ResetMode.Soft: args.Add("--soft"); break;
                case ResetMode.Mixed: args.Add("--mixed"); break;
                case ResetMode.Hard: args.Add("--hard"); break;
            }

            args.Add(commit);

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetResetBranchProcess");
        }

        // Git-flow counts as set up for the repository when both its production and develop branch
        // keys have non-empty values; the prefix keys are not checked.
        public bool IsFlowEnabled(string path)
        {
            var branchMaster = this.GetRepoConfig(path, "gitflow.branch.master");
            var branchDevelop = this.GetRepoConfig(path, "gitflow.branch.develop");
            return !string.IsNullOrEmpty(branchMaster) && !string.IsNullOrEmpty(branchDevelop);
        }

        // Reads the six gitflow keys and returns them under short names. A missing key becomes an
        // empty string, so all six keys are always present and callers never see null.
        public Dictionary<string, string> GetFlowPrefixes(string path)
        {
            var branchMaster = this.GetRepoConfig(path, "gitflow.branch.master");
            var branchDevelop = this.GetRepoConfig(path, "gitflow.branch.develop");
            var prefixFeature = this.GetRepoConfig(path, "gitflow.prefix.feature");
            var prefixRelease = this.GetRepoConfig(path, "gitflow.prefix.release");
            var prefixHotfix = this.GetRepoConfig(path, "gitflow.prefix.hotfix");
            var prefixVersionTag = this.GetRepoConfig(path, "gitflow.prefix.versiontag");

            var retval = new Dictionary<string, string>
            {
                { "master", branchMaster ?? string.Empty },
                { "develop", branchDevelop ?? string.Empty },
                { "feature", prefixFeature ?? string.Empty },
                { "release", prefixRelease ?? string.Empty },
                { "hotfix", prefixHotfix ?? string.Empty },
                { "versiontag", prefixVersionTag ?? string.Empty },
            };

            return retval;
        }

        // Writes the six gitflow keys that GetFlowPrefixes and IsFlowEnabled read, one
        // SetRepoConfig call per key, with the values passed straight through.
        public void FlowConfigure(string path, string productionBranch, string developBranch, string featurePrefix, string releasePrefix, string hotfixPrefix, string versionTagPrefix)
        {
            this.SetRepoConfig(path, "gitflow.branch.master", productionBranch);
            this.SetRepoConfig(path, "gitflow.branch.develop", developBranch);
            this.SetRepoConfig(path, "gitflow.prefix.feature", featurePrefix);
            this.SetRepoConfig(path, "gitflow.prefix.release", releasePrefix);
            this.SetRepoConfig(path, "gitflow.prefix.hotfix", hotfixPrefix);
            this.SetRepoConfig(path, "gitflow.prefix.versiontag", versionTagPrefix);
        }

        // Removes the same six keys that FlowConfigure writes, after which IsFlowEnabled returns
        // false.
        public void RemoveFlowConfiguration(string path)
        {
            this.RemoveRepoConfig(path, "gitflow.branch.master");
            this.RemoveRepoConfig(path, "gitflow.branch.develop");
            this.RemoveRepoConfig(path, "gitflow.prefix.feature");
            this.RemoveRepoConfig(path, "gitflow.prefix.release");
            this.RemoveRepoConfig(path, "gitflow.prefix.hotfix");
            this.RemoveRepoConfig(path, "gitflow.prefix.versiontag");
        }

        // Builds an unrun git archive of a commit, or of HEAD when none is given, written to
        // archiveFile through -o.
        public IRepoProcess GetArchiveProcess(string path, string archiveFile, string folderPrefix = null, string commit = null)
        {
            var args = this.GetDefaultExeArgs(path, "archive");

            if (!string.IsNullOrEmpty(folderPrefix))
            {
                // The prefix is forced to end in a slash so entries land inside a folder:
                // folderPrefix "src" becomes --prefix=src/, while "src/" is used as it is.
                if (folderPrefix.EndsWith("/")) args.Add(string.Format("--prefix={0}", folderPrefix));
                else args.Add(string.Format("--prefix={0}/", folderPrefix));
            }

            args.Add("-o");
            args.Add(archiveFile);

            if (!string.IsNullOrEmpty(commit)) args.Add(commit);
            else args.Add("HEAD");

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetArchiveProcess");
        }

        // The process is built with GetDefaultGitFlowArgs and the version subcommand, but it still
        // runs ExePath like the other commands here.
        public IRepoProcess GetFlowVersionProcess(string path)
        {
            var args = this.GetDefaultGitFlowArgs(path, "version");
            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowVersionProcess");
        }

        // Runs the git-flow version command at below-normal priority and parses the first
        // space-separated word of its output. Any failure, whether the command fails or the text
        // does not parse, leaves the result at 0.0, which the installation checks below treat as
        // not installed.
        public Version GetFlowVersion(string path)
        {
            Version retval = new Version();
            IRepoProcess repoProcess = GetFlowVersionProcess(path);
            if (repoProcess.Run(ProcessPriorityClass.BelowNormal))
            {
                string output = repoProcess.Output; // 1.9.0-devel (4/3/2014)
                // Output such as 1.9.0-devel followed by a date yields 1.9.0-devel as the first
                // token, which TryParseVersion narrows using VersionPattern.
                string[] parts = output.Split(' ');
                if (parts.Length == 0 || !TryParseVersion(parts[0], out retval))
                {
                    Logger.LogDebug("Unable to parse Git-Flow version {output}", output);
                }
            }
            else
            {
                Logger.LogError(string.Format("Unable to get Git-Flow version: {0}", repoProcess.ErrorOutput));
            }

            return retval;
        }

        // Turns the first three capture groups of VersionPattern into a dotted string and builds a
        // Version from it, dropping empty groups before joining. If the groups hold 1, 9 and 0,
        // the string is 1.9.0. If only 1 is captured, the Version constructor rejects a single
        // part, and the method logs and returns false with version left at 0.0.
        private bool TryParseVersion(string text, out Version version)
        {
            version = new Version();
            try
            {
                var match = this.VersionPattern.Match(text);
                string major = match.Groups.Count < 1 ? string.Empty : match.Groups[1].Value;
                string minor = match.Groups.Count < 2 ? string.Empty : match.Groups[2].Value;
                string patch = match.Groups.Count < 3 ? string.Empty : match.Groups[3].Value;
                var versionStr = string.Join(".",(new[] { major, minor, patch }).Where(x => !string.IsNullOrEmpty(x)));
                version = new Version(versionStr);
                return true;
            }
            catch 
            {
                Logger.LogDebug(string.Format("Bad string of version: {0}", text));
            }
            return false;
        }


        // Installed means the parsed version is above 0.0, so an unparsable or unreadable version
        // counts as not installed.
        public bool IsFlowInstalled(string path)
        {
            return this.GetFlowVersion(path) > new Version();
        }

        // Runs the version command on every call and compares the result against
        // RequiredGitFlowVersion; the overload below applies the same check to a version already
        // read, which avoids a second run.
        public bool IsFlowRecommendedVersionInstalled(string path)
        {
            return this.GetFlowVersion(path) >= new Version(GitVersionTwoConfiguration.RequiredGitFlowVersion);
        }

        public bool IsFlowRecommendedVersionInstalled(Version version)
        {
            return version >= new Version(GitVersionTwoConfiguration.RequiredGitFlowVersion);
        }

        // Same rule as IsFlowInstalled, applied to a version the caller already has.
        public string GetFlowInstallationStatusMessage(Version version)
        {
            return version > new Version() ? Messages.GitFlowIsInstalled : Messages.GitFlowNeedsInstalling;
        }

        public string GetFlowInstallationStatusMessage(string path)
        {
            return this.IsFlowInstalled(path) ? Messages.GitFlowIsInstalled : Messages.GitFlowNeedsInstalling;
        }

        // Writes an HTTP proxy URL to the global http.proxy key. Credentials go into the URL only
        // when a non-empty username and a non-null password are both given. Each is URL-encoded so
        // characters such as @ or : cannot split the URL; for example, the username a@b becomes
        // a%40b before the server and port are appended.
        public void SetProxySettings(string server, int port, string username, System.Security.SecureString password)
        {
            string proxyString;
            if (!string.IsNullOrEmpty(username) && password != null)
            {
                proxyString = string.Format("http://{0}:{1}@{2}:{3}", HttpUtility.UrlEncode(username), HttpUtility.UrlEncode(password.ToUnsecureString()), server, port);
            }
            else
            {
                proxyString = string.Format("http://{0}:{1}", server, port);
            }

            this.SetGlobalConfig("http.proxy", proxyString);
        }

        public void ClearProxySettings()
        {
        }

        // Stores the external diff command under the global difftool key only when it differs from
        // what is already there. The stored form wraps a single-quoted, forward-slashed path in
        // double quotes, while the comparison form has no outer quotes and no backslashes. For
        // example, C:\Tools\diff.exe with args $LOCAL $REMOTE is stored as "'C:/Tools/diff.exe'
        // $LOCAL $REMOTE" and compared as 'C:/Tools/diff.exe' $LOCAL $REMOTE.
        public void ConfigureDiffTool(string cmd, string args)
        {
            // Backslashes in the path become forward slashes so the quoted path survives git's
            // config parsing, where a backslash starts an escape sequence.
            var cmdPathForwardSlash = cmd.Replace('\\', '/');
            var escapedSearchString = string.Format("\"'{0}' {1}\"", cmdPathForwardSlash, args);
            var noncIsmSearchString = string.Format("'{0}' {1}", cmdPathForwardSlash, args).Replace("\\", "");

            var config = this.GetGlobalConfig("difftool.sourcetree.cmd");

            // Comparing against the unquoted form matches a value previously written here, since
            // git drops the surrounding double quotes when reading a value back; an unchanged
            // command is therefore not rewritten.
            if (string.IsNullOrWhiteSpace(config) || config != noncIsmSearchString)
            {
                this.SetGlobalConfig("difftool.sourcetree.cmd", escapedSearchString);
            }
        }

        // Applies the same write-only-if-different rule as ConfigureDiffTool to the merge tool
        // command, and then to its trustExitCode and keepBackup keys.
        public void ConfigureMergeTool(string cmd, string args, bool trustExitCode, bool keepBackup)
        {
            var cmdPathForwardSlash = cmd.Replace('\\', '/');
            var escapedSearchString = string.Format("\"'{0}' {1}\"", cmdPathForwardSlash, args);
            var noncIsmSearchString = string.Format("'{0}' {1}", cmdPathForwardSlash, args).Replace("\\", "");

            var config = GetGlobalConfig("mergetool.sourcetree.cmd");

            if (string.IsNullOrWhiteSpace(config) || config != noncIsmSearchString)
            {
                SetGlobalConfig("mergetool.sourcetree.cmd", escapedSearchString);
            }

            config = GetGlobalConfig("mergetool.sourcetree.trustExitCode");

            // bool.ToString gives True or False, so the comparison ignores case to match the
            // lowercase true or false written below.
            if (string.IsNullOrWhiteSpace(config) || !config.Equals(trustExitCode.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                SetGlobalConfig("mergetool.sourcetree.trustExitCode", trustExitCode.ToString().ToLowerInvariant());
            }

            config = GetGlobalConfig("mergetool.sourcetree.keepBackup");

            if (string.IsNullOrWhiteSpace(config) || !config.Equals(keepBackup.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                SetGlobalConfig("mergetool.sourcetree.keepBackup", keepBackup.ToString().ToLowerInvariant());
            }
        }

        // Reads trustExitCode from the global config. A missing or unparsable value leaves the
        // parsed flag false, so the result is false in that case rather than null.
        public bool? GetMergeToolTrustExitCode()
        {
            var config = GetGlobalConfig("mergetool.sourcetree.trustExitCode");
            bool trustExitCode;

            bool.TryParse(config, out trustExitCode);

            return trustExitCode;
        }

        // Same parsing as GetMergeToolTrustExitCode, applied to the keepBackup key.
        public bool? GetMergeToolKeepBackup()
        {
            var config = GetGlobalConfig("mergetool.sourcetree.keepBackup");
            bool keepBackup;

            bool.TryParse(config, out keepBackup);

            return keepBackup;
        }

        // Counts commits to push and to pull, fetching first unless localOnly is set. Outgoing is
        // the sum of commits ahead over every branch from GetBranchesWithCommitsAheadBehind, while
        // incoming is only the current branch's behind count. For example, main (ahead 2, behind
        // 3, current) and dev (ahead 1, behind 5) give outgoing 3 and incoming 3. Whenever it
        // completes, it returns true, even if fetches failed.
        public virtual bool GetIncomingOutgoingChanges(string path, bool localOnly, bool prune, bool fetchTags, out uint incoming, out uint outgoing)
        {
            if (!localOnly)
            {
                // Call fetch for each remote. This will update information for all branches.
                // We pass in null for the remote, and then all remotes are fetched.

                // Git Fetch will fetch all branches by default, but this also fetches our tracked branches
                List<IRepoProcess> processes = new List<IRepoProcess>(this.GetFetchProcesses(path, null, null, prune, fetchTags, false));

                // When HasSvnInterop reports true, the processes from GetSvnFetchProcesses are run
                // in the same pass as the git fetches.
                if (this.HasSvnInterop(path))
                {
                    processes.AddRange(GetSvnFetchProcesses(path));
                }

                foreach (IRepoProcess p in processes)
                {
                    // Prompts are suppressed so a background count never stops to wait for input;
                    // each process runs in turn, and its result is not checked before counting.
                    p.SuppressUserPrompts = true;
                    p.Run();
                }
            }

            var branchesAB = this.GetBranchesWithCommitsAheadBehind(path);
            var currentBranch = this.CurrentBranch(path);

            uint outgoingCommits = 0;
            uint incomingFromCurrentBranch = 0;
            foreach (var kvp in branchesAB)
            {
                var branch = kvp.Key;
                var ab = kvp.Value;
                outgoingCommits += (uint)ab.Ahead;

                // Only the checked-out branch contributes to incoming, matched by exact,
                // case-sensitive name against CurrentBranch.
                if (string.Equals(branch, currentBranch))
                {
                    incomingFromCurrentBranch += (uint)ab.Behind;
                }
            }

            incoming = incomingFromCurrentBranch;
            outgoing = outgoingCommits;

            return true;
        }

        // Builds git flow init after two checks. The installed version only decides which
        // notification is pushed, missing or too old, and does not stop the command from being
        // built. Each non-empty value from GetFlowPrefixes must then pass IsLegalName with paths
        // allowed; the first that fails returns an invalid process naming that key, for example
        // flow prefix for feature.
        public IRepoProcess GetFlowInitProcess(string path)
        {
            var flowVersion = GetFlowVersion(path);
            if (flowVersion <= new Version())
                PushDvcsFlagNotification(typeof(Notifications.IFlowRequiresInstallationNotification));
            else if (!IsFlowRecommendedVersionInstalled(flowVersion))
                PushDvcsFlagNotification(typeof(Notifications.IFlowRequiresUpgradingNotification));
            // NOTE: we don't allow whitespace so nothing needs escaping.
            var prefixes = GetFlowPrefixes(path);
            // Empty values are skipped, and GetFlowPrefixes turns every unset key into an empty
            // string, so unconfigured entries never fail this check.
            foreach (var kvp in prefixes)
            {
                if (!string.IsNullOrEmpty(kvp.Value) && !DvcsHelper.IsLegalName(kvp.Value, LegalRefNameOptions.AllowPath))
                {
                    return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "flow prefix for " + kvp.Key));
                }
            }

            var args = this.GetDefaultGitFlowArgs(path, "init");

            // NOTE: always use the default prefixes for now.
            args.Add("-d");

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowInitProcess");
        }

        // Builds git flow feature start. The name may contain slashes and dots, as in team/login,
        // while an optional base is held to the stricter LegalRefNameOptions.None check. An
        // illegal name or base returns an invalid process instead of a command.
        public IRepoProcess GetFlowFeatureStartProcess(string path, string name, string @base)
        {
            // NOTE: we don't allow whitespace so nothing needs escaping.
            if (!DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes | LegalRefNameOptions.AllowDots))
            {
                return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.UnsupportedGitFlowNameMsg, "name"));
            }
            // NOTE: Cannot be an absolute path so we don't allow slashes or dots.
            if (!string.IsNullOrEmpty(@base) && !DvcsHelper.IsLegalName(@base, LegalRefNameOptions.None))
            {
                return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "commit"));
            }

            // Arguments come out as feature start, then the name, then the base when one was
            // given.
            var args = this.GetDefaultGitFlowArgs(path, "feature");
            args.Add("start");
            args.Add(name);

            // NOTE: if not specified then the develop branch is used automatically.
            if (!string.IsNullOrEmpty(@base)) args.Add(@base);

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowFeatureStartProcess");
        }

        // Returns a one-element list holding either the invalid process for an illegal name or the
        // finish command. Options map to flags: Rebase to -r, KeepBranch to -k and
        // ForceDeleteBranch to -D, so Rebase with KeepBranch gives feature finish -r -k followed
        // by the name.
        public IEnumerable<IRepoProcess> GetFlowFeatureFinishProcesses(string path, string name, FlowFeatureFinishOptions opts)
        {
            // NOTE: we don't allow whitespace so nothing needs escaping.
            if (!DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes | LegalRefNameOptions.AllowDots))
            {
                return new List<IRepoProcess> { this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.UnsupportedGitFlowNameMsg, "name")) };
            }

            var args = this.GetDefaultGitFlowArgs(path, "feature");
            args.Add("finish");

            if (opts.HasFlag(FlowFeatureFinishOptions.Rebase))
                args.Add("-r");
            if (opts.HasFlag(FlowFeatureFinishOptions.KeepBranch))
                args.Add("-k");
            if (opts.HasFlag(FlowFeatureFinishOptions.ForceDeleteBranch))
                args.Add("-D");

            if (!string.IsNullOrEmpty(name)) args.Add(name);

            return new List<IRepoProcess> { this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowFeatureFinishProcesses") };
        }

        // Same validation and argument order as GetFlowFeatureStartProcess, for the release
        // subcommand.
        public IRepoProcess GetFlowReleaseStartProcess(string path, string name, string @base)
        {
            // NOTE: we don't allow whitespace so nothing needs escaping.
            if (!DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes | LegalRefNameOptions.AllowDots))
            {
                return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.UnsupportedGitFlowNameMsg, "name"));
            }
            // NOTE: Cannot be an absolute path so we don't allow slashes or dots.
            if (!string.IsNullOrEmpty(@base) && !DvcsHelper.IsLegalName(@base, LegalRefNameOptions.None))
            {
                return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "commit"));
            }

            var args = this.GetDefaultGitFlowArgs(path, "release");
            args.Add("start");
            args.Add(name);

            // NOTE: if not specified then the develop branch is used automatically.
            if (!string.IsNullOrEmpty(@base)) args.Add(@base);

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowReleaseStartProcess");
        }

        // Builds git flow release finish as a one-element list. Unless DoNotTag is set, the
        // message is written to a new temp file passed with -f, and the file is attached to the
        // process; with DoNotTag, the -n flag is used and no file is created. With PushAfter, -p
        // is added and SSH askpass is set up on the process for the remote it would push to.
        public IEnumerable<IRepoProcess> GetFlowReleaseFinishProcesses(string path, string name, string msg, FlowFinishOptions opts)
        {
            // NOTE: we don't allow whitespace so nothing needs escaping.
            if (!DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes | LegalRefNameOptions.AllowDots))
            {
                return new List<IRepoProcess> { this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.UnsupportedGitFlowNameMsg, "name")) };
            }

            var args = this.GetDefaultGitFlowArgs(path, "release");

            List<TempFile> tempFiles = null;
            args.Add("finish");

            if (opts.HasFlag(FlowFinishOptions.PushAfter))
                args.Add("-p");
            if (opts.HasFlag(FlowFinishOptions.KeepBranch))
                args.Add("-k");

            if (!opts.HasFlag(FlowFinishOptions.DoNotTag))
            {
                var file = new TempFile();
                File.WriteAllText(file.FilePath, msg);

                tempFiles = new List<TempFile> { file };

                // NOTE: Always use the specified commit message for now.
                args.Add("-f");
                args.Add(file.FilePath);
            }
            else
            {
                args.Add("-n");
            }

            // The name always comes last, after every flag and the -f file path.
            args.Add(name);

            var process = this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowReleaseFinishProcesses");

            // The askpass remote is origin when present, otherwise the first entry from
            // GetRemoteRepositories; with no remotes, nothing is configured and the process is
            // returned as built.
            if (opts.HasFlag(FlowFinishOptions.PushAfter))
            {
                var remotes = GetRemoteRepositories(path);
                string remote = null;
                if (remotes.ContainsKey("origin")) remote = "origin";
                else if (remotes.Count > 0) remote = remotes.First().Key;

                if (remote != null)
                    this.ConfigureSshAskPass(path, remote, process);
            }

            // Assigned only when a file was created, so with DoNotTag the process's TempFiles is
            // left untouched.
            if (tempFiles != null)
                process.TempFiles = tempFiles;

            return new List<IRepoProcess> { process };
        }

        // Same validation and argument order as the other start methods, for the hotfix
        // subcommand.
        public IRepoProcess GetFlowHotfixStartProcess(string path, string name, string @base)
        {
            // NOTE: we don't allow whitespace so nothing needs escaping.
            if (!DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes | LegalRefNameOptions.AllowDots))
            {
                return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.UnsupportedGitFlowNameMsg, "name"));
            }
            // NOTE: Cannot be an absolute path so we don't allow slashes or dots.
            if (!string.IsNullOrEmpty(@base) && !DvcsHelper.IsLegalName(@base, LegalRefNameOptions.None))
            {
                return this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "commit"));
            }

            var args = this.GetDefaultGitFlowArgs(path, "hotfix");
            args.Add("start");
            args.Add(name);

            if (!string.IsNullOrEmpty(@base)) args.Add(@base);

            return this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowHotfixStartProcess");
        }

        // Mirrors GetFlowReleaseFinishProcesses for hotfixes, with the same flags, temp message
        // file, tag handling and remote choice for askpass.
        public IEnumerable<IRepoProcess> GetFlowHotfixFinishProcesses(string path, string name, string msg, FlowFinishOptions opts)
        {
            // NOTE: we don't allow whitespace so nothing needs escaping.
            if (!DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes | LegalRefNameOptions.AllowDots))
            {
                return new List<IRepoProcess> { this.RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.UnsupportedGitFlowNameMsg, "name")) };
            }

            var args = this.GetDefaultGitFlowArgs(path, "hotfix");

            List<TempFile> tempFiles = null;
            args.Add("finish");

            if (opts.HasFlag(FlowFinishOptions.PushAfter))
                args.Add("-p");
            if (opts.HasFlag(FlowFinishOptions.KeepBranch))
                args.Add("-k");

            if (!opts.HasFlag(FlowFinishOptions.DoNotTag))
            {
                var file = new TempFile();
                File.WriteAllText(file.FilePath, msg);

                tempFiles = new List<TempFile> { file };

                // NOTE: Always use the specified commit message for now.
                args.Add("-f");
                args.Add(file.FilePath);
            }
            else
            {
                args.Add("-n");
            }

            args.Add(name);

            var process = this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetFlowHotfixFinishProcesses");

            if (opts.HasFlag(FlowFinishOptions.PushAfter))
            {
                var remotes = GetRemoteRepositories(path);
                string remote = null;
                if (remotes.ContainsKey("origin")) remote = "origin";
                else if (remotes.Count > 0) remote = remotes.First().Key;

                if (remote != null)
                    this.ConfigureSshAskPass(path, remote, process);
            }

            if (tempFiles != null)
                process.TempFiles = tempFiles;

            return new List<IRepoProcess> { process };
        }

        // These three getters delegate to GetFlowCurrentState and differ only in the branch kind
        // they pass.
        public string GetFlowCurrentFeatureName(string path)
        {
            return this.GetFlowCurrentState(path, "feature");
        }

        public string GetFlowCurrentReleaseName(string path)
        {
            return this.GetFlowCurrentState(path, "release");
        }

        public string GetFlowCurrentHotfixName(string path)
        {
            return this.GetFlowCurrentState(path, "hotfix");
        }

        // These three delegate to GetFlowListAndCurrent with the branch kind, returning the list
        // and setting current through the out parameter.
        public IEnumerable<string> GetFlowFeatureList(string path, out string current)
        {
            return this.GetFlowListAndCurrent(path, "feature", out current);
        }

        public IEnumerable<string> GetFlowReleaseList(string path, out string current)
        {
            return this.GetFlowListAndCurrent(path, "release", out current);
        }

        public IEnumerable<string> GetFlowHotfixList(string path, out string current)
        {
            return this.GetFlowListAndCurrent(path, "hotfix", out current);
        }

        // Runs git branch --contains synchronously and returns the local branch names; a failed
        // command yields an empty list rather than an error.
        public IEnumerable<string> GetBranchesContainingCommit(string path, string commit)
        {
            var args = this.GetDefaultExeArgs(path, "branch");
            args.Add("--contains");
            args.Add(commit);

            var process = this.RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, CustomEnvironment, "GetBranchesContainingCommit");
            process.Run();

            var list = new List<string>();
            if (process.Success)
            {
                var lines = process.Output.ToArrayOfLines();
                foreach (var line in lines)
                {
                    // Each line of git branch output starts with a two-character marker column, an
                    // asterisk and space for the current branch or two spaces otherwise, which
                    // Substring(2) removes.
                    var name = line.Substring(2);

                    // NOTE: Ignore detached HEAD
                    if (string.Equals(name, GitDetachedHeadText)) continue;

                    list.Add(name);
                }
            }

            return list;
        }

        // Overload that passes DiffOptions.None to the four-argument GetCreatePatchProcess.
        public IRepoProcess GetCreatePatchProcess(string path, IEnumerable<string> files, string filename)
        {
            return this.GetCreatePatchProcess(path, files, DiffOptions.None, filename);
        }

        // Builds up to two patch processes writing to the same file: staged changes first, then
        // working-tree changes. A null list or a null process is skipped, so the result may hold
        // zero, one or two processes.
        public IEnumerable<IRepoProcess> GetCreatePatchProcesses(string path, IEnumerable<string> filesInIndex, IEnumerable<string> filesInTree, string filename)
        {
            var processes = new List<IRepoProcess>();

            if (filesInIndex != null)
            {
                var p = this.GetCreatePatchProcess(path, filesInIndex, DiffOptions.DiffIndexAgainstRepo, filename);
                if (p != null) processes.Add(p);
            }

            if (filesInTree != null)
            {
                // The tree process appends only when an index process was already added; if the
                // index part was skipped, the tree part writes the file fresh.
                var p = this.GetCreatePatchProcess(path, filesInTree, DiffOptions.DiffTreeAgainstIndex, filename);
                if (p != null)
                {
                    // NOTE: when there are two diffs, the outputs are appended in the file.
                    if (processes.Count > 0) p.AppendPipedOutput = true;
                    processes.Add(p);
                }
            }

            return processes;
        }

        // Builds one format-patch process per commit, each sending that single commit to stdout,
        // piped into a target file, in the order the commits are given. With filePerCommit false,
        // all processes share filename, and every one after the first appends to it. With
        // filePerCommit true, each process gets its own numbered file.
        public IEnumerable<IRepoProcess> GetCreatePatchProcesses(string path, IEnumerable<string> commits, string filename, bool filePerCommit)
        {
            var processes = new List<IRepoProcess>();

            bool first = true;
            int fileCount = 1;
            foreach (var commit in commits)
            {
                var args = this.GetDefaultExeArgs(path, "format-patch");
                args.Add("--stdout");
                args.Add("-1");

                string target;
                IRepoProcess process;
                if (filePerCommit)
                {
                    var extension = FileHelper.GetFileExtension(filename);
                    // With filename out.patch and an extension of .patch, the base is out and the
                    // targets become out1.patch, out2.patch and so on; without an extension, the
                    // counter is simply appended, as in out1.
                    var basename = !string.IsNullOrEmpty(extension) ? filename.Substring(0, filename.Length - extension.Length) : filename;

                    if (!string.IsNullOrEmpty(extension))
                        target = string.Format("{0}{1}{2}", basename, fileCount, extension);
                    else
                        target = string.Format("{0}{1}", basename, fileCount);
                }
                else
                {
                    target = filename;
                }

                args.Add(commit);
                process = this.RepoProcessFactory.CreateFileOutputRepoProcess(this.ExePath, path, args, CustomEnvironment, target, "GetCreatePatchProcess");

                // NOTE: when there are two diffs, the outputs are appended in the file.
                if (!first && !filePerCommit) process.AppendPipedOutput = true;

                processes.Add(process);
                first = false;
                ++fileCount;
            }

            return processes;
        }
    }
}
