/*
 * Builds git command lines for a repository handler, runs them, and turns their text output into
 * the program's model types. Every git call starts from GetDefaultExeArgs, which puts extension
 * arguments and two -c settings before the command, and goes through RepoProcessFactory with the
 * environment the extensions supply. GitOutput returns output on success and null on failure, and
 * GitRun reports failures to the logger and FailureHandler. Queries either run git at once and
 * parse the result, or return an unstarted IRepoProcess for the caller to run. Some queries read
 * marker files in the git directory, such as MERGE_HEAD or rebase-merge, and the parsers depend on
 * NUL-separated -z output and 0x1E-separated --format fields.
 */
namespace SourceTree.Repo
{
    using Microsoft.Extensions.Logging;
    using Model;
    using Repositories;
    using Shared;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Utils;
    using Lang = Localisation.Messages;

    /// <summary>
    /// The shared piece: default arguments and environment for every git call, configuration helpers,
    /// failure handling, and the read side of the repository (status, summary, branches, commits, stashes,
    /// submodules, remotes).
    /// </summary>
    public partial class RepoHandlerGitOld
    {
        /// <summary>
        /// Git from this version on resets the credential helper list on an empty "credential.helper=".
        /// </summary>
        public static readonly Version SupportsCredentialHelperVersion = new Version(2, 9, 0);

        /// <summary>
        /// Git for Windows from this version on bundles its own credential manager, which must be cleared
        /// before an override is added.
        /// </summary>
        public static readonly Version BundlesCredentialHelperVersion = new Version(2, 29, 0);

        /// <summary>
        /// The ASCII record-separator control character, used to split --format fields and to
        /// rejoin a commit body in GetCommitDetails.
        /// </summary>
        private const string RecordSeparator = "\x1E";
        /// <summary>
        /// Eight fields per commit, split by 0x1E: full hash, short hash, parent hashes, committer
        /// date, committer "name &lt;email&gt;", author "name &lt;email&gt;", the ref decoration
        /// and the subject line.
        /// </summary>
        private const string LogFormatLine = "--format=%H\x1E%h\x1E%P\x1E%ci\x1E%cn <%ce>\x1E%an <%ae>\x1E%d\x1E%s";

        /// <summary>
        /// Each SearchMode maps to a function that turns a string into an argument sequence. Only
        /// three modes have entries, so reading any other mode with the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<SearchMode, Func<string, IEnumerable<string>>> SearchArgsFunctions { get; } =
            new Dictionary<SearchMode, Func<string, IEnumerable<string>>>
            {
                { SearchMode.CommitMessage, GetSearchCommitMessageArgs },
                { SearchMode.Author, GetSearchAuthorArgs },
                { SearchMode.FileChanges, GetSearchFileChangesArgs },
            };

        #region Arguments, environment and running git

        /// <summary>
        /// The first read creates the four-name array and stores it in the backing field, and later
        /// reads return that same array.
        /// </summary>
        public IEnumerable<string> VerboseCommandAllowlist =>
            _verboseCommandAllowlist ?? (_verboseCommandAllowlist = new[] { "clone", "fetch", "pull", "push" });

        /// <summary>
        /// Environment added to every git process: what the installed Git extensions ask for.
        /// </summary>
        public StringDictionary CustomEnvironment
        {
            // A new dictionary is built on every read, so a change to the extension list takes
            // effect on the next git process.
            get
            {
                var env = new StringDictionary();
                // A null extension list gives an empty environment rather than an exception.
                foreach (var extension in DvcsExtensions ?? Enumerable.Empty<Model.Dvcss.IDvcsExtension>())
                {
                    // An extension that returns null adds nothing. When two extensions set the
                    // same variable the later one wins, and StringDictionary keys ignore case, so
                    // "PATH" and "Path" also count as the same name.
                    var vars = extension.GetEnvVariables(Dvcs);
                    if (vars == null) continue;
                    foreach (var kvp in vars) env[kvp.Key] = kvp.Value;
                }
                return env;
            }
        }

        public string DetachedBranchText => GitDetachedHeadText;

        /// <summary>
        /// Paths are printed unquoted (non-ASCII names) and diffs keep their a/ and b/ prefixes, which the
        /// parsers rely on; extension arguments (credential helper overrides) come first.
        /// </summary>
        public List<string> GetDefaultExeArgs(string path)
        {
            // Each call returns a new list, so callers can append the command and their own
            // arguments without affecting other calls.
            var args = new List<string>();
            foreach (var extension in DvcsExtensions ?? Enumerable.Empty<Model.Dvcss.IDvcsExtension>())
            {
                if (extension.CommandLineArgs != null) args.AddRange(extension.CommandLineArgs);
            }
            // These are -c options, so they must come before the git command. The extension
            // arguments added above come first.
            args.AddRange(new[] { "-c", "diff.mnemonicprefix=false", "-c", "core.quotepath=false" });
            return args;
        }

        /// <summary>
        /// Gives the defaults plus the command with no large-file arguments. Most commands in this
        /// class are built from this list.
        /// </summary>
        public List<string> GetDefaultExeArgs(string path, string cmd)
        {
            return GetDefaultGitArgs(path, cmd, null);
        }

        /// <summary>
        /// Default arguments, then the large-file arguments (if any), then the command.
        /// </summary>
        private List<string> GetDefaultGitArgs(string path, string cmd, List<string> gitLfsArgs)
        {
            // The large-file -c arguments go between the defaults and the command because git
            // accepts -c only before the command name. For example, cmd "fetch" with an askpass
            // setting gives [extension args…, -c, diff.mnemonicprefix=false, -c,
            // core.quotepath=false, -c, core.askpass=C:/tools/askpass.exe, fetch].
            var args = GetDefaultExeArgs(path);
            if (gitLfsArgs != null) args.AddRange(gitLfsArgs);
            args.Add(cmd);
            return args;
        }

        private List<string> GetDefaultGitFlowArgs(string path, string cmd)
        {
            // The command "flow" is followed by its subcommand, so cmd "init" becomes "git … flow
            // init".
            var args = GetDefaultExeArgs(path, "flow");
            args.Add(cmd);
            return args;
        }

        /// <summary>
        /// git-lfs asks for credentials through git's credential machinery, which honours core.askpass.
        /// </summary>
        private List<string> GetConfigForGitLfsRemoteCommands()
        {
            var args = new List<string>();
            // With no ConfigurationManager, an empty path or a file that does not exist, the list
            // stays empty and git keeps its own askpass setting.
            var askpass = ConfigurationManager?.AskpassPath;
            if (!string.IsNullOrEmpty(askpass) && File.Exists(askpass))
                args.AddRange(new[] { "-c", $"core.askpass={askpass.Replace('\\', '/')}" });
            return args;
        }

        /// <summary>
        /// No command is added here, so the caller's list must start with the git command itself,
        /// for example ["log", "-1"].
        /// </summary>
        public IRepoProcess GetGeneralRepoProcess(List<string> args, string workingDir)
        {
            var allArgs = GetDefaultExeArgs(workingDir);
            allArgs.AddRange(args);
            return RepoProcessFactory.CreateRepoProcess(ExePath, workingDir, allArgs, CustomEnvironment, nameof(GetGeneralRepoProcess));
        }

        private static List<string> CreateProcessArguments(List<string> args, params string[] more)
        {
            // Null entries are dropped. This lets ConditionArgument return null to leave a flag
            // out. The list passed in is changed and returned, not copied.
            args.AddRange(more.Where(a => a != null));
            return args;
        }

        private static string ConditionArgument(bool condition, string argument) => condition ? argument : null;

        /// <summary>
        /// The log label defaults to the calling member's name. GitOutput and GitRun pass the git
        /// command name in its place. more must not be null because ToArray is called on it.
        /// </summary>
        private IRepoProcess GitProcess(string path, string cmd, IEnumerable<string> more, [CallerMemberName] string caller = null)
        {
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, CreateProcessArguments(GetDefaultExeArgs(path, cmd), more.ToArray()), CustomEnvironment, caller);
        }

        /// <summary>
        /// Runs git and returns its output, or null when it fails.
        /// </summary>
        private string GitOutput(string path, string cmd, params string[] more)
        {
            // Failure is not reported here. Callers treat null as "no answer", usually through
            // ?.Trim(), so a missing config key and a failed command look the same to them.
            var process = GitProcess(path, cmd, more, cmd);
            process.Run();
            return process.Success ? process.Output : null;
        }

        private bool GitRun(string path, string cmd, params string[] more)
        {
            // The git command name, for example "remote", becomes the label the process factory
            // receives.
            var process = GitProcess(path, cmd, more, cmd);
            process.Run();
            if (!process.Success)
                HandleGitFailure(path, "git " + cmd, process.ExitCode, process.ErrorOutput, false);
            return process.Success;
        }

        /// <summary>
        /// Sets up the askpass helper on a process that talks to a remote, given by name or URL, and drops
        /// stored credentials when authentication fails.
        /// </summary>
        private void ConfigureSshAskPass(string path, string remoteOrUrl, IRepoProcess process)
        {
            // Without a process or a remote there is nothing to set up.
            if (process == null || string.IsNullOrEmpty(remoteOrUrl)) return;
            var url = remoteOrUrl;
            // A remote name such as "origin" is looked up in the repository only when path is an
            // existing folder. ValidatePathOrUrl passes a null path, so its URL is used as given.
            if (path != null && FileHelper.DirectoryExists(path))
            {
                try
                {
                    // Any exception from the alias lookup is swallowed, and a null result keeps
                    // the original text, so a plain URL passes through unchanged.
                    url = GetUriForAlias(path, remoteOrUrl) ?? remoteOrUrl;
                }
                catch (Exception)
                {
                }
            }
            // User name and host come from the resolved URL. The askpass path may be null when
            // there is no ConfigurationManager.
            process.ConfigureSshAskpass(ConfigurationManager?.AskpassPath, AuthenticationHelper.GetUsernameFromUri(url), AuthenticationHelper.GetHostnameFromUri(url), url);
            // The callback for failed authentication is attached only when a SecretManager exists.
            if (SecretManager != null)
                process.AuthenticationFailedAction = AuthenticationFailed;
        }

        private void HandleGitFailure(string path, string context, int exitCode, string errorOutput, bool issueGitError)
        {
            // Every failure is logged. The failure handler is optional, and without one the log
            // entry is the only trace.
            Logger.LogError("{0} failed in [{1}] with {2}: {3}", context, path, exitCode, errorOutput);
            FailureHandler?.HandleGeneralTaskFailure(path, context, exitCode, errorOutput, issueGitError);
        }

        #endregion

        #region Configuration

        /// <summary>
        /// --local reads only the repository's own config file. A key that is not set makes git
        /// exit with a non-zero code, which GitOutput turns into null.
        /// </summary>
        internal virtual string GetRepoConfig(string path, string name)
        {
            return GitOutput(path, "config", "--local", "--get", name)?.Trim();
        }

        private void SetRepoConfig(string path, string name, string value)
        {
            // A null value is written as an empty string, which leaves the key present but empty.
            // To delete a key, use RemoveRepoConfig.
            GitRun(path, "config", "--local", name, value ?? string.Empty);
        }

        private void RemoveRepoConfig(string path, string name)
        {
            // Unsetting a key that does not exist makes git fail. GitOutput is used so that this
            // case is not reported as an error.
            GitOutput(path, "config", "--local", "--unset", name);
        }

        public string GetGlobalConfig(string key, string section = null)
        {
            // For example, key "name" with section "user" reads "user.name". Without a section the
            // key is used as given.
            var name = string.IsNullOrEmpty(section) ? key : $"{section}.{key}";
            // Global commands run in the temp folder so they work without any repository being
            // open.
            return GitOutput(Path.GetTempPath(), "config", "--global", "--get", name)?.Trim();
        }

        public void SetGlobalConfig(string name, string value, string section = null)
        {
            var key = string.IsNullOrEmpty(section) ? name : $"{section}.{name}";
            GitRun(Path.GetTempPath(), "config", "--global", key, value ?? string.Empty);
        }

        public void RemoveGlobalConfig(string key)
        {
            GitOutput(Path.GetTempPath(), "config", "--global", "--unset", key);
        }

        public string GetConfigPath(string repositoryPath) => GitHelper.GetGitDirFilePathForRepo(repositoryPath, "config");

        public string GetRepoConfigFilename(string path) => GetConfigPath(path);

        public string GetRepositoryIgnoreFilename(string path) => FileHelper.CombinePath(path, IgnoreFilename);

        public string GetGlobalIgnoreFile() => GetGlobalConfig("core.excludesfile");

        /// <summary>
        /// Backslashes are stored as forward slashes. file must not be null.
        /// </summary>
        private void SetGlobalIgnoreFile(string file) => SetGlobalConfig("core.excludesfile", file.Replace('\\', '/'));

        public void UpdateGlobalIgnoreFile()
        {
            // An empty setting leaves the global value alone. A non-empty one is written only when
            // it differs from the current value by case-sensitive comparison, which avoids a write
            // on every call.
            var file = ConfigurationManager.GetSettingValue<string>("GitGlobalIgnoreFile", string.Empty);
            if (!string.IsNullOrEmpty(file) && !string.Equals(file, GetGlobalIgnoreFile()))
                SetGlobalIgnoreFile(file);
        }

        /// <summary>
        /// Writes the merge and diff tool settings chosen in the program into git's configuration.
        /// </summary>
        public void UpdateLocalConfigFile()
        {
            // Only the global ignore file is pushed here.
            UpdateGlobalIgnoreFile();
        }

        /// <summary>
        /// Appends the patterns the file does not hold yet, one per line.
        /// </summary>
        private void AddIgnoresToFile(string file, IEnumerable<string> filenamesOrPatterns)
        {
            // With no file name the method does nothing. A file that does not exist counts as
            // having no lines and is created by AppendAllText.
            if (string.IsNullOrEmpty(file)) return;
            var existing = FileHelper.FileExists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
            // Matching compares whole lines exactly, so "obj " with a trailing space does not
            // count as the existing "obj". Blank patterns are dropped, and duplicates within the
            // input are added only once.
            var toAdd = filenamesOrPatterns.Where(p => !string.IsNullOrWhiteSpace(p) && !existing.Contains(p)).Distinct().ToList();
            if (toAdd.Count == 0) return;
            var text = new StringBuilder();
            // When the file does not end in a newline, one is added first so the first new pattern
            // does not join the last old line. For example, a file holding "bin/\nobj" with
            // patterns ["obj", "*.log", "*.log"] gets "\n*.log\n" appended.
            if (existing.Count > 0 && File.ReadAllText(file) is var content && content.Length > 0 && !content.EndsWith("\n"))
                text.Append('\n');
            foreach (var pattern in toAdd) text.Append(pattern).Append('\n');
            File.AppendAllText(file, text.ToString());
        }

        public bool GetGlobalUserDetails(out string gitname, out string gitemail)
        {
            gitname = GetGlobalConfig(GitConfigUserName);
            gitemail = GetGlobalConfig(GitConfigEmail);
            // Returns true when either value is set, so a caller may get a name without an email.
            return !string.IsNullOrEmpty(gitname) || !string.IsNullOrEmpty(gitemail);
        }

        public void SetGlobalUserDetails(string name, string email)
        {
            SetGlobalConfig(GitConfigUserName, name);
            SetGlobalConfig(GitConfigEmail, email);
        }

        public bool GetRepositoryUserInformation(string path, out string username, out string email)
        {
            username = GetRepoConfig(path, GitConfigUserName);
            email = GetRepoConfig(path, GitConfigEmail);
            return !string.IsNullOrEmpty(username) || !string.IsNullOrEmpty(email);
        }

        public void SetRepositoryUserInformation(string path, string userFullName, string userEmail)
        {
            // An empty value removes the key rather than storing an empty one. Name and email are
            // handled separately.
            if (string.IsNullOrEmpty(userFullName)) RemoveRepoConfig(path, GitConfigUserName); else SetRepoConfig(path, GitConfigUserName, userFullName);
            if (string.IsNullOrEmpty(userEmail)) RemoveRepoConfig(path, GitConfigEmail); else SetRepoConfig(path, GitConfigEmail, userEmail);
        }

        public virtual string GetDefaultAuthorDisplayString(string path)
        {
            // With neither --local nor --global, git resolves the value across all config levels.
            // Both name and email must be present, otherwise the result is empty.
            var name = GitOutput(path, "config", "--get", GitConfigUserName)?.Trim();
            var email = GitOutput(path, "config", "--get", GitConfigEmail)?.Trim();
            return string.IsNullOrEmpty(name) || string.IsNullOrEmpty(email) ? string.Empty : $"{name} <{email}>";
        }

        public string GetCommitMessageTemplate(string path)
        {
            // --path makes git expand a leading "~". A relative result is resolved against the
            // repository folder.
            var template = GitOutput(path, "config", "--path", "--get", "commit.template")?.Trim();
            if (string.IsNullOrEmpty(template)) return string.Empty;
            if (!Path.IsPathRooted(template)) template = FileHelper.CombinePath(path, template);
            // A template file that cannot be found gives an empty string, the same as when no
            // template is set.
            return FileHelper.FileExists(template) ? File.ReadAllText(template) : string.Empty;
        }

        public string GetCommitTemplateContent(string repoPath) => GetCommitMessageTemplate(repoPath);

        public void SetupLineEndingHandling(string isAutoCrlf)
        {
            SetGlobalConfig("core.autocrlf", isAutoCrlf);
        }

        public AutoCrlfOption GetAutoCRLF()
        {
            // The comparison ignores case. An unset value, "false", or any other text maps to
            // False.
            switch (GetGlobalConfig("core.autocrlf")?.ToLowerInvariant())
            {
                case "true": return AutoCrlfOption.True;
                case "input": return AutoCrlfOption.Input;
                default: return AutoCrlfOption.False;
            }
        }

        public bool SupportsStaging => true;

        public bool IsEmbeddedVersionInstalled() => Dvcs.IsEmbeddedVersionInstalled();

        public bool ValidateWorkingDirectory(string path)
        {
            // rev-parse prints "false" inside a .git folder, so only a real work tree passes. The
            // directory check runs first so git is not started for a path that does not exist.
            return FileHelper.DirectoryExists(path) && GitOutput(path, "rev-parse", "--is-inside-work-tree")?.Trim() == "true";
        }

        /// <summary>
        /// A local folder must hold a repository; anything else is asked with ls-remote.
        /// </summary>
        public bool ValidatePathOrUrl(string path, StringBuilder output = null)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            // When the path check fails, its message is appended to output and no git command
            // runs.
            if (!Dvcs.PathIsSafe(path, out var message))
            {
                output?.Append(message);
                return false;
            }
            // An existing folder is never probed with ls-remote. It must be a work tree or a bare
            // repository.
            if (FileHelper.DirectoryExists(path))
                return ValidateWorkingDirectory(path) || GitOutput(path, "rev-parse", "--is-bare-repository")?.Trim() == "true";
            // Anything that is not a local folder is treated as a remote and run from the temp
            // folder. output receives git's standard output on success and its error output on
            // failure.
            var process = GitProcess(Path.GetTempPath(), "ls-remote", new[] { "--heads", path });
            ConfigureSshAskPass(null, path, process);
            process.Run();
            output?.Append(process.Success ? process.Output : process.ErrorOutput);
            return process.Success;
        }

        public override bool CheckConfigForRepo(string path, bool fixAndpromptUser)
        {
            // A repository that does not use git-lfs needs no check. One whose process filter is
            // already set is accepted without changes.
            if (!IsConfiguredForGitLfs(path)) return true;
            if (!string.IsNullOrEmpty(GitOutput(path, "config", "--get", "filter.lfs.process")?.Trim())) return true;
            // The lfs setup runs only when the caller allows a fix. Otherwise the missing filter
            // gives false.
            return fixAndpromptUser && LargeFilesInit(path);
        }

        public virtual bool IsConfiguredForGVFS(string path)
        {
            // Either the path test or a core.gvfs value of "true", in any letter case, is enough.
            return GitHelper.IsPathGVFS(path) || string.Equals(GetRepoConfig(path, "core.gvfs"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A repository uses git-lfs when its attributes route files through the lfs filter.
        /// </summary>
        public bool IsConfiguredForGitLfs(string path)
        {
            try
            {
                var attributes = FileHelper.CombinePath(path, ".gitattributes");
                // Only the .gitattributes at the repository root is read, by substring search.
                // Attribute files in subfolders are not checked, and any read error gives false.
                return FileHelper.FileExists(attributes) && File.ReadAllText(attributes).Contains("filter=lfs");
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Remotes

        public override Dictionary<string, string> GetRemoteRepositories(string path)
        {
            var remotes = new Dictionary<string, string>();
            // A failed command gives an empty dictionary rather than null.
            var output = GitOutput(path, "remote", "-v");
            if (output == null) return remotes;
            foreach (var line in output.ToArrayOfLines())
            {
                var match = Regex.Match(line, @"^(\S+)\s+(.*?)\s+\(fetch\)$");
                if (match.Success) remotes[match.Groups[1].Value] = match.Groups[2].Value;
            }
            return remotes;
        }

        public RemoteInfo GetRemoteInfo(string path, string remoteName, bool queryRemote)
        {
            var info = new RemoteInfo
            {
                Name = remoteName,
                FetchUrl = GetRepoConfig(path, $"remote.{remoteName}.url"),
                RemoteBranches = new List<string>(),
                LocalToRemoteBranchPull = new Dictionary<string, string>(),
                LocalToRemoteBranchPush = new Dictionary<string, string>(),
            };
            // With no separate push URL configured, pushes are shown as going to the fetch URL.
            info.PushUrl = GetRepoConfig(path, $"remote.{remoteName}.pushurl");
            if (string.IsNullOrEmpty(info.PushUrl)) info.PushUrl = info.FetchUrl;

            var prefix = remoteName + "/";
            // For remote "origin", "origin/feature/x" becomes "feature/x". The "origin/HEAD"
            // pointer is left out, as are branches of other remotes.
            info.RemoteBranches.AddRange(GetRemoteBranches(path).Where(b => b.StartsWith(prefix) && b != prefix + "HEAD").Select(b => b.Substring(prefix.Length)));

            // Querying the remote contacts the fetch URL. Otherwise the locally stored
            // refs/remotes/<name>/HEAD is read, and a missing ref leaves HeadBranch null.
            if (queryRemote && !string.IsNullOrEmpty(info.FetchUrl))
            {
                info.HeadBranch = GetDefaultBranch(info.FetchUrl);
            }
            else
            {
                var head = GitOutput(path, "symbolic-ref", "-q", $"refs/remotes/{remoteName}/HEAD")?.Trim();
                // For example, "refs/remotes/origin/main" becomes "main". A symbolic ref that
                // points outside this remote's folder also gives null.
                info.HeadBranch = head?.StartsWith("refs/remotes/" + prefix) == true ? head.Substring(("refs/remotes/" + prefix).Length) : null;
            }

            // Each local branch costs two config processes: the branch's remote, then, for
            // branches on this remote, its merge ref.
            foreach (var branch in GetBranches(path))
            {
                if (GetRepoConfig(path, $"branch.{branch}.remote") != remoteName) continue;
                var merge = GetRepoConfig(path, $"branch.{branch}.merge");
                if (string.IsNullOrEmpty(merge)) continue;
                // The refsHeadsConstant prefix is stripped from the merge ref. Pull and push get
                // the same remote branch, because a separate push target is not read.
                var remoteBranch = merge.StartsWith(refsHeadsConstant) ? merge.Substring(refsHeadsConstant.Length) : merge;
                info.LocalToRemoteBranchPull[branch] = remoteBranch;
                info.LocalToRemoteBranchPush[branch] = remoteBranch;
            }
            return info;
        }

        public bool IsRemoveRemoteDoneWithProcess() => true;

        public IRepoProcess GetRemoveRemoteProcess(string path, string remote)
        {
            // Returns an unstarted process so the caller can run it and show its output.
            // RemoveRemote runs the same command directly.
            return GitProcess(path, "remote", new[] { "remove", remote });
        }

        public void RemoveRemote(string path, string remote)
        {
            GitRun(path, "remote", "remove", remote);
        }

        public void RenameRemote(string path, string remote, string newName)
        {
            GitRun(path, "remote", "rename", remote, newName);
        }

        /// <summary>
        /// Makes the repository's remotes the given ones: removes those not given, adds the new ones and
        /// points the existing ones at the given URLs.
        /// </summary>
        public void SetRemotePaths(string path, Dictionary<string, string> remotes)
        {
            var existing = GetRemoteRepositories(path);
            // Removals run first. Every git call in this method reports its own failure through
            // GitRun, and the loop carries on after one fails.
            foreach (var name in existing.Keys.Except(remotes.Keys))
                GitRun(path, "remote", "remove", name);
            // For example, existing {origin: A, old: B} and given {origin: C, up: D} removes old,
            // runs set-url origin C and adds up D. URLs are compared exactly, so an unchanged
            // remote causes no git call.
            foreach (var kvp in remotes)
            {
                if (!existing.TryGetValue(kvp.Key, out var url))
                    GitRun(path, "remote", "add", kvp.Key, kvp.Value);
                else if (url != kvp.Value)
                    GitRun(path, "remote", "set-url", kvp.Key, kvp.Value);
            }
        }

        #endregion

        #region Status and summary

        /// <summary>
        /// One entry of "git status --porcelain": the index and work-tree letters, the path and, for a rename
        /// or copy, the old path.
        /// </summary>
        private class PorcelainEntry
        {
            public char X;
            public char Y;
            public string Path;
            public string OldPath;
            /// <summary>
            /// Both sides "U", "AA" and "DD" are the unmerged states that porcelain status reports
            /// during a conflict.
            /// </summary>
            public bool IsConflict => X == 'U' || Y == 'U' || (X == 'A' && Y == 'A') || (X == 'D' && Y == 'D');
            /// <summary>
            /// '?' and '!' appear in the X column for untracked and ignored entries.
            /// </summary>
            public bool IsUntracked => X == '?';
            public bool IsIgnored => X == '!';
        }

        private List<PorcelainEntry> ReadPorcelainStatus(string path, bool untracked, bool ignored, bool supressError, out bool success)
        {
            // -z separates entries with NUL and leaves paths unquoted. Untracked files are listed
            // one by one rather than as folders when requested.
            var args = new List<string> { "--porcelain", "-z", untracked ? "--untracked-files=all" : "--untracked-files=no" };
            if (ignored) args.Add("--ignored");
            var process = GitProcess(path, "status", args);
            process.Run();
            success = process.Success;
            var entries = new List<PorcelainEntry>();
            if (!process.Success)
            {
                if (!supressError) HandleGitFailure(path, "git status", process.ExitCode, process.ErrorOutput, false);
                return entries;
            }
            // A rename or copy entry "R  new\0old\0" puts the new path in the entry and the old
            // path in the next NUL field, which the loop consumes.
            var parts = process.Output.Split('\0');
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                // At least two status letters, a space and one path character are needed. This
                // also skips the empty field left after the final NUL.
                if (part.Length < 4) continue;
                var entry = new PorcelainEntry { X = part[0], Y = part[1], Path = part.Substring(3) };
                if ((entry.X == 'R' || entry.X == 'C') && i + 1 < parts.Length)
                    entry.OldPath = parts[++i];
                entries.Add(entry);
            }
            return entries;
        }

        public virtual Status Status(string path)
        {
            var status = new Status();
            FillStatus(path, status);
            return status;
        }

        private void FillStatus(string path, Status status)
        {
            // Untracked files are counted, ignored ones are not, and errors are suppressed. A
            // failed status therefore leaves every count at zero and isClean true.
            var entries = ReadPorcelainStatus(path, true, false, true, out _);
            foreach (var e in entries)
            {
                // Each entry is counted once, checked in this order. "AM" counts as added, "RM" or
                // " R" as renamed, "D " as removed, " D" as missing, and anything else tracked,
                // such as " M" or "MM", as modified.
                if (e.IsConflict) status.numFilesUnresolved++;
                else if (e.IsUntracked) status.numFilesUnknown++;
                else
                {
                    if (e.X == 'A') status.numFilesAdded++;
                    else if (e.X == 'R' || e.Y == 'R') status.numFilesRenamed++;
                    else if (e.X == 'D') status.numFilesRemoved++;
                    else if (e.Y == 'D') status.numFilesMissing++;
                    else status.numFilesModified++;
                }
            }
            // Untracked files count too, so a tree holding only new untracked files is not clean.
            status.isClean = entries.Count == 0;
        }

        /// <summary>
        /// Runs a full status, including untracked files, just to get one flag.
        /// </summary>
        public virtual bool IsClean(string path) => Status(path).isClean;

        public Summary Summary(string path)
        {
            var status = Status(path);
            var summary = new Summary
            {
                isClean = status.isClean,
                numFilesAdded = status.numFilesAdded,
                numFilesModified = status.numFilesModified,
                numFilesRemoved = status.numFilesRemoved,
                numFilesUnresolved = status.numFilesUnresolved,
                numFilesUnknown = status.numFilesUnknown,
                numFilesMissing = status.numFilesMissing,
                numFilesRenamed = status.numFilesRenamed,
                isMergeInProgress = IsMergeInProgress(path),
                isRebaseInProgress = IsRebaseInProgress(path),
                isGraftInProgress = IsGraftInProgress(path),
                isUsingLargeFiles = IsConfiguredForGitLfs(path),
                isUsingFlow = IsFlowEnabled(path),
            };
            // An unborn HEAD gives an empty id, which marks a new branch and leaves HEAD out of
            // the parents.
            var head = GetCurrentRevision(path);
            summary.isNewBranch = string.IsNullOrEmpty(head);
            if (!summary.isNewBranch) summary.parents.Add(head);
            // During a merge the MERGE_HEAD ids follow HEAD, so parents[0] is the current commit.
            // A read error keeps only HEAD.
            if (summary.isMergeInProgress)
            {
                try
                {
                    ParseMergeHeadFileParents(File.ReadAllText(GitHelper.GetGitDirFilePathForRepo(path, "MERGE_HEAD")), summary.parents);
                }
                catch (Exception)
                {
                }
            }
            return summary;
        }

        /// <summary>
        /// Adds each commit id listed in a MERGE_HEAD file, one per line.
        /// </summary>
        private static void ParseMergeHeadFileParents(string mergeHeadContents, List<string> parents)
        {
            foreach (var line in mergeHeadContents.ToArrayOfLines())
            {
                var sha = line.Trim();
                // Lines of 7 to 64 hex digits are accepted, which covers short ids as well as
                // SHA-1 and SHA-256 ids. Anything else is ignored.
                if (Regex.IsMatch(sha, "^[0-9a-fA-F]{7,64}$")) parents.Add(sha);
            }
        }

        /// <summary>
        /// Any letter other than A, D, R or C, for example 'M' or 'T', maps to Modified.
        /// </summary>
        private static FileStatus IndexStatus(char c)
        {
            switch (c)
            {
                case 'A': return FileStatus.Added;
                case 'D': return FileStatus.Deleted;
                case 'R': return FileStatus.Renamed;
                case 'C': return FileStatus.Copied;
                default: return FileStatus.Modified;
            }
        }

        /// <summary>
        /// Checks run in this order. For example, "MD" becomes Missing, "DM" becomes Deleted, " A"
        /// becomes Added and "MM" becomes Modified.
        /// </summary>
        private static FileStatus CombinedStatus(PorcelainEntry e)
        {
            if (e.IsConflict) return FileStatus.MergeConflicted;
            if (e.IsUntracked) return FileStatus.Unknown;
            if (e.IsIgnored) return FileStatus.Ignored;
            if (e.X == 'A' || e.X == 'R' || e.X == 'C' || e.X == 'D') return IndexStatus(e.X);
            if (e.Y == 'D') return FileStatus.Missing;
            if (e.Y == 'A') return FileStatus.Added;
            return FileStatus.Modified;
        }

        private static FileStatusRecord MakeRecord(string repoPath, string filepath, FileStatus status, string previousFilename = null)
        {
            // A trailing slash is removed, so a folder entry such as "build/" becomes "build"
            // before the file and folder names are split.
            filepath = filepath.TrimEnd('/');
            return new FileStatusRecord
            {
                Filepath = filepath,
                Filename = FileHelper.GetFileName(filepath),
                Path = FileHelper.GetDirectoryName(filepath),
                AbsolutePath = FileHelper.CombinePath(repoPath, filepath),
                Status = status,
                PreviousFilename = previousFilename,
            };
        }

        /// <summary>
        /// With separate staging the index changes go to stagingStatus and the work-tree changes to
        /// workingCopyStatus; otherwise each file is listed once, in workingCopyStatus. Only statuses in the
        /// mask are kept.
        /// </summary>
        public Task<RepoFileStatus> GetFileStatus(string path, FileStatus statusMask, bool separateStaging, bool supressError = false)
        {
            // The work runs on the thread pool, so the status process does not block the caller's
            // thread.
            return Task.Run(() =>
            {
                var result = new RepoFileStatus { stagingStatus = new List<FileStatusRecord>(), workingCopyStatus = new List<FileStatusRecord>() };
                // Untracked and ignored files are requested from git only when the mask includes
                // those statuses.
                var entries = ReadPorcelainStatus(path, (statusMask & FileStatus.Unknown) != 0, (statusMask & FileStatus.Ignored) != 0, supressError, out _);
                foreach (var e in entries)
                {
                    if (IgnoreChangesToDvcsFiles(path, e.Path)) continue;
                    // Conflicts, untracked and ignored entries always go to the working-copy list,
                    // even with separate staging.
                    if (!separateStaging || e.IsConflict || e.IsUntracked || e.IsIgnored)
                    {
                        result.workingCopyStatus.Add(MakeRecord(path, e.Path, CombinedStatus(e), e.OldPath));
                        continue;
                    }
                    // With separate staging, "MM a.txt" gives a staged Modified record and a
                    // working Modified record, "A  b.txt" gives only a staged Added record, and "
                    // D c.txt" gives only a working Missing record. Only the staged record keeps a
                    // rename's old path.
                    if (e.X != ' ')
                        result.stagingStatus.Add(MakeRecord(path, e.Path, IndexStatus(e.X), e.OldPath));
                    if (e.Y != ' ')
                        result.workingCopyStatus.Add(MakeRecord(path, e.Path, e.Y == 'D' ? FileStatus.Missing : e.Y == 'A' ? FileStatus.Added : FileStatus.Modified));
                }
                // The mask is applied after the records are built, so a file can appear in one
                // list and be filtered out of the other.
                result.stagingStatus.RemoveAll(r => (r.Status & statusMask) == 0);
                result.workingCopyStatus.RemoveAll(r => (r.Status & statusMask) == 0);
                return result;
            });
        }

        public virtual string GetCurrentRevision(string path)
        {
            // For an unborn HEAD, --verify -q prints nothing and fails, so the result is an empty
            // string. Summary uses this to detect a new branch.
            return GitOutput(path, "rev-parse", "--verify", "-q", "HEAD")?.Trim() ?? string.Empty;
        }

        public virtual string CurrentBranch(string path)
        {
            // symbolic-ref fails on a detached HEAD, so the detached text is returned in place of
            // a branch name.
            var branch = GitOutput(path, "symbolic-ref", "--short", "-q", "HEAD")?.Trim();
            return string.IsNullOrEmpty(branch) ? DetachedBranchText : branch;
        }

        /// <summary>
        /// These checks look only for marker files and folders in the git directory, found through
        /// GetGitDirFilePathForRepo, and run no git process.
        /// </summary>
        public bool IsMergeInProgress(string path) => FileHelper.FileExists(GitHelper.GetGitDirFilePathForRepo(path, "MERGE_HEAD"));

        public bool IsGraftInProgress(string path) => FileHelper.FileExists(GitHelper.GetGitDirFilePathForRepo(path, "CHERRY_PICK_HEAD"));

        public bool IsRebaseInProgress(string path)
        {
            return FileHelper.DirectoryExists(GitHelper.GetGitDirFilePathForRepo(path, "rebase-merge"))
                || FileHelper.DirectoryExists(GitHelper.GetGitDirFilePathForRepo(path, "rebase-apply"));
        }

        public bool IsRebaseEditCommitInProgress(string p)
        {
            return FileHelper.FileExists(GitHelper.GetGitDirFilePathForRepo(p, "rebase-merge/amend"));
        }

        /// <summary>
        /// During a rebase "theirs" is the commit being replayed: REBASE_HEAD, or the stopped commit of an
        /// older git.
        /// </summary>
        private string GetRebaseSecondParent(string path)
        {
            // Checked in this order, and the first non-empty file wins. An empty file is skipped.
            foreach (var file in new[] { "REBASE_HEAD", "rebase-merge/stopped-sha", "rebase-apply/original-commit" })
            {
                var full = GitHelper.GetGitDirFilePathForRepo(path, file);
                if (FileHelper.FileExists(full))
                {
                    var sha = File.ReadAllText(full).Trim();
                    // rev-parse turns the file's text into a full id. If that fails, the raw text
                    // is returned.
                    if (sha.Length > 0) return GitOutput(path, "rev-parse", sha)?.Trim() ?? sha;
                }
            }
            // With no marker file, the current commit stands in for the replayed commit.
            return GetCurrentRevision(path);
        }

        public string GetDefaultMergeMessage(string path)
        {
            // The file is returned as written, with any comment lines still in it.
            var file = GitHelper.GetGitDirFilePathForRepo(path, "MERGE_MSG");
            return FileHelper.FileExists(file) ? File.ReadAllText(file) : string.Empty;
        }

        public Task<RepoDetails> GetRepoDetailsAsync(string path)
        {
            // Runs on the thread pool and starts several git processes in turn, so it can take a
            // while on a large history.
            return Task.Run(() =>
            {
                var authors = new List<RepoInfoAuthor>();
                foreach (var line in (GitOutput(path, "shortlog", "-sne", "HEAD") ?? string.Empty).ToArrayOfLines())
                {
                    // shortlog -sne lines look like "    12\tName <mail>", which gives 12 commits
                    // for "Name <mail>".
                    var match = Regex.Match(line, @"^\s*(\d+)\s+(.*)$");
                    if (match.Success) authors.Add(new RepoInfoAuthor(match.Groups[2].Value.Trim(), int.Parse(match.Groups[1].Value)));
                }
                // git log lists the newest commit first, so the last line is the oldest date and
                // the first line the newest. A failed parse leaves DateTime's default value. The
                // number of lines is also the commit count.
                var dates = (GitOutput(path, "log", "--format=%ci", "HEAD") ?? string.Empty).ToArrayOfLines().Where(l => l.Length > 0).ToList();
                DateTime.TryParse(dates.LastOrDefault(), out var first);
                DateTime.TryParse(dates.FirstOrDefault(), out var last);
                var files = (GitOutput(path, "ls-files") ?? string.Empty).ToArrayOfLines().Count(l => l.Length > 0);
                float sizeKiB = 0;
                foreach (var line in (GitOutput(path, "count-objects", "-v") ?? string.Empty).ToArrayOfLines())
                {
                    // count-objects -v reports sizes in KiB. Loose "size" and "size-pack" are
                    // added, and "size-garbage" and the other lines are left out.
                    var match = Regex.Match(line, @"^(size|size-pack): (\d+)");
                    if (match.Success) sizeKiB += float.Parse(match.Groups[2].Value);
                }
                return new RepoDetails(authors, first, last, GetBranches(path).Count(), GetTags(path).Count, files, dates.Count, sizeKiB);
            });
        }

        #endregion

        #region Branches and tags

        public virtual IEnumerable<string> GetBranches(string path)
        {
            // --format with refname:short gives branch names without their ref prefix. A failed
            // command gives an empty list.
            var output = GitOutput(path, "for-each-ref", "--format=%(refname:short)", refsHeadsConstant);
            return output == null ? new List<string>() : output.ToArrayOfLines().Where(l => l.Length > 0).ToList();
        }

        public virtual IEnumerable<BranchInfo> GetBranchesFull(string path)
        {
            // The set is ordered by branch name, and SortedSet drops an entry that the comparer
            // finds equal to one already present.
            var result = new SortedSet<BranchInfo>(new ByBranchNameComparer());
            var output = GitOutput(path, "for-each-ref",
                "--format=%(refname:short)\x1E%(objectname)\x1E%(HEAD)\x1E%(upstream:short)\x1E%(upstream:remotename)\x1E%(upstream:track)", refsHeadsConstant);
            foreach (var line in (output ?? string.Empty).ToArrayOfLines())
            {
                var parts = line.Split('\x1E');
                // Lines without exactly six fields are skipped.
                if (parts.Length != 6) continue;
                var info = new BranchInfo { FriendlyName = parts[0], Commit = parts[1], IsCurrent = parts[2] == "*", LabelType = LabelType.Branch };
                // Tracking info is set only when both the upstream's short name and its remote
                // name are present.
                if (!string.IsNullOrEmpty(parts[3]) && !string.IsNullOrEmpty(parts[4]))
                {
                    var remotePrefix = parts[4] + "/";
                    var tracking = new TrackingBranchInfo
                    {
                        Remote = parts[4],
                        RemoteBranchForPull = parts[3],
                        Branch = parts[3].StartsWith(remotePrefix) ? parts[3].Substring(remotePrefix.Length) : parts[3],
                    };
                    // The track field looks like "[ahead 2, behind 1]". A missing number, or
                    // "[gone]", leaves that count at zero.
                    var ahead = Regex.Match(parts[5], @"ahead (\d+)");
                    var behind = Regex.Match(parts[5], @"behind (\d+)");
                    if (ahead.Success) tracking.Ahead = uint.Parse(ahead.Groups[1].Value);
                    if (behind.Success) tracking.Behind = uint.Parse(behind.Groups[1].Value);
                    info.TrackingBranchInfo = tracking;
                }
                result.Add(info);
            }
            return result;
        }

        /// <summary>
        /// Every local branch, the current one ticked; a branch tracking a branch on this remote is pushed
        /// there, the others to a branch of their own name.
        /// </summary>
        public IEnumerable<PushBranchEntry> GetBranchesForPush(string path, string remote)
        {
            var entries = new List<PushBranchEntry>();
            foreach (var branch in GetBranchesFull(path))
            {
                var tracking = branch.TrackingBranchInfo;
                // TrackingBranchInfo is a nullable value, so a branch without an upstream never
                // matches. Only the current branch is preselected to push.
                var tracksRemote = tracking.HasValue && tracking.Value.Remote == remote;
                entries.Add(new PushBranchEntry
                {
                    LocalBranch = branch.FriendlyName,
                    RemoteBranch = tracksRemote ? tracking.Value.Branch : string.Empty,
                    Push = branch.IsCurrent,
                    Track = tracksRemote,
                });
            }
            return entries;
        }

        public List<string> GetTags(string path)
        {
            var output = GitOutput(path, "tag", "-l");
            return output == null ? new List<string>() : output.ToArrayOfLines().Where(l => l.Length > 0).ToList();
        }

        public string GetCommitSHA(string path, string branchOrTag)
        {
            // ^{commit} turns an annotated tag into the commit it tags. A name that cannot be
            // resolved gives an empty string.
            return GitOutput(path, "rev-parse", "--verify", "-q", branchOrTag + "^{commit}")?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Turns user text into a legal ref name: whitespace and characters git refuses become '-'.
        /// </summary>
        public string SanitiseBranchTagName(string inName)
        {
            // Null or empty input comes back unchanged.
            if (string.IsNullOrEmpty(inName)) return inName;
            // For example, "  my feature..v2.lock " becomes "my-feature..v2.lock", then
            // "my-feature.v2.lock" after the dot rule, then "my-feature.v2" once the suffix loop
            // runs.
            var name = Regex.Replace(inName.Trim(), @"[\s~^:\\?\[\]$()*<>""|`{};&!]", "-");
            name = Regex.Replace(name, @"\.{2,}", ".");
            name = Regex.Replace(name, "/{2,}", "/");
            // The "@{" sequence is broken up, and slashes and dots at either end are removed. For
            // example, "/.hidden//x" becomes "hidden/x" after the slash rule above.
            name = name.Replace("@{", "-{").Trim('/', '.');
            while (name.EndsWith(".lock")) name = name.Substring(0, name.Length - 5);
            // Each path segment loses leading dots and dashes, so "a/.b/-c" becomes "a/b/c".
            return string.Join("/", name.Split('/').Select(s => s.TrimStart('.', '-')));
        }

        #endregion

        #region Commits and history

        public virtual CommitDetails GetCommitDetails(string path, string revision, string bundleFile = null)
        {
            var details = new CommitDetails();
            if (string.IsNullOrWhiteSpace(revision)) return details;
            // --decorate=full makes %D show full ref names such as "tag: refs/tags/v1". The body
            // %B comes last because it may itself contain the separator.
            var output = GitOutput(path, "show", "-s", "--decorate=full", "--format=%H\x1E%h\x1E%an <%ae>\x1E%ai\x1E%cn\x1E%ci\x1E%P\x1E%D\x1E%s\x1E%B", revision);
            var parts = output?.Split('\x1E');
            // Blank revisions, failed commands, or output with fewer than ten fields return an
            // empty CommitDetails rather than null.
            if (parts == null || parts.Length < 10) return details;
            details.sha = details.revision = parts[0];
            details.shaShort = parts[1];
            details.author = parts[2];
            // An unparsable date leaves the field at DateTime's default value.
            DateTime.TryParse(parts[3], out details.authorDate);
            details.committer = parts[4];
            DateTime.TryParse(parts[5], out details.commitDate);
            details.parents = parts[6].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // From a decoration such as "HEAD -> refs/heads/main, tag: refs/tags/v1", only tag
            // entries are kept, with their "tag: " and refsTagsConstant prefixes removed.
            details.tags = parts[7].Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries)
                .Where(d => d.StartsWith("tag: " + refsTagsConstant)).Select(d => d.Substring(("tag: " + refsTagsConstant).Length)).ToArray();
            details.messageFirstLine = parts[8];
            // Any further fields belong to the body, so they are joined back with the separator,
            // and trailing newlines are removed.
            details.message = string.Join(RecordSeparator, parts.Skip(9)).TrimEnd('\n');
            return details;
        }

        public CommitDetails GetLatestCommitDetails(string path) => GetCommitDetails(path, "HEAD");

        /// <summary>
        /// Safe when there is a last commit, no merge is under way, and no remote branch holds it yet.
        /// </summary>
        public bool IsSafeToAmendLastCommit(string path)
        {
            if (string.IsNullOrEmpty(GetCurrentRevision(path)) || IsMergeInProgress(path)) return false;
            // Empty output means no remote-tracking branch, as last fetched, contains HEAD. A
            // failed command gives null and so false.
            var remotesHolding = GitOutput(path, "branch", "-r", "--contains", "HEAD");
            return remotesHolding != null && remotesHolding.Trim().Length == 0;
        }

        public IRepoProcess GetCommitMessageFromShaProcess(string path, string sha)
        {
            // %B is the raw message with subject and body. The process is returned unstarted.
            return GitProcess(path, "log", new[] { "-1", "--format=%B", sha });
        }

        public IEnumerable<LogRow> GetParentCommitDetails(string path) => GetParentCommitDetails(path, "HEAD");

        public IEnumerable<LogRow> GetParentCommitDetails(string path, string commit)
        {
            // "^@" names every parent of the commit, and --no-walk=unsorted shows just those
            // commits in parent order. A root commit gives an empty list.
            var output = GitOutput(path, "log", "--no-walk=unsorted", LogFormatLine, "--date=iso", (commit ?? "HEAD") + "^@", "--");
            return (output ?? string.Empty).ToArrayOfLines().Select(ParseLogLine).Where(r => r != null).ToList();
        }

        public LogRow ParseLogLine(string line, Dictionary<string, List<LogLabel>> labelsDict)
        {
            var row = ParseLogLine(line);
            // Labels are attached only when the dictionary holds an entry for the row's commit, so
            // a null dictionary simply leaves the row unlabelled.
            if (row != null && labelsDict != null && labelsDict.TryGetValue(row.CommitSHA, out var labels))
                row.Labels = labels.ToArray();
            return row;
        }

        /// <summary>
        /// Labels of every ref, like the library path: local branches, tags (at the commit they tag), remote
        /// branches when remotes are asked for, and other refs under their full name.
        /// </summary>
        public virtual IEnumerable<LogLabel> GetAllCommitLabels(string path, LogOptions opts)
        {
            var labels = new List<LogLabel>();
            // %(*objectname) is the commit an annotated tag points to. It is empty for lightweight
            // tags and for other refs.
            var output = GitOutput(path, "for-each-ref", "--format=%(refname)\x1E%(objectname)\x1E%(*objectname)\x1E%(symref)");
            foreach (var line in (output ?? string.Empty).ToArrayOfLines())
            {
                var parts = line.Split('\x1E');
                // Lines without exactly four fields are skipped.
                if (parts.Length != 4) continue;
                string name = parts[0], target = parts[1];
                var type = LabelType.Other;
                if (name.StartsWith(refsHeadsConstant))
                {
                    name = name.Substring(refsHeadsConstant.Length);
                    type = LabelType.Branch;
                }
                else if (name.StartsWith(refsTagsConstant))
                {
                    name = name.Substring(refsTagsConstant.Length);
                    type = LabelType.Tag;
                    // An annotated tag is placed at the commit it tags rather than at the tag
                    // object. A lightweight tag keeps its object name.
                    if (!string.IsNullOrEmpty(parts[2])) target = parts[2];
                }
                else if (name.StartsWith("refs/remotes/") && opts.HasFlag(LogOptions.IncludeRemotes))
                {
                    name = name.Substring("refs/remotes/".Length);
                    type = LabelType.RemoteBranch;
                }
                labels.Add(new LogLabel(name, type, target, target));
            }
            // Sorted by label text, so branches, tags and other refs are mixed in name order.
            return labels.OrderBy(l => l.Label);
        }

        public Dictionary<string, List<LogLabel>> GetLabelsByRevision(string path, bool includeClosedBranches, bool includeMultipleHeads, string bundleFile = null)
        {
            var result = new Dictionary<string, List<LogLabel>>();
            // Remotes are always included here. Labels are grouped by commit id, so a commit with
            // a branch and a tag gets both in one list.
            foreach (var label in GetAllCommitLabels(path, LogOptions.IncludeRemotes))
            {
                if (label.CommitSHA == null) continue;
                if (!result.TryGetValue(label.CommitSHA, out var list)) result[label.CommitSHA] = list = new List<LogLabel>();
                list.Add(label);
            }
            return result;
        }

        private static FileStatus NameStatus(string letter)
        {
            // Only the first letter counts, so "R100" or "C075" with a similarity score still maps
            // to Renamed or Copied. An empty token maps to Modified.
            switch (letter.Length > 0 ? letter[0] : ' ')
            {
                case 'A': return FileStatus.Added;
                case 'D': return FileStatus.Deleted;
                case 'R': return FileStatus.Renamed;
                case 'C': return FileStatus.Copied;
                case 'U': return FileStatus.MergeConflicted;
                default: return FileStatus.Modified;
            }
        }

        /// <summary>
        /// Parses "--name-status -z" output: a status letter, then one path, or the old and new path of a
        /// rename or copy.
        /// </summary>
        private List<FileStatusRecord> ParseNameStatus(string path, string output)
        {
            var records = new List<FileStatusRecord>();
            if (output == null) return records;
            // For example, "M\0src/a.cs\0R100\0old.cs\0new.cs\0" gives a Modified record for
            // src/a.cs and a Renamed record for new.cs with old.cs as its previous name.
            var parts = output.Split('\0');
            // The loop bound ensures at least one path field follows each status token.
            for (int i = 0; i + 1 < parts.Length; i++)
            {
                // Tokens that do not start with a letter, after newlines are trimmed, are skipped,
                // which resyncs the loop on unexpected fields.
                var letter = parts[i].Trim('\n');
                if (letter.Length == 0 || !char.IsLetter(letter[0])) continue;
                var status = NameStatus(letter);
                // A rename or copy uses two path fields, old then new. When only one is left, it
                // is read as a single-path entry.
                if ((status == FileStatus.Renamed || status == FileStatus.Copied) && i + 2 < parts.Length)
                {
                    records.Add(MakeRecord(path, parts[i + 2], status, parts[i + 1]));
                    i += 2;
                }
                else
                {
                    records.Add(MakeRecord(path, parts[i + 1], status));
                    i += 1;
                }
            }
            return records;
        }

        public IEnumerable<FileStatusRecord> GetCommitFileChanges(string path, string commit)
        {
            // --root lists every file of a first commit as added. -m with --first-parent compares
            // a merge with its first parent only, and -M detects renames.
            return ParseNameStatus(path, GitOutput(path, "diff-tree", "--no-commit-id", "-r", "--root", "-m", "--first-parent", "-M", "--name-status", "-z", commit));
        }

        public IEnumerable<FileStatusRecord> GetCommitFileChanges(string path, string commit, string bundleFile) => GetCommitFileChanges(path, commit);

        public IEnumerable<FileStatusRecord> GetCommitRangeFileChanges(string path, string commitFrom, string commitTo)
        {
            // The trailing "--" marks the two arguments as revisions, not paths.
            return ParseNameStatus(path, GitOutput(path, "diff", "-M", "--name-status", "-z", commitFrom, commitTo, "--"));
        }

        public IEnumerable<FileStatusRecord> GetCommitRangeFileChanges(string path, string commitFrom, string commitTo, string bundleFile)
            => GetCommitRangeFileChanges(path, commitFrom, commitTo);

        public IEnumerable<FileStatusRecord> GetMergeCommitFileChanges(string path, string commit, string[] parents)
        {
            // Without parents this is the same as the commit's own change list. Otherwise the
            // first parent is compared with the commit and any other parents are ignored.
            if (parents == null || parents.Length == 0) return GetCommitFileChanges(path, commit);
            return GetCommitRangeFileChanges(path, parents[0], commit);
        }

        public IEnumerable<FileStatusRecord> GetMergeCommitFileChanges(string path, string commit, string bundleFile) => GetCommitFileChanges(path, commit);

        public IRepoProcess GetIncomingProcess(string path, string remote, string bundleFile = null)
        {
            // HEAD..@{upstream} lists commits on the upstream that HEAD lacks. A branch without an
            // upstream makes git fail when the process runs.
            return GitProcess(path, "log", new[] { LogFormatLine, "--date=iso", "HEAD..@{upstream}", "--" });
        }

        public IRepoProcess GetOutgoingProcess(string path, string remote)
        {
            // The reverse range lists local commits the upstream lacks.
            return GitProcess(path, "log", new[] { LogFormatLine, "--date=iso", "@{upstream}..HEAD", "--" });
        }

        /// <summary>
        /// Commits of HEAD that no remote branch holds.
        /// </summary>
        public int GetOutgoingChangesCount(string fullPath, string sourceOriginal)
        {
            // Counts commits reachable from HEAD but not from any remote-tracking ref. A failed
            // command or bad output gives 0.
            int.TryParse(GitOutput(fullPath, "rev-list", "--count", "HEAD", "--not", "--remotes")?.Trim(), out var count);
            return count;
        }

        public int GetOutgoingChangesCount(string path, string remotepath, bool currentBranchOnly)
        {
            // The current-branch form needs an upstream, otherwise git fails and the count is 0.
            // The other form counts commits on any local branch that no remote ref holds.
            var output = currentBranchOnly
                ? GitOutput(path, "rev-list", "--count", "@{upstream}..HEAD")
                : GitOutput(path, "rev-list", "--count", "--branches", "--not", "--remotes");
            int.TryParse(output?.Trim(), out var count);
            return count;
        }

        #endregion

        #region Stashes and submodules

        public virtual IEnumerable<Stash> ListStashes(string path)
        {
            var stashes = new List<Stash>();
            // %gd is the selector such as "stash@{0}", %ci the date and %gs the reflog subject.
            var output = GitOutput(path, "stash", "list", "--format=%gd\x1E%ci\x1E%gs");
            foreach (var line in (output ?? string.Empty).ToArrayOfLines())
            {
                var parts = line.Split('\x1E');
                if (parts.Length != 3) continue;
                DateTime.TryParse(parts[1], out var date);
                // The date is printed again with DateTime.ToString in the current culture. An
                // unparsable date shows DateTime's default value.
                stashes.Add(new Stash { Name = parts[0], Date = date.ToString(), Description = parts[2] });
            }
            return stashes;
        }

        public IRepoProcess GetStashDiffProcess(string path, string stashName)
        {
            // Shows the stash as a patch against the commit it was made on, with renames detected
            // and colour and external tools turned off.
            return GitProcess(path, "stash", new[] { "show", "-p", "-M", "--no-color", "--no-ext-diff", stashName });
        }

        public IRepoProcess GetStashFileDiffProcess(string path, string name, List<string> files)
        {
            // name^1 is the stash's first parent, the commit it was made on, so this diffs that
            // commit against the stash. The file list is given to the factory separately.
            var args = CreateProcessArguments(GetDefaultExeArgs(path, "diff"), "--no-color", "--no-ext-diff", "-M", name + "^1", name, "--");
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, files, CustomEnvironment, nameof(GetStashFileDiffProcess));
        }

        /// <summary>
        /// Reads the file headers of a stash's patch: one record per "diff --git" with its new, deleted or
        /// renamed state.
        /// </summary>
        public IEnumerable<FileStatusRecord> GetStashFileChanges(string path, string stashName, IRepoProcess process)
        {
            var records = new List<FileStatusRecord>();
            // An unfinished process is run here. If it has already run, its output is reused. A
            // failed process gives an empty list.
            if (!process.Finished) process.Run();
            if (!process.Success) return records;
            FileStatusRecord current = null;
            string renameFrom = null;
            foreach (var line in process.Output.ToArrayOfLines())
            {
                // A new record starts at each file header and is named by its b/ path, so a
                // renamed file carries its new name.
                var header = Regex.Match(line, "^diff --git a/(.*) b/(.*)$");
                if (header.Success)
                {
                    current = MakeRecord(path, header.Groups[2].Value, FileStatus.Modified);
                    records.Add(current);
                    renameFrom = null;
                }
                else if (current == null || line.StartsWith("@@")) continue;
                else if (line.StartsWith("new file mode")) current.Status = FileStatus.Added;
                else if (line.StartsWith("deleted file mode")) current.Status = FileStatus.Deleted;
                else if (line.StartsWith("rename from ")) renameFrom = line.Substring("rename from ".Length);
                else if (line.StartsWith("rename to ") && renameFrom != null)
                {
                    current.Status = FileStatus.Renamed;
                    current.PreviousFilename = renameFrom;
                }
            }
            return records;
        }

        public virtual List<SubmoduleRecord> ListSubmodules(string path)
        {
            var records = new List<SubmoduleRecord>();
            // A repository without a .gitmodules file has no submodules, and no git process runs.
            if (!FileHelper.FileExists(FileHelper.CombinePath(path, GitModulesFileName))) return records;
            // config -f reads .gitmodules directly, and only keys ending in .path or .url are
            // listed.
            var config = GitOutput(path, "config", "-f", GitModulesFileName, "--get-regexp", @"^submodule\..*\.(path|url)$") ?? string.Empty;
            var names = new Dictionary<string, SubmoduleRecord>();
            foreach (var line in config.ToArrayOfLines())
            {
                var match = Regex.Match(line, @"^submodule\.(.*)\.(path|url) (.*)$");
                if (!match.Success) continue;
                if (!names.TryGetValue(match.Groups[1].Value, out var record))
                    names[match.Groups[1].Value] = record = new SubmoduleRecord { branch = match.Groups[1].Value, repoType = RepoType.Git };
                if (match.Groups[2].Value == "path") record.localPath = match.Groups[3].Value;
                else record.sourceLocal = record.sourceOriginal = match.Groups[3].Value;
            }
            // Status lines look like "+<sha> <path> (<describe>)". The first character is ' ',
            // '+', '-' or 'U', and the record is matched by path.
            var status = GitOutput(path, GitCommandSubmodule, "status") ?? string.Empty;
            foreach (var line in status.ToArrayOfLines())
            {
                var match = Regex.Match(line, @"^[ +\-U]([0-9a-f]+) (\S+)");
                if (!match.Success) continue;
                var record = names.Values.FirstOrDefault(r => r.localPath == match.Groups[2].Value);
                // Only submodules that appear in both .gitmodules and the status output are
                // returned, in the order the status lists them.
                if (record == null) continue;
                record.commit = match.Groups[1].Value;
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Runs the full listing, with its two git processes, just to test for at least one entry.
        /// </summary>
        public bool HasSubmodules(string path) => ListSubmodules(path).Count > 0;

        public Task<IEnumerable<SubmoduleRecord>> ListSubmodulesWithUncommittedChanges(string path)
        {
            // Runs a separate status in each submodule folder on the thread pool.
            return Task.Run(() => (IEnumerable<SubmoduleRecord>)ListSubmodules(path)
                .Where(s => !IsClean(FileHelper.CombinePath(path, s.localPath))).ToList());
        }

        public Task<IEnumerable<SubmoduleRecord>> ListSubmodulesWithUnpushedChanges(string path)
        {
            // Counts, for each submodule, the commits of its HEAD that no remote ref holds. A
            // failed count gives 0 and leaves the submodule out.
            return Task.Run(() => (IEnumerable<SubmoduleRecord>)ListSubmodules(path)
                .Where(s => GetOutgoingChangesCount(FileHelper.CombinePath(path, s.localPath), s.sourceOriginal) > 0).ToList());
        }

        #endregion

        #region Diffs

        private List<string> DiffArgs(string path, string cmd, DiffOptions opts, int context)
        {
            var args = GetDefaultExeArgs(path, cmd);
            // A negative context is clamped to 0. --no-ext-diff keeps any configured external diff
            // tool from replacing the patch text the callers parse.
            args.AddRange(new[] { "--no-color", "--no-ext-diff", "-M", $"-U{Math.Max(0, context)}" });
            if (opts.HasFlag(DiffOptions.IgnoreWhitespace)) args.Add("-w");
            return args;
        }

        public IRepoProcess GetFileDiffAgainstBaseProcess(string path, IEnumerable<string> files, DiffOptions opts, int context)
        {
            return GetFileDiffAgainstBaseProcess(path, files, null, opts, context);
        }

        /// <summary>
        /// The content part of the options picks the sides: work tree against the index, the index against
        /// the base, or the work tree against the base (HEAD unless a base revision is given).
        /// </summary>
        public IRepoProcess GetFileDiffAgainstBaseProcess(string path, IEnumerable<string> files, string baseRevision, DiffOptions opts, int context)
        {
            var args = DiffArgs(path, "diff", opts, context);
            // Only the content bits of the options pick the sides. Other flags, such as
            // IgnoreWhitespace, are handled in DiffArgs.
            switch (opts & DiffOptions.DiffContentMask)
            {
                // Plain "git diff" compares the work tree with the index, and a base revision is
                // ignored here.
                case DiffOptions.DiffTreeAgainstIndex:
                    break;
                case DiffOptions.DiffIndexAgainstRepo:
                    // --cached compares the index with HEAD, or with the given base revision.
                    args.Add("--cached");
                    if (!string.IsNullOrEmpty(baseRevision)) args.Add(baseRevision);
                    break;
                default:
                    // Any other content choice compares the work tree with HEAD or the base
                    // revision.
                    args.Add(string.IsNullOrEmpty(baseRevision) ? "HEAD" : baseRevision);
                    break;
            }
            // "--" ends the revisions, and the file list passed to the factory limits the diff to
            // those paths.
            args.Add("--");
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, files, CustomEnvironment, nameof(GetFileDiffAgainstBaseProcess));
        }

        public IRepoProcess GetCommitFileDiffProcess(string path, string commit, List<string> filesToDiff, DiffOptions opts, int contextLevel, string hgBundle = null)
        {
            var args = DiffArgs(path, "diff-tree", opts, contextLevel);
            // -p asks diff-tree for a patch, and -r recurses into folders. --root and -m
            // --first-parent work as in GetCommitFileChanges, so a merge shows its changes against
            // the first parent.
            args.AddRange(new[] { "-p", "-r", "--root", "-m", "--first-parent", commit, "--" });
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, filesToDiff, CustomEnvironment, nameof(GetCommitFileDiffProcess));
        }

        public IRepoProcess GetCommitRangeFileDiffProcess(string path, string commitFrom, string commitTo, List<string> filesToDiff, DiffOptions opts, int contextLevel, string hgBundle = null)
        {
            var args = DiffArgs(path, "diff", opts, contextLevel);
            // Diffs the two commits directly, with renames detected, whatever lies between them.
            args.AddRange(new[] { commitFrom, commitTo, "--" });
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, filesToDiff, CustomEnvironment, nameof(GetCommitRangeFileDiffProcess));
        }

        #endregion
    }
}
