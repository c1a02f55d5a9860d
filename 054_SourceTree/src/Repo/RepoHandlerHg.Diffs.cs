/*
 * Extends the Mercurial repository handler with a diff parser that turns git-style diff text into
 * one status record per file, along with static tables the handler consults and a group of
 * interface members. The parser walks the text line by line: each "diff" header opens a new
 * record, and the extended header lines after it set that record's status and previous name, while
 * hunk content is passed over. Several interface members only forward to the base handler, and a
 * few others return fixed empty results.
 */
using Microsoft.Extensions.Logging;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Repositories;
using SourceTree.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SourceTree.Repo
{
    public partial class RepoHandlerHg : RepoHandlerBase, IRepoHandler, ICoreSupport, IInitSupport,
        IFetchSupport, ICommitSupport, IPullSupport, IPushSupport, ICloneSupport, IMergeSupport,
        ILogSupport, ITagSupport, IStashSupport, IBranchSupport, IDiffSupport, IStatusSupport,
        IUpdateSupport, IGraftSupport, IFileInteractionSupport, IArchiveSupport, ISearchSupport, IStripSupport, IMoveSupport, ICherryPickSupport,
        ILargeFileSupport, ISubmoduleSupport, IFlowSupport, IConfigurationSupport, IExtensionSupport, IPatchSupport, ISubtreeSupport, IRebaseSupport, ISvnSupport, IExternalDiffSupport, ITerminalSupport, IIgnoreSupport
    {
        public class HgCloneOptions : CloneOptions
        {
            public string CloneToRevision { get; set; }

            public string UpdateToRevision { get; set; }
        }


        public static readonly IEnumerable<string> DefaultVerboseCommandAllowlist = new List<string>
        {
            "clone",
            "update",
            "commit",
            "pull",
            "push",
            "fetch",
            "incoming",
            "outgoing",
            "identify"
        };

        #region Private/(Static) protected members

        /// <summary>
        /// Maps a search mode to the function that builds command arguments from the search text.
        /// Only Author and CommitMessage have entries, so looking up any other mode finds nothing.
        /// </summary>
        private static ReadOnlyDictionary<SearchMode, Func<string, IEnumerable<string>>> SearchArgsFunctions =
            new ReadOnlyDictionary<SearchMode, Func<string, IEnumerable<string>>>(
                new Dictionary<SearchMode, Func<string, IEnumerable<string>>>
                {
                    {SearchMode.Author, GetSearchAuthorArgs},
                    {SearchMode.CommitMessage, GetSearchCommitMessageArgs}
                });
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RepoHandlerHg));
        #endregion

        #region Private api

        /// <summary>
        /// Returns records in the order their headers appear. maxFiles caps how many records are
        /// created. lineLimit, when not -1, caps the processed counter, which rises once per added
        /// record rather than once per line.
        /// </summary>
        private static List<FileStatusRecord> ParseDiffToModel(string path, string diff, int maxFiles, int lineLimit = -1)
        {
            // Regexs to match
            const string rxFirst = @"diff --.+ a\/(.+?)\s+b\/(.+)";
            // Fallback for combined-merge headers such as "diff --cc file.txt", which carry one
            // path; rxFirst instead splits "diff --git a/src/x.cs b/src/x.cs" into the a-side and
            // b-side paths.
            const string rxFirstCC = @"diff --cc (.+)";

            FileStatusRecord currentRecord = null;
            StringBuilder hunk = null;

            var processed = 0;
            var records = new List<FileStatusRecord>();

            var text = diff;
            var c = 0;
            var result = string.Empty;
            var t = text.Length;
            LineEndingType lineEnding;

            // c is advanced by GetNextLineFromString through its out parameter, so each pass
            // consumes one line, and the loop ends once the cursor reaches the text length.
            while (c < t && (lineLimit == -1 || processed < lineLimit))
            {
                string line = FileHelper.GetNextLineFromString(text, c, out lineEnding, out c);
                result += line + ((lineEnding == LineEndingType.Unix) ? "\n" : "\r\n");

                // hunk is only ever set to null in this method, so every whitespace-only line is
                // skipped before any pattern check.
                if (hunk == null && line.Trim().Length == 0)
                {
                    continue;
                }

                // Removes one ANSI colour code at the start of the line, such as ESC[0m or a
                // doubled ESC, so coloured command output still matches the prefixes below.
                line = Regex.Replace(line, @"^\e(\e)?\[[0-9]*[m]", "", RegexOptions.Multiline);
                line = line.Replace('\r', '␍');
                line = UnicodeHelper.GetNormalizedStringFromBidiCode(line);

                if (line.StartsWith("diff"))
                {
                    // Checked before a record is made: with maxFiles 2, the third header ends the
                    // scan and two records return, and maxFiles 0 returns an empty list at the
                    // first header.
                    if (records.Count >= maxFiles)
                    {
                        break;
                    }

                    currentRecord = new FileStatusRecord();
                    currentRecord.Status = FileStatus.Modified;

                    MatchCollection match = Regex.Matches(line, rxFirst, RegexOptions.Compiled);
                    if (match.Count == 0 || match[0].Groups.Count == 0)
                    {
                        match = Regex.Matches(line, rxFirstCC, RegexOptions.Compiled);
                    }

                    if (match.Count > 0 && match[0].Groups.Count > 0)
                    {
                        var path1 = match[0].Groups[1].Value.Trim();
                        var path2 = path1;
                        // The --cc pattern has only one capture group, so both paths stay equal
                        // for it.
                        if (match[0].Groups.Count > 2)
                            path2 = match[0].Groups[2].Value.Trim();

                        // if new file, use path2
                        if (!path2.Equals("/dev/null"))
                            currentRecord.Filepath = path2;
                        else
                            currentRecord.Filepath = path1; // else use path1
                    }


                    // A directory path, or one without a file name, hits continue, which skips
                    // records.Add and the counter. currentRecord still points at that record, so
                    // the status lines that follow change it even though it is never returned.
                    if (string.IsNullOrWhiteSpace(currentRecord.Path) && !string.IsNullOrWhiteSpace(currentRecord.Filepath))
                    {
                        if (currentRecord.Filepath.EndsWith("/", false, null))
                        {
                            // Directory diffs are worthless for our uses
                            continue;
                        }

                        currentRecord.Filename = FileHelper.GetFileName(currentRecord.Filepath);
                        if (string.IsNullOrEmpty(currentRecord.Filename))
                        {
                            continue;
                        }

                        currentRecord.Path = FileHelper.GetDirectoryName(currentRecord.Filepath);
                        currentRecord.AbsolutePath = FileHelper.CombinePath(path, currentRecord.Filepath);
                    }

                    // Added as soon as its header is read; the status and previous-name lines
                    // below then update a record already in the list.
                    records.Add(currentRecord);

                    ++processed;

                    hunk = null;
                    continue;
                }

                // The ---/+++ file lines are skipped because the paths were already taken from the
                // diff header.
                if (line.StartsWith("---") || line.StartsWith("+++"))
                {
                    continue;
                }

                if (line.StartsWith("deleted file"))
                {
                    // Lines seen before the first diff header have no record yet, hence the null
                    // checks in these branches.
                    if (currentRecord != null)
                        currentRecord.Status = FileStatus.Deleted;

                    continue;
                }

                if (line.StartsWith("new file"))
                {
                    if (currentRecord != null)
                        currentRecord.Status = FileStatus.Added;
                    continue;
                }

                if (line.StartsWith("copy from"))
                {
                    if (currentRecord != null)
                    {
                        currentRecord.Status = FileStatus.Copied;
                        // "copy from " is ten characters, so "copy from a.txt" yields "a.txt".
                        currentRecord.PreviousFilename = line.Substring(10);
                    }

                    continue;
                }

                if (line.StartsWith("rename from"))
                {
                    if (currentRecord != null)
                    {
                        currentRecord.Status = FileStatus.Renamed;
                        // Twelve characters cover "rename from ", so "rename from old.txt" yields
                        // "old.txt".
                        currentRecord.PreviousFilename = line.Substring(12);
                    }

                    continue;
                }

                if (line.StartsWith("GIT binary patch",StringComparison.OrdinalIgnoreCase) ||
                    line.StartsWith("Binary file", StringComparison.OrdinalIgnoreCase))
                {
                    // Skip items like executable Bits
                    continue;
                }

                // Hunk headers are skipped, and the added, removed and context lines after them
                // match no branch, so they pass through the loop without effect.
                if (line.StartsWith("@@"))
                {
                    continue;
                }

                if (line.StartsWith("old mode",StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (line.StartsWith("new mode",StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
            }

            return records;
        }
        #endregion

        public IRepoProcess GetStashFileDiffProcess(string path, string stashName, List<string> files)
        {
            // Can directly use this as there's no wrapping
            // @see https://stackoverflow.com/a/2433509
            return GetStashDiffProcess(path, stashName);
        }

        /// <summary>
        /// These placeholders return an empty list rather than null, so callers can enumerate the
        /// result directly.
        /// </summary>
        public List<string> GetModifiedFilesInCommit(string path, string revision)
        {
            // Not implemented
            return new List<string>();
        }

        public List<string> GetModifiedFilesUnCommitted(string path)
        {
            // Not implemented
            return new List<string>();
        }

        public string GetCommitTemplateContent(string repoPath)
        {
            // Not implemented
            return string.Empty;
        }

        public AutoCrlfOption GetAutoCRLF()
        {
            // Not implemented
            return AutoCrlfOption.Unset;
        }

        public string GetDangerousConfigValue(string path)
        {
            // Not implemented
            return string.Empty;
        }

        /// <summary>
        /// The explicit interface members below forward to RepoHandlerBase, so each interface is
        /// satisfied by the base implementation, and these members are reachable only through an
        /// interface reference.
        /// </summary>
        IDvcs ICoreSupport.Dvcs => base.Dvcs;

        RepoType IConfigurationSupport.RepositoryType => base.RepositoryType;

        string IConfigurationSupport.RepositoryTypeName => base.RepositoryTypeName;

        string IConfigurationSupport.BasePath => base.BasePath;

        IDvcsInstallationConfiguration IConfigurationSupport.Configuration => base.Configuration;

        bool IConfigurationSupport.CheckCalling() => base.CheckCalling();

        string IConfigurationSupport.IgnoreFilename => base.IgnoreFilename;

        // IPatchSupport

        IRepoProcess IPatchSupport.GetGnuPatchProcess(string path, string file, string basePath, int stripLevel, bool dryRun, DiffOptions opts) => base.GetGnuPatchProcess(path, file, basePath, stripLevel, dryRun, opts);

        bool IIgnoreSupport.IgnoreChangesToDvcsFiles(string rootRepoPath, string filePath) => base.IgnoreChangesToDvcsFiles(rootRepoPath, filePath);
    }
}
