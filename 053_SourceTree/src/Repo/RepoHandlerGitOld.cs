/*
 * Builds and runs git command-line processes for one repository: listing and deleting branches,
 * pushing, resolving conflicts, checking ignore rules, and reading the repository's local config
 * through LibGit2Sharp. Most methods get their executable, environment and argument prefix from
 * the base class (ExePath, CustomEnvironment, GetDefaultExeArgs or GetDefaultGitArgs) and create
 * processes through RepoProcessFactory. Methods named Get...Process(es) return processes that have
 * not been run, so the caller runs them in list order. The other methods run their processes at
 * once and parse the output. Commands that reach a remote call ConfigureSshAskPass on the process
 * before returning or running it. Checkout and push add extra config arguments when the repository
 * is set up for Git LFS. Tool and location choices are kept as application settings through
 * ConfigurationManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using WeeGems.Require;
using LibGit2Sharp;
using Microsoft.Extensions.Logging;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.Web;
using Strings = SourceTree.Localisation.Messages;

namespace SourceTree.Repo
{
    public partial class RepoHandlerGitOld : RepoHandlerBase, IRepoHandler, ICoreSupport, IInitSupport, IFetchSupport, ICommitSupport, IPullSupport, IPushSupport, ICloneSupport, IMergeSupport, ILogSupport, ITagSupport, IStashSupport, IBranchSupport, IDiffSupport, IStatusSupport, IUpdateSupport, IGraftSupport, IFileInteractionSupport, IArchiveSupport, ISearchSupport, IStripSupport, IMoveSupport, ICherryPickSupport, ILargeFileSupport, ISubmoduleSupport, IFlowSupport, IConfigurationSupport, IExtensionSupport, IPatchSupport, ISubtreeSupport, IRebaseSupport, ISvnSupport, IExternalDiffSupport, ITerminalSupport, IIgnoreSupport
    {
        private readonly char[] ArgumentSeparator = new[] { ' ' };
        private IEnumerable<string> _verboseCommandAllowlist;
        public const string GitDetachedHeadText = "(no branch)";

        public const string GitConfigUserName = "user.name";
        public const string GitConfigEmail = "user.email";
        public const string GitPushBranchDefault = "push.default";
        private const string GitCommandLog = "log";
        private const string GitCommandSubmodule = "submodule";
        private const string GitCommandRemove = "rm";
        private const string GitCommandConfig = "config";
        private const string GitCommandAdd = "add";

        public const string GitModulesFileName = ".gitmodules";
        private const string GitArgumentDateFormat = "--date=iso";
        /// <summary>
        /// Matches a dotted major.minor.patch version, with an optional pre-release part after '.'
        /// or '-' and optional build metadata after '+'. Numeric parts may not have leading zeros.
        /// For example, "1.2.3-beta.2+build.5" gives groups 1, 2, 3, "beta.2" and "build.5", while
        /// "01.2.3" does not match.
        /// </summary>
        private readonly Regex VersionPattern = new Regex(@"^(0|[1-9]\d*)\.(0|[1-9]\d*)\.(0|[1-9]\d*)(?:[\.-]((?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*)(?:\.(?:0|[1-9]\d*|\d*[a-zA-Z-][0-9a-zA-Z-]*))*))?(?:\+([0-9a-zA-Z-]+(?:\.[0-9a-zA-Z-]+)*))?$");

        public RepoHandlerGitOld(IDvcs dvcs,
            IInteractionsManager interactionsManager,
            IWebManager webManager,
            IDispatcher dispatcher,
            IConfigurationManager configurationManager,
            IRepoProcessFactory repoProcessFactory,
            IFailureHandler failureHandler,
            IApplicationManager applicationManager,
            INotificationsManager notificationsManager,
            IDownloadManager downloadManager,
            IEnumerable<IDvcsExtension> extensions,
            ISecretManager secretManager,
            IDvcsFlagNotificationsManager dvcsFlagNotificationsManager)
            : base(dvcs, interactionsManager, webManager, configurationManager, repoProcessFactory, failureHandler, applicationManager, notificationsManager, downloadManager, extensions, secretManager, dvcsFlagNotificationsManager)
        {
        }

        /// <summary>
        /// The cast throws InvalidCastException if the current VersionConfiguration does not
        /// implement IGitVersionConfiguration.
        /// </summary>
        public IGitVersionConfiguration GitConfiguration => (IGitVersionConfiguration)Configuration.VersionConfiguration;

        private const string refsHeadsConstant = "refs/heads/";
        private const string refsTagsConstant = "refs/tags/";

        //Search 
        private const string SearchArgsCaseInsensitive = "-i";
        // NOTE: Using ASCII Record Separator (\x1E) instead of | to avoid conflicts with commit subjects/messages containing pipes
        private const string SearchArgsFormatLine = "--format=%H\x1E%h\x1E%P\x1E%ci\x1E%cn <%ce>\x1E%an <%ae>\x1E%d\x1E%s";
        private const string GitParamDateIso = "--date=iso";
        private const string SearchArgsAllRefs = "--all";
        private const string SearchArgsFullHistory = "--full-history"; //makes range usages work

        /// <summary>
        /// Runs "git branch -r" straight away and returns one trimmed entry per output line, in
        /// "remote/branch" form. A symbolic line keeps only its own name: "  origin/HEAD -&gt;
        /// origin/master" becomes "origin/HEAD", so the HEAD entry is still in the result.
        /// </summary>
        public virtual IEnumerable<string> GetRemoteBranches(string path)
        {
            //git branch -r
            var args = GetDefaultExeArgs(path, "branch");
            args.Add("-r"); //remote flag
            IRepoProcess remoteBranchesProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetRemoteBranches));
            remoteBranchesProcess.Run();

            string[] output = remoteBranchesProcess.Output.ToArrayOfLines();
            List<string> linesWithoutHEAD = new List<string>();
            foreach (string s in output)
            {
                string cleanBranchName = s;
                // For "  origin/HEAD -> origin/master", IndexOf returns the position of the space
                // before the arrow. The Substring then cuts at that point and drops the target.
                int index = cleanBranchName.IndexOf(" -> ", StringComparison.InvariantCulture); //I'm assuming there's a space after HEAD. there always should be 2 spaces. we can be less sloppy if theres a better way to remove the "-> master" part
                if (index != -1)
                {
                    cleanBranchName = s.Substring(0, index); //index already has a space
                }
                // Trim removes the two leading spaces that git prints before each remote branch
                // name.
                linesWithoutHEAD.Add(cleanBranchName.Trim());
            }

            //returns a list in the form of "remotename/brancname"   .. so "origin/master", "me/foobar"
            return linesWithoutHEAD;
        }

        /// <summary>
        /// Asks the remote at url which branch its HEAD points to, using "git ls-remote --symref
        /// url HEAD". It returns the branch name without refs/heads/. It returns an empty string
        /// when the command fails, prints nothing, or its first line does not have the expected
        /// shape.
        /// </summary>
        public string GetDefaultBranch(string url)
        {
            // No local repository is needed, so the temp directory serves as the working
            // directory.
            string path = Path.GetTempPath();
            List<string> args = GetDefaultExeArgs(path, "ls-remote");
            bool verbose = false;
            // If the default arguments include -v, it is taken out here and added again after the
            // url and "HEAD", so it follows the positional arguments.
            if (args.Contains("-v"))
            {
                args.Remove("-v");
                verbose = true;
            }
            args.Add("--symref");
            args.Add(url);
            args.Add("HEAD");
            if (verbose)
            {
                args.Add("-v");
            }

            var symRefDefaultProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetDefaultBranch));
            // ls-remote contacts the remote, so the SSH password prompt helper is set up before
            // Run.
            ConfigureSshAskPass(path, url, symRefDefaultProcess);
            symRefDefaultProcess.Run();

            try
            {
                if (symRefDefaultProcess.Success && !string.IsNullOrWhiteSpace(symRefDefaultProcess.Output))
                {
                    // The first line looks like "ref: refs/heads/main\tHEAD". Splitting on ' ' and
                    // taking index 1 gives "refs/heads/main\tHEAD", and splitting on '\t' and
                    // taking index 0 gives "refs/heads/main". The regex group then yields "main".
                    // A shorter line throws IndexOutOfRangeException, which the catch below logs.
                    string refHead = symRefDefaultProcess.Output.ToArrayOfLines()[0].Split(' ')[1].Split('\t')[0];
                    MatchCollection matches = Regex.Matches(refHead, "refs/heads/(.*)", RegexOptions.Compiled);
                    if (matches.Count > 0 && matches[0].Groups.Count == 2)
                    {
                        string branchName = matches[0].Groups[1].Value;
                        return branchName.Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError($"Unable to extract branch name from {symRefDefaultProcess.Output}. \nException: {ex}");
            }
            // This is reached on failure, on output that does not parse, and on a HEAD that does
            // not point under refs/heads/.
            return "";
        }

        /// <summary>
        /// Lists the branch names on a remote given only its url, through "git ls-remote --heads".
        /// Each output line is a hash, whitespace, then "refs/heads/&lt;name&gt;". The part after
        /// refs/heads/ is collected, and lines that do not match are skipped. An unreachable remote
        /// gives an empty list because there is no matching output.
        /// </summary>
        public IEnumerable<string> GetRemoteBranchesForUrl(string url)
        {
            //git ls-remote --heads URL
            string path = Path.GetTempPath();
            var args = GetDefaultExeArgs(path, "ls-remote");
            bool verbose = false;
            if (args.Contains("-v")) //-v isn't valid but it seems to be passed
            {
                args.Remove("-v");
                verbose = true;
            }
            args.Add("--heads");
            args.Add(url);
            if (verbose)
            {
                args.Add("-v");
            }

            //run with TEMP path as path since the "url" doesn't need to be local and this command should be able to get away with it
            IRepoProcess remoteBranchesProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetRemoteBranchesForUrl));
            ConfigureSshAskPass(path, url, remoteBranchesProcess);
            remoteBranchesProcess.Run();

            string[] output = remoteBranchesProcess.Output.ToArrayOfLines();
            List<string> foundBranches = new List<string>();
            foreach (string s in output)
            {
                //d2c57558c3d7e2a8513d7acd32855970539d136a	refs/heads/develop
                MatchCollection matches = Regex.Matches(s, @"\w+\s+" + refsHeadsConstant + "(.*)", RegexOptions.Compiled);
                // For "d2c5…\trefs/heads/feature/x" the group captures "feature/x". Names that
                // contain slashes are kept whole because ".*" runs to the end of the line.
                if (matches.Count > 0 && matches[0].Groups.Count == 2)
                {
                    try
                    {
                        string branchName = matches[0].Groups[1].Value;
                        foundBranches.Add(branchName.Trim());
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError($"Unable to extract branch name from {s}. \nException: {ex}");
                    }
                }
            }
            return foundBranches;

        }

        /// <summary>
        /// Returns two processes that have not been run: "git checkout -b localBranch
        /// --track|--no-track remoteBranch", then the submodule update/init process from
        /// GetSubmoduleUpdateInitProcess. The checkout is first in the list, so it must run before
        /// the submodule step.
        /// </summary>
        public IEnumerable<IRepoProcess> GetCheckoutBranchProcesses(string path, string remoteBranch, string localBranch, bool track)
        {
            // If either name fails DvcsHelper.IsLegalName, the caller gets a single invalid
            // process that carries the message, in place of the checkout and submodule pair.
            if (!DvcsHelper.IsLegalName(remoteBranch) || !DvcsHelper.IsLegalName(localBranch))
            {
                return new List<IRepoProcess> { RepoProcessFactory.CreateInvalidProcess(string.Format(Strings.InvalidRefNameMsg, "local or remote branch name")) };
            }

            // Stays null unless the repository is configured for Git LFS; in that case
            // GetDefaultGitArgs receives the extra LFS config arguments.
            List<string> gitLfsArgs = null;
            if (IsConfiguredForGitLfs(path))
            {
                gitLfsArgs = GetConfigForGitLfsRemoteCommands();
            }
            var args = GetDefaultGitArgs(path, "checkout", gitLfsArgs);
            args.Add("-b"); //create
            args.Add(localBranch);

            if (track) args.Add("--track");
            else args.Add("--no-track");

            args.Add(remoteBranch);

            IList<IRepoProcess> repoProcesses = new List<IRepoProcess>();
            repoProcesses.Add(RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetCheckoutBranchProcesses)));
            repoProcesses.Add(GetSubmoduleUpdateInitProcess(path));
            return repoProcesses;
        }

        /// <summary>
        /// Returns processes that have not been run. The first is one "git branch -d|-D -r" over
        /// all names, which removes the local remote-tracking refs. It is followed by one "git push
        /// remote :refs/heads/branch" per name, which deletes the branch on the server. Names must
        /// be in "remote/branch" form.
        /// </summary>
        public IEnumerable<IRepoProcess> GetDeleteRemoteBranchesProcesses(string path, IEnumerable<string> branches,
            bool forceDelete)
        {
            var args = GetDefaultExeArgs(path, "branch");
            if (forceDelete)
                args.Add("-D"); //force delete
            else
                args.Add("-d"); //just delete

            // -r makes -d or -D act on remote-tracking refs such as "origin/feature" and not on
            // local branches.
            args.Add("-r");
            args.AddRange(branches); //just branch names

            List<IRepoProcess> processes = new List<IRepoProcess>();
            processes.Add(RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetDeleteRemoteBranchesProcesses)));

            //now git push (also need to delete on server). There might be a better way to delete on server...
            foreach (string branchName in branches)
            {
                List<string> gitLfsArgs = null;
                if (IsConfiguredForGitLfs(path))
                {
                    gitLfsArgs = GetConfigForGitLfsRemoteCommands();
                }
                args = GetDefaultGitArgs(path, "push", gitLfsArgs);

                // Only the first segment is the remote: "origin/feature/x" gives remote "origin"
                // and branch "refs/heads/feature/x", so the push argument is
                // ":refs/heads/feature/x".
                string[] remoteAndName = branchName.Split('/');
                // A name without a slash still takes part in the local "branch -r" delete above,
                // but gets no push process.
                if (remoteAndName.Length < 2)
                {
                    Logger.LogDebug("Error: Delete remote branch doesn't understand {0}, can't push", branchName);
                    continue;
                }

                string actualremote = remoteAndName[0];
                string actualBranch = string.Join("/", remoteAndName, 1, remoteAndName.Length - 1);
                actualBranch = refsHeadsConstant + actualBranch;

                args.Add(actualremote);
                //need the : in front, otherwise it will push 'remotename/branchname', but what we want is the remote branch 'branchname' to be deleted
                args.Add($":{actualBranch}");

                //pushing is a network operation and might need an sshaskpass?
                IRepoProcess gitProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetDeleteRemoteBranchesProcesses));
                // Here the remote name, not a url, is passed to ConfigureSshAskPass, because the
                // push targets a configured remote.
                ConfigureSshAskPass(path, actualremote, gitProcess);
                processes.Add(gitProcess);
            }

            return processes;
        }

        /// <summary>
        /// Reads one key from the repository's local-level config only, through LibGit2Sharp, with
        /// no git process involved. If the repository cannot be opened or read, the error is logged
        /// and the empty string is returned.
        /// </summary>
        public string GetConfigValue(string path, string name)
        {
            string retVal = "";
            try
            {
                using (LibGit2Sharp.Repository repository = new LibGit2Sharp.Repository(path))
                {
                    // When Get finds no entry, the null-conditional makes the result null, not the
                    // empty string.
                    retVal = repository.Config.Get<string>(name, ConfigurationLevel.Local)?.Value;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Failed to get repo config, falling back to git.exe");
            }
            return retVal;
        }

        /// <summary>
        /// Scans the repository's local git configuration for dangerous settings.
        /// </summary>
        public string GetDangerousConfigValue(string path)
        {
            // Keys where presence alone is dangerous
            var dangerousKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "core.fsmonitor",
                "core.sshCommand",
                "core.gitProxy",
                "core.hooksPath",
                "core.pager",
                "core.editor",
                "core.askPass",
                "credential.helper",
                "gpg.program",
                "gpg.ssh.program",
                "gpg.x509.program",
                "diff.external",
                "diff.textconv",
                "diff.command",
                "protocol.ext.allow"
            };

            // Returns the first local config entry that matches one of the listed keys or key
            // patterns, formatted as "key = value". It returns an empty string when none match and
            // an "[Unverified configuration …]" text when the scan throws. Callers can therefore
            // treat any non-empty result as something that needs attention.
            try
            {
                using (var repository = new LibGit2Sharp.Repository(path))
                {
                    // LibGit2Sharp's enumerator yields each (key, value) pair, including every value of multi-valued keys.
                    foreach (ConfigurationEntry<string> entry in repository.Config)
                    {
                        // Only entries from the repository's own config file are checked; global
                        // and system settings are skipped.
                        if (entry.Level != ConfigurationLevel.Local)
                            continue;

                        string key = entry.Key;
                        string value = entry.Value;

                        // An empty value is skipped even for a listed key, so a key that is set
                        // but empty is not reported.
                        if (string.IsNullOrEmpty(value))
                            continue;

                        // Check always-dangerous keys (presence is enough)
                        if (dangerousKeys.Contains(key))
                            return $"{key} = {value}";

                        // Check alias.* - only the '!' prefix is dangerous (shell alias)
                        if (key.StartsWith("alias.", StringComparison.OrdinalIgnoreCase)
                            && value.TrimStart().StartsWith("!"))
                        {
                            return $"{key} = {value}";
                        }

                        // Check filter.*.clean / filter.*.smudge
                        if (key.StartsWith("filter.", StringComparison.OrdinalIgnoreCase)
                            && (key.EndsWith(".clean", StringComparison.OrdinalIgnoreCase)
                                || key.EndsWith(".smudge", StringComparison.OrdinalIgnoreCase)))
                        {
                            return $"{key} = {value}";
                        }

                        // Check remote.*.uploadpack / remote.*.receivepack
                        if (key.StartsWith("remote.", StringComparison.OrdinalIgnoreCase)
                            && (key.EndsWith(".uploadpack", StringComparison.OrdinalIgnoreCase)
                                || key.EndsWith(".receivepack", StringComparison.OrdinalIgnoreCase)))
                        {
                            return $"{key} = {value}";
                        }

                        // Check diff.*.textconv / diff.*.command
                        if (key.StartsWith("diff.", StringComparison.OrdinalIgnoreCase)
                            && (key.EndsWith(".textconv", StringComparison.OrdinalIgnoreCase)
                                || key.EndsWith(".command", StringComparison.OrdinalIgnoreCase)))
                        {
                            return $"{key} = {value}";
                        }

                        // Check merge.*.driver
                        if (key.StartsWith("merge.", StringComparison.OrdinalIgnoreCase)
                            && key.EndsWith(".driver", StringComparison.OrdinalIgnoreCase))
                        {
                            return $"{key} = {value}";
                        }

                        // Check mergetool.*.cmd / mergetool.*.path
                        if (key.StartsWith("mergetool.", StringComparison.OrdinalIgnoreCase)
                            && (key.EndsWith(".cmd", StringComparison.OrdinalIgnoreCase)
                                || key.EndsWith(".path", StringComparison.OrdinalIgnoreCase)))
                        {
                            return $"{key} = {value}";
                        }

                        // Check submodule.*.update — only shell-command form is dangerous ("!cmd")
                        if (key.StartsWith("submodule.", StringComparison.OrdinalIgnoreCase)
                            && key.EndsWith(".update", StringComparison.OrdinalIgnoreCase)
                            && value.TrimStart().StartsWith("!"))
                        {
                            return $"{key} = {value}";
                        }

                        // Check remote.*.url / remote.*.pushurl — only ext:: remote-helper form is dangerous
                        if ((key.StartsWith("remote.", StringComparison.OrdinalIgnoreCase)
                             && (key.EndsWith(".url", StringComparison.OrdinalIgnoreCase)
                                 || key.EndsWith(".pushurl", StringComparison.OrdinalIgnoreCase))
                             && value.TrimStart().StartsWith("ext::", StringComparison.OrdinalIgnoreCase))
                            || (key.StartsWith("url.", StringComparison.OrdinalIgnoreCase)
                                && (key.IndexOf("ext::", StringComparison.OrdinalIgnoreCase) >= 0
                                    || value.TrimStart().StartsWith("ext::", StringComparison.OrdinalIgnoreCase))))
                        {
                            return $"{key} = {value}";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure text is returned as well as logged, so a scan error still produces a
                // non-empty result, just as a match does.
                Logger.LogError(ex, "Failed to scan repo config for dangerous keys");
                // Conservative result: any parsing/scanning error requires user confirmation
                return $"[Unverified configuration - scanning error: {ex.Message}]";
            }

            // An empty string is returned only after every local entry has been checked without a
            // match.
            return string.Empty;
        }

        /// <summary>
        /// Builds "git push -v [-f] remote [branch]" without running it. The branch name is
        /// validated only when one is given. The commit parameter is not used in building the
        /// arguments.
        /// </summary>
        public IRepoProcess GetPushProcess(string path, string remote, string branch = null, string commit = null, bool force = false)
        {
            // A null or empty branch skips validation, so only remote follows in the push
            // arguments.
            if (!String.IsNullOrEmpty(branch) && !DvcsHelper.IsLegalName(branch))
            {
                return RepoProcessFactory.CreateInvalidProcess(String.Format(Strings.InvalidRefNameMsg, "branch name"));
            }

            List<string> gitLfsArgs = null;
            if (IsConfiguredForGitLfs(path))
            {
                gitLfsArgs = GetConfigForGitLfsRemoteCommands();
            }
            var args = GetDefaultGitArgs(path, "push", gitLfsArgs);

            // The default arguments may already contain -v; this check keeps it to one -v.
            if (!args.Contains("-v"))
            {
                args.Add("-v");
            }

            if (force) args.Add("-f");
            args.Add(remote);
            // The branch goes after the remote, so git treats it as the refspec to push.
            args.Add(branch);

            IRepoProcess pushProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetPushProcess));
            ConfigureSshAskPass(path, remote, pushProcess);
            return pushProcess;
        }

        /// <summary>
        /// Builds "git push --delete remote tag &lt;tag&gt;" without running it. The "tag" keyword
        /// makes git read the next argument as refs/tags/&lt;tag&gt;.
        /// </summary>
        public IRepoProcess GetRemoveTagFromRemoteProcess(string path, string remote, string tag)
        {
            List<string> gitLfsArgs = null;
            if (IsConfiguredForGitLfs(path))
            {
                gitLfsArgs = GetConfigForGitLfsRemoteCommands();
            }
            var args = GetDefaultGitArgs(path, "push", gitLfsArgs);

            //ref: http://stackoverflow.com/questions/5480258/how-to-delete-a-remote-tag-is-it-possible-in-git
            args.Add("--delete");
            // The remote name goes first so that --delete applies to the tag ref that follows.
            args.Add(remote);
            args.Add("tag");
            args.Add(tag);

            IRepoProcess pushProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetRemoveTagFromRemoteProcess));
            ConfigureSshAskPass(path, remote, pushProcess);

            return pushProcess;
        }

        /// <summary>
        /// Runs "git branch -vv" straight away and maps each local branch name to its ahead and
        /// behind counts relative to its upstream. Branches whose line has no ahead or behind part
        /// are left out, because the pattern needs a colon after the tracking name. A failed
        /// process gives an empty dictionary.
        /// </summary>
        public Dictionary<string, AheadBehind> GetBranchesWithCommitsAheadBehind(string path)
        {
            //git branch -vv
            //* this-stash-branch        b5c78d9 blah this is messed up commit message [origin/this-stash-branch: ahead 1]
            //  a
            //  ac
            //  master                                13e3f2d [origin/master: ahead 1]
            //  remotes/origin/HEAD                   -> origin/master
            //  remotes/origin/master                 013aae8 test
            //  remotes/origin/origin-tik-rebase-test 0d226dd (origin-tik-rebase-test(2015-08-28))testing a change for remote rebasei think
            //  remotes/origin/this-stash-branch      7ba4084 this is a bad commit message [behind 1]
            //  remotes/origin/tim-test-tag           b0821d9 (tag-test)two more commits to try rebase out

            //when you checkout a specific revsion (like a commit hash), we'll get this back.
            //* (detached from origin/custom_changes)        8c98b11 my test commit1
            //  custom_changes                                e282b8d Merge branch 'custom_changes' into custom_changes

            Logger.LogDebug("Start for [{0}]", path);
            var args = GetDefaultExeArgs(path, "branch");
            args.Add("-vv"); //verbose verbose

            // this command CAN take another arg but it would be a pattern to match only certain "refs" so we don't need that.
            IRepoProcess aheadBehindProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetBranchesWithCommitsAheadBehind));
            aheadBehindProcess.Run();
            var returnval = new Dictionary<string, AheadBehind>();

            if (aheadBehindProcess.Success)
            {
                // For "  master   13e3f2d [origin/master: ahead 2, behind 3]", group 1 is
                // "master", group 2 is "origin/master", group 4 is "2" and group 6 is "3". The '['
                // must follow the hash after a single whitespace character, so lines with other
                // text between the hash and the bracket do not match.
                const string patternAheadBehind = @"^[ *] (\S+)\s+[a-fA-F0-9]+\s\[(\S+):\s+(ahead (\d+)\s?)?(?:, )?(behind (\d+))?\]";

                string[] lines = aheadBehindProcess.Output.ToArrayOfLines();
                foreach (string l in lines)
                {
                    MatchCollection matches = Regex.Matches(l, patternAheadBehind, RegexOptions.Compiled);
                    // The groups are numbered: 3 and 4 are the optional "ahead N" part, and 5 and
                    // 6 are the optional "behind N" part. A missing part leaves its group empty,
                    // so the StartsWith checks below are false.
                    if (matches.Count > 0 && matches[0].Groups.Count > 3)
                    {
                        string branchname = matches[0].Groups[1].Value; //e.g. custom_changes
                        string tracking = matches[0].Groups[2].Value; //e.g. (HEAD detached|origin/custom_changes)
                        var ahead = new AheadBehind();
                        if (matches[0].Groups[3].Value.StartsWith("ahead"))
                        {
                            // If the text does not parse, TryParse sets Ahead to 0.
                            int.TryParse(matches[0].Groups[4].Value, out ahead.Ahead);
                        }

                        if (matches[0].Groups.Count > 5 && matches[0].Groups[5].Value.StartsWith("behind"))
                        {
                            int.TryParse(matches[0].Groups[6].Value, out ahead.Behind);
                        }

                        // Assigning through the indexer lets a later line with the same name
                        // replace an earlier one, where Add would throw.
                        returnval[branchname] = ahead;
                    }
                }
            }

            return returnval;
        }

        /// <summary>
        /// Builds "git branch -m oldName newName" without running it. Only the new name is checked
        /// with IsLegalName.
        /// </summary>
        public IRepoProcess GetRenameBranchProcess(string path, string oldName, string newName)
        {
            if (!DvcsHelper.IsLegalName(newName))
            {
                return RepoProcessFactory.CreateInvalidProcess(String.Format(Strings.InvalidRefNameMsg, "branch name"));
            }

            var args = GetDefaultExeArgs(path, "branch");
            args.Add("-m");
            args.Add(oldName);
            args.Add(newName);

            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetRenameBranchProcess));
        }

        /// <summary>
        /// Runs "git show -s &lt;tag&gt;" straight away, where -s drops the diff and leaves the tag
        /// and commit details.
        /// </summary>
        public string GetTagDetails(string path, string tag)
        {
            //show -s tag
            var args = GetDefaultExeArgs(path, "show");
            args.Add("-s");
            args.Add(tag);

            var gitRevParseProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetTagDetails));
            gitRevParseProcess.Run();

            if (gitRevParseProcess.Success) return gitRevParseProcess.Output;
            // On failure the caller gets stderr followed by a newline and then stdout, so anything
            // shown before the error is still included.
            return $"{gitRevParseProcess.ErrorOutput}\n{gitRevParseProcess.Output}";
        }

        public void MarkUnresolved(string path, IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                var args = GetDefaultExeArgs(path, "update-index");
                args.Add("--unresolve");
                args.Add(file);
                IRepoProcess unresolveProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(MarkUnresolved));
                unresolveProcess.Run();
            }
        }

        /// <summary>
        /// Runs, one after another, each process that AddProcesses builds for the files; their
        /// results are not checked.
        /// </summary>
        public void MarkResolved(string path, IEnumerable<string> files)
        {
            IEnumerable<IRepoProcess> processes = AddProcesses(path, files);
            foreach (IRepoProcess process in processes) process.Run();
        }

        /// <summary>
        /// The "mine" side is always the revision that is checked out now.
        /// </summary>
        public string GetResolveUsingMineSummaryText(string path)
        {
            return GetCurrentRevision(path);
        }

        /// <summary>
        /// Chooses which revision "theirs" refers to. During a merge it is the first parent listed
        /// in MERGE_HEAD. During a rebase it is GetRebaseSecondParent. Otherwise, or if reading or
        /// parsing MERGE_HEAD throws or yields no parents, it falls back to the current revision.
        /// </summary>
        public string GetResolveUsingTheirsSummaryText(string path)
        {
            if (IsMergeInProgress(path))
            {
                try
                {
                    // MERGE_HEAD sits in the repository's git directory; GitHelper resolves that
                    // path, so worktrees and submodules also work.
                    string mergeHeadContents = File.ReadAllText(GitHelper.GetGitDirFilePathForRepo(path, "MERGE_HEAD"));
                    List<string> mergeHeadParents = new List<string>();
                    ParseMergeHeadFileParents(mergeHeadContents, mergeHeadParents);
                    if (mergeHeadParents.Count > 0)
                    {
                        return mergeHeadParents[0];
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (IsRebaseInProgress(path))
            {
                // During a rebase, "theirs" is not the merged branch, so it is looked up
                // separately.
                return GetRebaseSecondParent(path);
            }
            return GetCurrentRevision(path);
        }

        /// <summary>
        /// Resolves conflicts by checking out the "ours" version of each file with "git checkout
        /// --ours -- files". SplitTaskIfRequired may split the file list over several processes.
        /// Files left unresolved are passed to MarkResolved only if the overall result is success.
        /// errorMessage collects stderr from every batch that failed.
        /// </summary>
        public bool ResolveUsingMine(string path, IEnumerable<string> files, out string errorMessage)
        {
            errorMessage = String.Empty;

            List<string> gitLfsArgs = null;
            if (IsConfiguredForGitLfs(path))
            {
                gitLfsArgs = GetConfigForGitLfsRemoteCommands();
            }
            var args = GetDefaultGitArgs(path, "checkout", gitLfsArgs);
            args.Add("--ours");
            args.Add("--");
            // The arguments end with "--", so every file name that SplitTaskIfRequired appends is
            // read as a path, even one that starts with '-'.
            IEnumerable<IRepoProcess> processes = SplitTaskIfRequired(path, args, ExePath, files, CustomEnvironment);
            var success = true;
            var removedFiles = new List<string>();
            foreach (IRepoProcess process in processes)
            {
                process.Run();
                // success is cumulative. A failed batch makes it false, and after that only the
                // remove-and-retry fallback below sets it again.
                success = (process.Success && success);
                if (!success)
                {
                    try
                    {
                        // When the chosen side deleted the file, checkout fails. In that case every
                        // file of the batch that has no "ours" version is removed with "git rm" so
                        // the deletion is what gets resolved. The error text is still appended
                        // either way.
                        var deletedFiles = process.Files.Where(f => process.ErrorOutput.Contains(string.Format("error: path '{0}' does not have our version", f))).ToList();
                        if (deletedFiles.Count > 0)
                        {
                            var extraArgs = GetDefaultExeArgs(path, GitCommandRemove);//remove command
                            extraArgs.AddRange(deletedFiles);
                            var removeProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, extraArgs, CustomEnvironment, nameof(ResolveUsingMine));
                            // git checks out none of the batch when one path fails, so the other
                            // files are checked out again; the removed ones are resolved already
                            // and are left out of MarkResolved.
                            removedFiles.AddRange(deletedFiles);
                            var otherFiles = process.Files.Except(deletedFiles).ToList();
                            success = removeProcess.Run() && (otherFiles.Count == 0 || RepoProcessFactory.CreateRepoProcess(ExePath, path, args, otherFiles, CustomEnvironment, nameof(ResolveUsingMine)).Run());
                        }
                    }
                    catch
                    {
                    }
                    // The error text is kept even when the fallback then succeeds, so errorMessage
                    // can be non-empty on a true return.
                    errorMessage += process.ErrorOutput;
                }
            }
            // Files removed with "git rm" are already resolved in the index, so they are left out
            // here.
            if (success) MarkResolved(path, files.Except(removedFiles));

            return success;
        }

        /// <summary>
        /// Mirrors ResolveUsingMine with "git checkout --theirs". It uses the same batching, the
        /// same "git rm" fallback, the same error collection, and the same rule of marking resolved
        /// only on success.
        /// </summary>
        public bool ResolveUsingTheirs(string path, IEnumerable<string> files, out string errorMessage)
        {
            errorMessage = String.Empty;

            List<string> gitLfsArgs = null;
            if (IsConfiguredForGitLfs(path))
            {
                gitLfsArgs = GetConfigForGitLfsRemoteCommands();
            }
            var args = GetDefaultGitArgs(path, "checkout", gitLfsArgs);
            args.Add("--theirs");
            args.Add("--");

            IEnumerable<IRepoProcess> processes = SplitTaskIfRequired(path, args, ExePath, files, CustomEnvironment);

            var success = true;
            var removedFiles = new List<string>();
            foreach (IRepoProcess process in processes)
            {
                process.Run();
                success = (process.Success && success);
                if (!success)
                {
                    try
                    {
                        // Same fallback as ResolveUsingMine, but for the files that the other
                        // side deleted.
                        var deletedFiles = process.Files.Where(f => process.ErrorOutput.Contains(string.Format("error: path '{0}' does not have their version", f))).ToList();
                        if (deletedFiles.Count > 0)
                        {
                            var extraArgs = GetDefaultExeArgs(path, GitCommandRemove);//remove command
                            extraArgs.AddRange(deletedFiles);
                            var removeProcess = RepoProcessFactory.CreateRepoProcess(ExePath, path, extraArgs, CustomEnvironment, nameof(ResolveUsingTheirs));
                            removedFiles.AddRange(deletedFiles);
                            var otherFiles = process.Files.Except(deletedFiles).ToList();
                            success = removeProcess.Run() && (otherFiles.Count == 0 || RepoProcessFactory.CreateRepoProcess(ExePath, path, args, otherFiles, CustomEnvironment, nameof(ResolveUsingTheirs)).Run());
                        }
                    }
                    catch
                    {
                    }
                    errorMessage += process.ErrorOutput;
                }
            }
            // Marks only the files that were checked out, since those removed with "git rm" are
            // already resolved.
            if (success) MarkResolved(path, files.Except(removedFiles));
            return success;
        }

        /// <summary>
        /// Redoes the automatic merge for the given files. First it restores their conflict entries
        /// with MarkUnresolved, then it runs "git merge-index -o -q git-merge-one-file" over them.
        /// The order matters: merge-index acts only on unmerged index entries, so skipping the
        /// unresolve step would leave nothing to merge.
        /// </summary>
        public void RestartMerge(string path, IEnumerable<string> files)
        {
            // The list is built once, so the sequence is enumerated only once although both steps
            // use it.
            var fileList = files.ToList();
            MarkUnresolved(path, fileList);

            // -o keeps merge-index going after a file fails to merge, so one failure does not stop
            // the rest of the list.
            var args = GetDefaultExeArgs(path, "merge-index");
            args.Add("-o");
            args.Add("-q");//shut up
            args.Add("git-merge-one-file");
            args.Add("--");//split the files list below
            IEnumerable<IRepoProcess> processes = SplitTaskIfRequired(path, args, ExePath, fileList, CustomEnvironment);
            foreach (IRepoProcess process in processes) process.Run();
        }

        /// <summary>
        /// Builds "git mergetool -y -- filename" for a single file without running it. -y skips
        /// git's prompt before launching the tool.
        /// </summary>
        public IRepoProcess GetVisualMergeProcess(string path, string filename)
        {
            var args = GetDefaultExeArgs(path, "mergetool");
            args.Add("-y");//shut up

            // With a custom tool, no --tool is passed, so git uses whatever merge tool its config
            // names.
            if (MergeTool != DiffMergeTool.Custom)
            {
                args.Add("--tool=sourcetree");//the sourcetree tool (which opens smerge)
            }

            args.Add("--");
            //this doesn't need to get split because only one file is visful at one time
            args.Add(filename);

            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, nameof(GetVisualMergeProcess));
        }

        /// <summary>
        /// Starts a shell prompt process in the given directory and returns it. It returns null
        /// when the configuration provides no ProcessStartInfo.
        /// </summary>
        public Process LaunchGitBashPrompt(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                // A blank path falls back to the current working directory of this process.
                path = Directory.GetCurrentDirectory();
            }
            var psi = Configuration.GetPromptProcessStartInfo(path);
            if (psi == null)
            {
                Logger.LogError("UNable to bash start process for '{0}'", path);
                return null;
            }
            return Process.Start(psi);
        }

        /// <inheritdoc />
        public bool IgnoreChangesToThisFilePath(string repoPath, string filePath)
        {
            // The checks are ordered from cheapest to most expensive: the ".lock" suffix test,
            // then the git-internal file check, then IsPathIgnored, which starts a git process.
            // For example, "index.lock" returns true without running git.
            if (filePath.EndsWith(".lock") || IgnoreChangesToDvcsFiles(repoPath, filePath) || IsPathIgnored(repoPath, filePath))
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public virtual bool IsPathIgnored(string repoPath, string filePath)
        {
            // check-ignore is given a path relative to the repository root, and the path goes in
            // as the process's file list, not as a fixed argument.
            string relativePath = FileHelper.GetRelativePath(repoPath, filePath);
            var command = GetDefaultExeArgs(repoPath, "check-ignore");
            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(ExePath, repoPath, command, relativePath.ObjectAsEnumerable(), CustomEnvironment, nameof(IsPathIgnored))
                .RunThis();

            // git check-ignore exits with 0 when the path is ignored and 1 when it is not, so only
            // a successful run with exit code 0 counts as ignored.
            return process.Success && process.ExitCode == 0;
        }

        /// <summary>
        /// Wraps the single pattern in a list and passes it to AddGlobalIgnores.
        /// </summary>
        public void AddGlobalIgnore(string filenameOrPattern)
        {
            AddGlobalIgnores(new List<string> { filenameOrPattern });
        }

        /// <summary>
        /// Wraps the single pattern in a list and passes it to AddIgnores for the repository at
        /// path.
        /// </summary>
        public void AddIgnore(string path, string filenameOrPattern)
        {
            AddIgnores(path, new List<string> { filenameOrPattern });
        }

        public const string GitAllowExtDiffSettingName = "GitAllowExtDiff";

        /// <summary>
        /// Stored as an int setting with -1 when unset; WhichOne below presents the same value as a
        /// ToolLocation.
        /// </summary>
        public int GitWhichOne
        {
            get { return ConfigurationManager.GetSettingValue<int>("GitWhichOne", -1); }
            set { ConfigurationManager.SetSettingValue<int>("GitWhichOne", value); }
        }

        public string GitSystemPath
        {
            get { return ConfigurationManager.GetSettingValue<string>("GitSystemPath", string.Empty); }
            set { ConfigurationManager.SetSettingValue<string>("GitSystemPath", value); }
        }

        /// <summary>
        /// The getter reads an int (default -1) and casts it to DiffMergeTool, while the setter
        /// stores the enum value. GetVisualMergeProcess uses this to decide whether to pass --tool.
        /// </summary>
        public DiffMergeTool MergeTool
        {
            get { return (DiffMergeTool)ConfigurationManager.GetSettingValue<int>("MergeTool", -1); }
            set { ConfigurationManager.SetSettingValue<DiffMergeTool>("MergeTool", value); }
        }

        public DiffMergeTool DiffTool
        {
            get { return (DiffMergeTool)ConfigurationManager.GetSettingValue<int>("DiffTool", -1); }
            set { ConfigurationManager.SetSettingValue<DiffMergeTool>("DiffTool", value); }
        }

        /// <summary>
        /// No separate storage: it casts GitWhichOne to and from ToolLocation.
        /// </summary>
        public ToolLocation WhichOne
        {
            get { return (ToolLocation)GitWhichOne; }
            set { GitWhichOne = (int)value; }
        }

        public string SmallIcon => "pack://application:,,/SourceTree.Api.Ui.Wpf;Component/Icons/git_16x16.png";

    }
}
