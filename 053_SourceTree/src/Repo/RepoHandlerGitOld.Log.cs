/*
 * Runs the git executable through RepoProcessFactory to apply patches and to read history,
 * upstream tracking state, changed-file lists, blame and file content at a commit. It also builds
 * processes, without running them, for searching, checking out files, moving a file and creating
 * or applying stashes. Most methods start from GetDefaultExeArgs and append git options. They then
 * either run the process at once and parse its standard output into model objects, or return the
 * IRepoProcess for the caller to run. History is requested with a custom --format of eight fields
 * separated by \x1E, so LogRevisions and ParseLogLine split each line on that character and ignore
 * lines without exactly eight parts. When a command that is run here fails, the error goes to
 * HandleGitFailure or the log, and the parsers return an empty result.
 */
namespace SourceTree.Repo
{
    using Microsoft.Extensions.Logging;
    using Model;
    using Repositories;
    using Shared;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Utils;
    using static SourceTree.Utils.Extensions;
    using Lang = Localisation.Messages;
    
    public partial class RepoHandlerGitOld : RepoHandlerBase, IRepoHandler
    {
        /// <summary>
        /// Builds the apply process with ApplyPatchFromFileProcess and runs it synchronously; a
        /// successful apply needs nothing else. On failure the patch is saved before the error is
        /// reported, so the message passed to HandleGitFailure can already name the saved copy.
        /// </summary>
        public void ApplyPatchFromFile(string path, string patchFile, PatchMode mode, bool reverse, DiffOptions opts,
            int stripLevel = 0, string basePath = null, bool dryRun = false)
        {
            var process = ApplyPatchFromFileProcess(path, patchFile, mode, reverse, opts, stripLevel, basePath, dryRun);
            process.Run();
            if (!process.Success)
            {
                // copy the patch file to local local dir as last failed patch
                string lastFailedPatch = FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "LastFailedPatch.txt");
                // Copy errors are swallowed so a failure to save the copy never hides the apply
                // error reported below, and the message still names the path even then; the
                // overwrite flag means only the most recent failed patch is kept.
                try
                {
                    File.Copy(patchFile, lastFailedPatch, true);
                }
                catch (Exception)
                {
                    // ignore
                }

                // The message is git's error output, then a line pointing at LastFailedPatch.txt
                // in the application data folder.
                string msg = string.Format("{0}\nSee {1} for patch details"
                    , process.ErrorOutput
                    , lastFailedPatch);
                this.HandleGitFailure(path, "git apply", process.ExitCode, msg, true);
            }
        }

        /// <summary>
        /// Lets callers apply patch text held in memory: the text is written to a temporary file
        /// and handed to ApplyPatchFromFile with strip level 0, no base path and no dry run. The
        /// TempFile is disposed only after the apply call returns, because git reads the file while
        /// it runs.
        /// </summary>
        public void ApplyPatch(string path, string patchText, PatchMode mode, bool reverse, DiffOptions opts)
        {
            using (TempFile tempFile = new TempFile())
            {
                File.WriteAllText(tempFile.FilePath, patchText);
                this.ApplyPatchFromFile(path, tempFile.FilePath, mode, reverse, opts);
            }
        }

        /// <summary>
        /// Asks rev-parse for the upstream of a local branch via the branch@{u} syntax and drops
        /// the 13-character refs/remotes/ prefix, e.g. refs/remotes/origin/feature becomes
        /// origin/feature. An upstream outside refs/remotes/ is returned in full; a branch with no
        /// upstream makes rev-parse fail and gives an empty string, which LogRevisions treats as
        /// nothing to add.
        /// </summary>
        private string GetTrackingBranchForLocalBranch(string path, string branch)
        {
            string trackingBranch = "";

            // Get tracking branch for this local branch (if any)
            var args = GetDefaultExeArgs(path, "rev-parse");
            args.Add("--symbolic-full-name");
            args.Add(branch + "@{u}");

            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, "GetTrackingBranchForLocalBranch");
            process.Run();

            if (process.Success)
            {
                trackingBranch = process.Output.Trim();
                if (trackingBranch.StartsWith("refs/remotes/"))
                {
                    // Convert "refs/remotes/origin/branch" to "origin/branch"
                    trackingBranch = trackingBranch.Substring(13);
                }
            }
            // Otherwise nothing printed

            return trackingBranch;
        }
        
        /// <summary>
        /// Counts commits reachable from HEAD whose date is after the given commit's date, which is
        /// not the same as counting its descendants. The date from GetCommitDetails is cut to a
        /// yyyy-MM-dd day with the invariant culture, so the time of day is dropped and the user's
        /// locale cannot change the format. A failed rev-list leaves the count at 0.
        /// </summary>
        public uint GetCommitCountSinceCommit(string path, string commit)
        {
            CommitDetails cd = GetCommitDetails(path, commit, null);

            uint count = 0;
            var args = GetDefaultExeArgs(path, "rev-list");
            args.Add("--after");
            args.Add(cd.commitDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            args.Add("HEAD");
            args.Add("--count");

            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, "GetCommitCountSinceCommit");
            process.Run();

            if (process.Success)
            {
                // rev-list --count prints a single number; uint.Parse throws if the trimmed output
                // is not a plain non-negative integer.
                count = uint.Parse(process.Output.Trim());
            }

            return count;
        }
        
        /// <summary>
        /// Parses git branch -vv, one line per local branch, into a map from local branch name to
        /// its upstream, remote and ahead/behind counts. Only lines that match the pattern and
        /// whose upstream contains a '/' are kept, so a failed command or a repository without
        /// upstreams gives an empty dictionary.
        /// </summary>
        public virtual Dictionary<string, TrackingBranchInfo> GetTrackingBranchesForPull(string path)
        {
            Logger.LogDebug("Start for [{0}]", path);
            var args = GetDefaultExeArgs(path, "branch");
            args.Add("-vv");

            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, "GetTrackingBranchesForPull");
            process.Run();

            Dictionary<string, TrackingBranchInfo> infoDict = new Dictionary<string, TrackingBranchInfo>();
            if (process.Success)
            {
                string[] lines = process.Output.ToArrayOfLines();

                // Matches a line such as "* main 1a2b3c4 [origin/main: ahead 2, behind 3]
                // subject": group 1 is the branch, group 2 the upstream, group 3 the "ahead N"
                // text with group 4 its number, group 5 the "behind M" text with group 6 its
                // number. The first character must be the current-branch marker or a space, and a
                // line whose hash is not followed by a bracketed upstream does not match.
                const string pattern = @"^[ *] (\S+)\s+[a-fA-F0-9]+\s\[(\S+)(?::\s+(ahead (\d+)\s?)?(?:, )?(behind (\d+))?)?\]";

                foreach (var line in lines)
                {
                    // Only the first match of each line is used below.
                    var matches = Regex.Matches(line, pattern, RegexOptions.Compiled);

                    if (matches.Count > 0 && matches[0].Groups.Count >= 4)
                    {
                        var tbi = new TrackingBranchInfo();
                        tbi.Branch = matches[0].Groups[1].Value;
                        tbi.RemoteBranchForPull = matches[0].Groups[2].Value;

                        // An upstream reported as remotes/origin/x loses that 8-character prefix
                        // so it has the same origin/x form as the other entries.
                        if (tbi.RemoteBranchForPull.StartsWith("remotes/"))
                        {
                            tbi.RemoteBranchForPull = tbi.RemoteBranchForPull.Substring(8);
                        }

                        // Get the remote from the branch name
                        int i = tbi.RemoteBranchForPull.IndexOf('/');
                        // The remote is the text before the first slash, so origin/feature/x gives
                        // remote origin; an upstream without a slash has no remote and the whole
                        // entry is skipped, not added with an empty remote.
                        if (i != -1)
                            tbi.Remote = tbi.RemoteBranchForPull.Substring(0, i);
                        else
                            continue;
                        
                        // matches[0].Groups[3].Value would be “ahead 2, behind 3” if both are set
                        // matches[0].Groups[3].Value would be “ahead 2" if only ahead is set
                        // matches[0].Groups[3].Value would be “behind 3” if only behind is set
                        // matches[0].Groups[3].Value would be “” if neither ahead nor behind are set
                        if (matches[0].Groups.Count >= 4)
                        {
                            // For "[origin/main: ahead 2, behind 3]" group 3 starts with "ahead",
                            // so group 4 "2" gives Ahead 2; with only "behind 3" group 3 is empty
                            // and Ahead stays 0. TryParse also leaves 0 if the digits overflow a
                            // uint.
                            uint ahead = 0;
                            if (matches[0].Groups[3].Value.StartsWith("ahead"))
                                uint.TryParse(matches[0].Groups[4].Value, out ahead);
                            tbi.Ahead = ahead;
                        }

                        // match.Group[5].Value would be "behind 6" if both are set
                        // match.Group[5].Value would be "behind 2" if only behind is set
                        // match.Group[5].Value would be "" if ahead is set and neither behind nor behind are set
                        if (matches[0].Groups.Count >= 6)
                        {
                            // Group 5 holds "behind 3" in both the combined and the behind-only
                            // form, so Behind becomes 3 in each; with no counts in the brackets it
                            // stays 0.
                            uint behind = 0;
                            if (matches[0].Groups[5].Value.StartsWith("behind"))
                                uint.TryParse(matches[0].Groups[6].Value, out behind);
                            tbi.Behind = behind;
                        }

                        // Indexer assignment rather than Add, so a branch name seen twice keeps
                        // the later line's values instead of throwing.
                        infoDict[tbi.Branch] = tbi;
                    }
                }
            }

            return infoDict;
        }

        /// <summary>
        /// Builds one git log call for the commit graph, runs it and turns each formatted line into
        /// a LogRow, optionally with a changed-file count taken from --stat. A skip or limit of 0
        /// adds no paging option; branch narrows the starting refs, authorName filters by author,
        /// and opts choose remotes, stats, ordering and merge handling. A failed git log goes to
        /// HandleGitFailure and an empty list is returned.
        /// </summary>
        public IEnumerable<LogRow> LogRevisions(string path, uint skip, uint limit, string branch, LogOptions opts, string authorName)
        {
            Logger.LogDebug("Start for [{0}]", path);
            var args = GetDefaultExeArgs(path, GitCommandLog);
            // Revisions that must come after HEAD in the argument list; here only the upstream of
            // the given branch.
            var postargs = new List<string>();
                        
            if (skip != 0)
                args.Add("--skip=" + skip);

            if (limit != 0)
                args.Add("--max-count=" + limit);

            if (!string.IsNullOrEmpty(branch))
            {
                // With a branch, --branches=<pattern> limits the starting refs to matching local
                // branches, while HEAD is still added further down; without one, every local
                // branch and tag is walked.
                args.Add("--branches=" + branch);
            }
            else
            {
                args.Add("--branches");
                args.Add("--tags");
                
            }

            if (!string.IsNullOrWhiteSpace(authorName))
            {
                args.Add("--author=" + authorName);
            }

            if (opts.HasFlag(LogOptions.IncludeRemotes))
            {
                // For a single branch only its own upstream is added, instead of every remote
                // branch, and nothing is added when it has none; without a branch, --remotes walks
                // all remote-tracking refs.
                if (!string.IsNullOrEmpty(branch))
                {
                    // Get tracking branch for this local branch (if any)
                    // only include this and not all other remote branches
                    string tracking = GetTrackingBranchForLocalBranch(path, branch);
                    if (!string.IsNullOrEmpty(tracking))
                    {
                        postargs.Add(tracking);
                    }
                }
                else
                {
                    args.Add("--remotes");
                }
                
            }

            args.Add(SearchArgsFullHistory);

            if (opts.HasFlag(LogOptions.IncludeLogStat))
                args.Add("--stat");

            if (opts.HasFlag(LogOptions.TopologicalOrder))
                args.Add("--topo-order");
            else
                args.Add("--date-order"); // this is the default but if we don't say then the HEAD isn't always first

            // With merges excluded, --first-parent also follows only the first parent of each
            // merge, so commits from merged side branches are left out along with the merge
            // commits.
            if (!opts.HasFlag(LogOptions.IncludeMerges))
            {
                args.Add("--no-merges");
                args.Add("--first-parent");
            }

            // Eight fields separated by \x1E, the ASCII record separator: full hash, short hash,
            // space-separated parents, date, committer and author as "name <email>", ref
            // decorations, subject. The parsing below depends on exactly this count and order.
            StringBuilder hdr = new StringBuilder("--format=%H\x1E%h\x1E%P\x1E");
            // The GitLogUseAuthorDate setting, false by default, swaps the committer date %ci for
            // the author date %ai; both print in ISO form, which DateTime.TryParse reads below.
            if (ConfigurationManager.GetSettingValue<bool>("GitLogUseAuthorDate", false))
                hdr.Append("%ai");
            else
                hdr.Append("%ci");

            hdr.Append("\x1E%cn <%ce>\x1E%an <%ae>\x1E%d\x1E%s");


            args.Add(hdr.ToString());
            // Full ref names such as refs/heads/... and refs/remotes/... in the decoration field
            // are what the label parsing uses to tell branches, tags and remote branches apart.
            args.Add("--decorate=full");              
            args.Add("--date=iso"); // Retrieve in ISO format to allow proper parsing

            // While a merge is in progress and merges are shown, MERGE_HEAD is read; when
            // ParseMergeHeadFileParents yields at least two entries, the second is added as
            // another starting revision so its commits appear in the graph.
            if (IsMergeInProgress(path) && opts.HasFlag(LogOptions.IncludeMerges))
            {
                try
                {
                    List<string> parentsToIgnore = new List<string>();
                    var mergeHeadFile = File.ReadAllText(GitHelper.GetGitDirFilePathForRepo(path, "MERGE_HEAD"));
                    ParseMergeHeadFileParents(mergeHeadFile, parentsToIgnore);

                    if (parentsToIgnore.Count > 1)
                    {
                        args.Add(parentsToIgnore[1]);
                    }
                }
                catch (Exception ex)
                {
                    // A missing or unreadable MERGE_HEAD is reported with exit code -1 and
                    // issueGitError false, and the log still runs without the extra revision.
                    HandleGitFailure(path, "parsing MERGE_HEAD", -1, ex.FullExceptionMessage(), issueGitError: false);
                }

            }

            // HEAD is always a starting point, so the checked-out commit's history shows even when
            // --branches is narrowed; postargs follow it, and the closing -- ends the revision
            // list so nothing is read as a path.
            args.Add("HEAD");
            if (postargs.Count > 0)
                args.AddRange(postargs);

            args.Add("--");

            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, "LogRevisions");
            process.Run();

            List<LogRow> logRows = new List<LogRow>();

            if (process.Success)
            {
                // Walked by index rather than foreach because the stat scan below moves idx past a
                // commit's stat lines.
                string[] lines = process.Output.ToArrayOfLines();
                for (int idx = 0; idx < lines.Length; ++idx)
                {
                    string rowContents = lines[idx];
                    var parts = rowContents.Split('\x1E');
                    // Lines with other than eight fields, such as stat detail lines or a subject
                    // that contains the separator, are not turned into rows.
                    if (parts.Length != 8)
                        continue;

                    string commitFilesCount = string.Empty;
                    // The lines after a header up to the next header belong to that commit. The
                    // scan stops at the next eight-field line, sets idx to the line before it so
                    // the outer ++idx lands on that header, and takes that preceding line as the
                    // summary; at the end of output the last line is used. E.g. " 3 files changed,
                    // 10 insertions(+)" later gives 3.
                    if (opts.HasFlag(LogOptions.IncludeLogStat))
                    {
                        for (int statListIdx = idx + 1; statListIdx < lines.Length; ++statListIdx)
                        {
                            var statsParts = lines[statListIdx].Split('\x1E');
                            if (statsParts.Length == 8)
                            {
                                // New commit
                                idx = statListIdx - 1;
                                if (commitFilesCount != rowContents)
                                {
                                    commitFilesCount = lines[idx];
                                }

                                break;
                            }
                            else
                            {
                                if (statListIdx + 1 == lines.Length)
                                {
                                    //Last commit
                                    idx = statListIdx;
                                    if (commitFilesCount != rowContents)
                                    {
                                        commitFilesCount = lines[idx];
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // The first space-separated token of the summary is the count; when it is not
                    // a number, such as the header itself or a blank line, files stays 0 and the
                    // row shows "-".
                    int.TryParse(commitFilesCount.Trim().Split(' ')[0], out int files);
                    string              sha      = parts[0];
                    string              shaShort = parts[1];
                    string[]            parents  = parts[2].Split(' ');
                    string              dateIso  = parts[3];

                    // A date that fails to parse leaves DateTime.MinValue instead of throwing.
                    DateTime.TryParse(dateIso, out DateTime date);
                    var committer = parts[4];
                    var author = parts[5];
                    var encodedLabels = parts[6];
                    var message = parts[7];

                    var labels = new List<LogLabel>();
                    // %d gives text like " (HEAD -> refs/heads/main, tag: refs/tags/v1)"; after
                    // trimming and removing the outer parentheses it is split on spaces and
                    // commas, so tokens such as "->" and "tag:" match no rule below and are
                    // dropped.
                    if (!string.IsNullOrEmpty(encodedLabels))
                    {
                        encodedLabels = encodedLabels.Trim();
                        // Remove outer brackets
                        if (encodedLabels.StartsWith("(") && encodedLabels.EndsWith(")"))
                            encodedLabels = encodedLabels.Substring(1, encodedLabels.Length - 2);
                        var arrStrLabel = encodedLabels.Split(new[]
                        {
                            ' ',
                            ','
                        }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var strLabel in arrStrLabel)
                        {
                            // A bare HEAD becomes a tag-type label only when refsHeadsConstant
                            // occurs nowhere in the decoration; otherwise a branch label already
                            // marks the commit.
                            if (strLabel.Equals("HEAD") && !encodedLabels.Contains(refsHeadsConstant))
                            {
                                labels.Add(new LogLabel(strLabel, LabelType.Tag, sha, sha));
                            }
                            else if (strLabel.StartsWith(refsHeadsConstant))
                            {
                                labels.Add(new LogLabel(strLabel.Substring(refsHeadsConstant.Length), LabelType.Branch,
                                    sha, sha));
                            }
                            else if (strLabel.StartsWith(refsTagsConstant))
                            {
                                labels.Add(new LogLabel(strLabel.Substring(refsTagsConstant.Length), LabelType.Tag,
                                    sha, sha));
                            }
                            else if (strLabel.StartsWith("refs/remotes/tags/"))
                            {
                                // Tested before the general refs/remotes/ rule, so these refs
                                // become RemoteTag labels with the 18-character prefix removed
                                // instead of being read as remote branches.
                                labels.Add(new LogLabel(strLabel.Substring(18), LabelType.RemoteTag, sha,
                                    sha));
                            }
                            else if (strLabel.StartsWith("refs/remotes/") &&
                                     opts.HasFlag(LogOptions.IncludeRemotes))
                            {
                                // Remote branch labels only appear with IncludeRemotes, with
                                // refs/remotes/ removed, e.g. refs/remotes/origin/main becomes
                                // origin/main.
                                labels.Add(new LogLabel(strLabel.Substring("refs/remotes/".Length),
                                    LabelType.RemoteBranch, sha, sha));
                            }
                        }
                    }

                    // Revision and CommitSHA both hold the full hash, Branch is left empty and
                    // every row is enabled.
                    logRows.Add(new LogRow
                    {
                        Revision = sha,
                        CommitSHA = sha,
                        CommitSHAShort = shaShort,
                        Parents = parents,
                        Date = date,
                        Author = author,
                        Committer = committer,
                        ModifiedFilesCount = files == 0 ? "-" : files.ToString(),
                        Branch = string.Empty,
                        Labels = labels.ToArray(),
                        MessageFirstLine = message,
                        IsEnabled = true
                    });
                }
            }
            else
                HandleGitFailure(path, "git log", process.ExitCode, process.ErrorOutput, issueGitError: true);

            return logRows;
        }
        
        /// <summary>
        /// Runs the process from GetDiffTreeFileNamesProcess and returns the non-blank output
        /// lines, one path each; a failed process gives an empty list.
        /// </summary>
        public virtual List<string> GetModifiedFilesInCommit(string path, string revision)
        {

            var files = new List<string>();
            var process = GetDiffTreeFileNamesProcess(path, revision);
            process.Run();
            if (process.Success)
            {
                var lines = process.Output.Split('\n');
                files = lines.Where(o => !string.IsNullOrWhiteSpace(o))
                    .ToList();

            }
            return files;
        }

        /// <summary>
        /// Builds, without running, a git show that prints only the names of files changed by the
        /// revision: the empty --pretty suppresses the commit header and -r lists paths inside
        /// subdirectories. The argument list starts with show directly rather than with
        /// GetDefaultExeArgs.
        /// </summary>
        public IRepoProcess GetDiffTreeFileNamesProcess(string path, string revision)
        {
            var args = new List<string>
            {
                "show"
            };
            args.Add("--pretty=\"\"");
            args.Add("--name-only");
            args.Add("-r");
            args.Add(revision);

            return RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment,
                nameof(GetDiffTreeFileNamesProcess));
        }

        /// <summary>
        /// Returns the raw lines of git status --porcelain, each still carrying its two-character
        /// status code and a space, e.g. " M src/a.cs" or "?? notes.txt". Entries ending in "/",
        /// which porcelain prints for untracked directories, are dropped; a failed command gives an
        /// empty list.
        /// </summary>
        public List<string> GetModifiedFilesUnCommitted(string path)
        {
            var files = new List<string>();

            var args = new List<string>
            {
                "status"
            };
            args.Add("--porcelain");

            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, "GetModifiedFilesUnCommitted");
            process.Run();

            if (process.Success)
            {
                var lines = process.Output.Split('\n');
                files = lines.Where(o => !string.IsNullOrWhiteSpace(o) && !o.EndsWith("/"))
                   .ToList();
            }

            return files;
        }

        /// <summary>
        /// History of one file: the same eight-field format as the graph log, --follow when
        /// followRenames so history continues across renames, and the filename handed to the
        /// factory as a separate path list. No ref options are given, so git starts from HEAD.
        /// Labels come from ParseLogLabels, so remote refs never appear, and ModifiedFilesCount is
        /// always "-".
        /// </summary>
        public IEnumerable<LogRow> LogRevisions(string path, string filename, bool followRenames, string authorName)
        {

            StringBuilder hdr = new StringBuilder("--format=%H\x1E%h\x1E%P\x1E");
            if (ConfigurationManager.GetSettingValue<bool>("GitLogUseAuthorDate", false))
                hdr.Append("%ai");
            else
                hdr.Append("%ci");
                   
            hdr.Append("\x1E%cn <%ce>\x1E%an <%ae>\x1E%d\x1E%s");

            var args = CreateProcessArguments(
                GetDefaultExeArgs(path, GitCommandLog),
                hdr.ToString(),
                "--decorate=full",
                "--date=iso", // Retrieve in ISO format to allow proper parsing                
                ConditionArgument(followRenames, "--follow"),
                "--");

            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, filename.ObjectAsEnumerable(), this.CustomEnvironment, "LogRevisions")
                .RunThis();

            List<LogRow> logRows = new List<LogRow>();

            if (process.Success)
            {
                var lines = process.Output.ToArrayOfLines();
                foreach (var rowContents in lines)
                {
                    var parts = rowContents.Split('\x1E');
                    if (parts.Length != 8)
                        continue;

                    string sha = parts[0];
                    string shaShort = parts[1];
                    var parts3 = parts[2].Split(' ');
                    string dateIso = parts[3];
                    DateTime.TryParse(dateIso, out var date);
                    var committer = parts[4];
                    var author = parts[5];
                    LogLabel[] labels = ParseLogLabels(parts[6], sha);
                    var message = parts[7];

                    logRows.Add(new LogRow
                    {
                        Revision = sha,
                        CommitSHA = sha,
                        CommitSHAShort = shaShort,
                        Parents = parts3,
                        Date = date,
                        Author = author,
                        Committer = committer,
                        ModifiedFilesCount = "-",
                        Branch = string.Empty,
                        Labels = labels,
                        MessageFirstLine = message,
                        IsEnabled = true
                    });
                }
            }
            else
                this.HandleGitFailure(path, "git log", process.ExitCode, process.ErrorOutput, issueGitError: true);
            return logRows;
        }                         

        /// <summary>
        /// Turns a %d decoration into labels by the same rules as the graph log, but only for HEAD,
        /// local branches and tags; remote refs are ignored. The result is ordered HEAD first, then
        /// branches, then tags, whatever their order in the text. Null or empty input gives an
        /// empty array, and every leading '(' and trailing ')' is trimmed even when only one side
        /// is present.
        /// </summary>
        private LogLabel[] ParseLogLabels(string refs, string changeset)
        {
            if (string.IsNullOrEmpty(refs)) return new LogLabel[] {};
            var labels =
                refs.Trim().TrimStart(new[] {'('}).TrimEnd(new[] {')'}).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            
            
            var headLables = from label in labels
                where label.Equals("HEAD") && !refs.Contains(refsHeadsConstant)
                select new LogLabel(label, LabelType.Tag, changeset, changeset);
            
            var branches = from label in labels
                           where label.StartsWith(refsHeadsConstant)
                           select new LogLabel(label.Substring(refsHeadsConstant.Length), LabelType.Branch, changeset, changeset);

            var tags = from label in labels
                        where label.StartsWith(refsTagsConstant)
                        select new LogLabel(label.Substring(refsTagsConstant.Length), LabelType.Tag, changeset, changeset);
            

            return headLables.Concat(branches).Concat(tags).ToArray();
        }
        
        /// <summary>
        /// Writes a file's content as stored in a commit to destFilename, through a factory process
        /// that sends git's output to that file. The object is named commit:filename, e.g.
        /// abc123:src/a.cs, with the path relative to the repository root. With LFS configured,
        /// --filters replaces blob. Returns whether git succeeded and only logs the error
        /// otherwise.
        /// </summary>
        public bool ExportFileAtCommit(string path, string filename, string commit, string destFilename)
        {
            var args = GetDefaultExeArgs(path, "cat-file");
            // use --filters to pick up LFS links if configured
            if (IsConfiguredForGitLfs(path))
            {
                args.Add("--filters");
            }
            else
            {
                args.Add("blob");
            }
            args.Add(commit + ":" + filename);

            IRepoProcess process = RepoProcessFactory.CreateFileOutputRepoProcess(this.ExePath, path, args, this.CustomEnvironment, destFilename, "ExportFileAtCommit");
            process.Run();
            
            if (!process.Success)
                Logger.LogDebug("Unable to write file '{0}' at commit {1} to {2}: {3}", filename, commit, destFilename, process.ErrorOutput);

            return process.Success;
        }

        /// <summary>
        /// Returns, unrun, a single git checkout &lt;commit&gt; -- process with the files passed as
        /// a separate list; checkout with paths overwrites those files in both the index and the
        /// working tree with their content at commit.
        /// </summary>
        public IEnumerable<IRepoProcess> ResetFilesToCommitProcesses(string path, IEnumerable<string> files, string commit)
        {
            // use checkout which handles LFS, not "reset"
            var args = CreateProcessArguments(
                GetDefaultExeArgs(path, "checkout"),
                commit, "--");

            // Easy, checkout takes a list of files directly
            IRepoProcess proc = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, files, this.CustomEnvironment, "ResetFilesToCommitProcesses");
            return new List<IRepoProcess> { proc };
        }

        /// <summary>
        /// Runs git blame in -c format on one file and returns a BlameRow for each matched output
        /// line with hash, author and content. When commit is empty, -w takes its place, so the
        /// working-tree version is blamed ignoring whitespace changes; with a commit, that revision
        /// is blamed without -w.
        /// </summary>
        public IEnumerable<BlameRow> Blame(string path, string filename, string commit)
        {
            var args = CreateProcessArguments(GetDefaultExeArgs(path, "blame"),
                "-c", "--date=iso", !string.IsNullOrEmpty(commit) ? commit : "-w", "--");
            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, filename.ObjectAsEnumerable(), this.CustomEnvironment, "Blame").RunThis();
            List<BlameRow> blameRows = new List<BlameRow>();
            if (process.Success)
            {
                var lines = process.Output.ToArrayOfLines();
                var lineNumber = 1;
                foreach (var rowContents in lines)
                {
                    // A -c line reads like "1a2b3c4d\t(<author>\t<date>\t12)content": group 1 is
                    // the hash, group 2 the author up to the first tab, and group 3 everything
                    // after the first closing parenthesis.
                    var match = Regex.Matches(rowContents, @"^([a-fA-F0-9]+)\s+\(([^\t]+)[^\)]+\)(.*)", RegexOptions.Compiled);
                    if (match.Count > 0)
                    {
                        if (match[0].Groups.Count == 4)
                        {
                            var blameRow = new BlameRow();
                            blameRow.CommitSHA = blameRow.Revision = match[0].Groups[1].Value;
                            blameRow.Author = match[0].Groups[2].Value;
                            blameRow.Content = match[0].Groups[3].Value;
                            // Line numbers are counted here from 1 rather than read from git's
                            // output, and they advance only for lines the pattern matches.
                            blameRow.Line = lineNumber++;
                            
                            blameRows.Add(blameRow);
                        }
                    }

                }
            }
            else
                this.HandleGitFailure(path, "git blame", process.ExitCode, process.ErrorOutput, issueGitError: true);

            return blameRows;
        }

        /// <summary>
        /// Builds, without running, a git log whose filters come from GetSearchArgs, followed by
        /// the case-insensitive, output-format, all-refs and full-history options defined elsewhere
        /// in the class.
        /// </summary>
        public IRepoProcess GetSearchProcess(string path, string searchText, SearchMode mode)
        {

            var args = GetDefaultExeArgs(path, GitCommandLog)
                .Concat(GetSearchArgs(searchText, mode))
                .Concat(new string[]
                {
                    SearchArgsCaseInsensitive,
                    SearchArgsFormatLine,
                    "--date=iso", // Retrieve in ISO format to allow proper parsing
                    SearchArgsAllRefs,                    
                    SearchArgsFullHistory
                })
                .ToList();

            var process = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, nameof(GetSearchProcess));
            return process;
        }

        /// <summary>
        /// Looks up the argument builder for mode in SearchArgsFunctions; a mode with no entry
        /// gives no filter arguments, so the search log is unfiltered.
        /// </summary>
        public IEnumerable<string> GetSearchArgs(string searchText, SearchMode mode)
        {
            SearchArgsFunctions.TryGetValue(mode, out var lookupFn);
            if (lookupFn == null) return Enumerable.Empty<string>();
            return lookupFn(searchText);
        }

        /// <summary>
        /// Author filter; backslashes are escaped by ReplaceBackslash before the text is wrapped in
        /// double quotes.
        /// </summary>
        private static IEnumerable<string> GetSearchAuthorArgs(string searchText)
        {
            yield return $"--author=\"{ReplaceBackslash(searchText)}\"";
        }

        private static IEnumerable<string> GetSearchCommitMessageArgs(string searchText)
        {
            yield return $"--grep=\"{ReplaceBackslash(searchText)}\"";
        }

        /// <summary>
        /// Doubles each backslash, or turns each into four when the text ends in a backslash: a\b
        /// becomes a\\b, while a\ becomes a\\\\. Null or empty input gives an empty string,
        /// producing --author="" or --grep="".
        /// </summary>
        private static string ReplaceBackslash(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return '\\'.Equals(text.LastOrDefault())
                ? text.Replace(@"\", @"\\\\")
                : text.Replace(@"\", @"\\");
        }

        /// <summary>
        /// Pickaxe search: -S and the text go as two separate arguments, unquoted and unescaped,
        /// selecting commits that change how often the text occurs; --pickaxe-all then shows every
        /// file of such a commit rather than only the matching ones.
        /// </summary>
        private static IEnumerable<string> GetSearchFileChangesArgs(string searchText)
        {
            yield return "-S";
            yield return searchText;
            yield return "--pickaxe-all";
        }

        /// <summary>
        /// Parses one line in the eight-field \x1E format into a LogRow, or returns null when the
        /// field count differs. The decoration field is ignored, so Labels is always empty, and
        /// ModifiedFilesCount is not set.
        /// </summary>
        public LogRow ParseLogLine(string line)
        {
            var parts = line.Split('\x1E');
            if (parts.Length != 8)
                return null;
            string sha = parts[0];
            string shaShort = parts[1];
            var parts3 = parts[2].Split(' ');
            string dateIso = parts[3];
            DateTime.TryParse(dateIso, out var date);
            var committer = parts[4];
            var author = parts[5];
            LogLabel[] labels = new List<LogLabel>().ToArray();
            var message = parts[7];

            return new LogRow
            {
                Revision = sha,
                CommitSHA = sha,
                CommitSHAShort = shaShort,
                Parents = parts3,
                Date = date,
                Author = author,
                Committer = committer,
                Branch = string.Empty,
                Labels = labels,
                MessageFirstLine = message,
                IsEnabled = true
            };
        }
        
        /// <summary>
        /// Returns, unrun, a single git mv from oldFilename to newFilename.
        /// </summary>
        public IEnumerable<IRepoProcess> GetMoveTasks(string path, string oldFilename, string newFilename)
        {
            var args = GetDefaultExeArgs(path, "mv");
            args.Add(oldFilename);
            args.Add(newFilename);
            IRepoProcess tool = RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment, "GetMoveTasks");
            return new List<IRepoProcess> { tool };
        }
        
        /// <summary>
        /// Builds, without running, a git stash push from the option flags. A non-empty description
        /// is first checked with DvcsHelper.IsLegalName allowing spaces; if that fails, an invalid
        /// process carrying the localized error is returned and no git arguments are built.
        /// </summary>
        public IRepoProcess GetCreateStashProcess(string path, string name, string desc, StashCreateOptions opts, List<string> selectedFiles = null)
        {
            if (!string.IsNullOrEmpty(desc) && !DvcsHelper.IsLegalName(desc, LegalRefNameOptions.Spaces))
            {
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Lang.InvalidRefNameMsg, "stash desc"));
            }
            var args = GetDefaultExeArgs(path, "stash");
            args.Add("push");
            if (opts.HasFlag(StashCreateOptions.KeepIndex))
                args.Add("--keep-index");
            if (opts.HasFlag(StashCreateOptions.IncludeUntracked))
                args.Add("--include-untracked");
            if (opts.HasFlag(StashCreateOptions.All))
                args.Add("--all");
            // With no file list, --staged stashes only what is in the index; with a list, each
            // file is appended as a pathspec so only those files are stashed.
            if (opts.HasFlag(StashCreateOptions.OnlyStagedOrSelected))
            {
                //Git 2.35 now provides a native way to stash selected files
                if (selectedFiles == null || !selectedFiles.Any())
                    args.Add("--staged");
                else
                    foreach (var file in selectedFiles)
                    {
                        args.Add(file);
                    }
            }
            // The message comes last, after any file paths, as -m <desc>; an empty description
            // leaves git's default stash message.
            if (!string.IsNullOrEmpty(desc))
            {
                args.Add("-m");
                args.Add(desc);
            }
            return RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment,
                "GetCreateStashProcess");
        }



        /// <summary>
        /// Builds, without running, git stash pop when deleteAfter is set, otherwise git stash
        /// apply; ApplyToIndex adds --index to restore the staged state too. name goes last as the
        /// stash to use, e.g. stash@{1}.
        /// </summary>
        public IRepoProcess GetApplyStashProcess(string path, string name, bool deleteAfter, StashApplyOptions opts)
        {
            var args = GetDefaultExeArgs(path, "stash");
            if (deleteAfter)
            {
                args.Add("pop");
            }
            else
            {
                args.Add("apply");
            }
            if (opts.HasFlag(StashApplyOptions.ApplyToIndex))
                args.Add("--index");
            args.Add(name);

            return RepoProcessFactory.CreateRepoProcess(this.ExePath, path, args, this.CustomEnvironment,
                "GetApplyStashProcess");
        }



    }
}
