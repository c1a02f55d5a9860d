using SourceTree.Configuration;
using SourceTree.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SourceTree.Utils
{
    /// <summary>
    /// Helper class that contains utility functions for DVCS classes.
    /// </summary>
    public static class DvcsHelper
    {
        /// <summary>
        /// Function that tests a commit SHAs equality.
        /// </summary>
        /// <param name="sha1">Parameter that takes in a string sha1 for testing equality.</param>
        /// <param name="sha2">Parameter that takes in a string sha2 for testing equality.</param>
        /// <returns>Returns if the sha1 and sha2 pass the equality test.</returns>
        public static bool CommitSHAEquals(string sha1, string sha2)
        {
            // Null or empty on either side never matches. When the lengths differ, the shorter
            // value is treated as an abbreviated prefix of the longer one, so "abc1234" matches
            // "abc1234def...".
            if (string.IsNullOrEmpty(sha1) || string.IsNullOrEmpty(sha2))
                return false;
            else if (sha1.Length == sha2.Length)
                return sha1.Equals(sha2);
            else if (sha1.Length < sha2.Length)
                return sha2.StartsWith(sha1); // if the Cloud AG service returns a longer hash
            else
                return sha1.StartsWith(sha2); // the user might be using a shorter hash
        }

        /// <summary>
        /// Function that checks if the name is legal.
        /// </summary>
        /// <param name="name">Parameter used to check if name is legal.</param>
        /// <param name="legalRefNameOptions">Parameter used to check lega ref name.</param>
        /// <returns>Returns is the name is legal.</returns>
        public static bool IsLegalName(string name, LegalRefNameOptions legalRefNameOptions = LegalRefNameOptions.Default)
        {
            //Per git SCM source code
            //See sha1_name.c and line 45 for refs parsing document:
            //https://raw.githubusercontent.com/git/git/master/refs.c

            //For valid character and format of ref git

            if (object.Equals(null, name))
                return false;

            // A null name has already returned false, so the length is safe to read here. An empty
            // name or one that ends in '.' is rejected outright.
            int l = name.Length;
            if (l == 0 || name[l - 1] == '.')
                return false;
            // A trailing slash is allowed only with SlashPostfix. That flag also lets the split
            // loop below accept the empty last segment that the slash produces.
            if (!legalRefNameOptions.HasFlag(LegalRefNameOptions.SlashPostfix) && name[l - 1] == '/')
                return false;

            for (int i = 0; i < l; i++)
            {
                var at = name[i];

                // Spaces are rejected unless the Spaces option is set. Slashes are rejected only
                // when NoSlashes is set, because they normally separate path segments.
                if (at == ' ' && !legalRefNameOptions.HasFlag(LegalRefNameOptions.Spaces))
                    return false;
                if (at == '/' && legalRefNameOptions.HasFlag(LegalRefNameOptions.NoSlashes))
                    return false;
                // Control characters below 0x20 and DEL are never allowed, whatever options are
                // passed.
                if (at < ' ' || at == 0x7F)
                    return false;
                if (at == '~' || at == '^' || at == ':' || at == '\\' || at == '?' || at == '[' || at == '$' ||
                    at == '(' || at == ')' || at == '*' || at == '<' || at == '>' ||
                    at == '"' || at == '|' || at == '`' || at == '{' || at == '}' ||
                    at == ';' || at == '&' || at == '!')
                    return false;

                // The pair checks look one character ahead, so the bound check keeps the final
                // character from indexing past the end. Both ".." and "@{" are rejected anywhere
                // in the name.
                if (i + 1 < l)
                {
                    if (at == '.' && name[i + 1] == '.')
                        return false;
                    if (at == '@' && name[i + 1] == '{')
                        return false;
                }
            }

            // Split never returns an empty array, so the ls == 0 test does not trigger. An input
            // such as "a//b" yields an empty middle segment, which the loop below rejects.
            var slices = name.Split('/');
            var ls = slices.Length;
            if (ls == 0)
                return false;
            for (int i = 0; i < ls; i++)
            {
                var s = slices[i];
                var ls2 = s.Length;
                if (ls2 == 0)
                {
                    // Only the last segment may be empty, and only when SlashPostfix is set. For
                    // example, "feature/" splits into ["feature", ""] and is accepted.
                    if (legalRefNameOptions.HasFlag(LegalRefNameOptions.SlashPostfix) && i == ls - 1)
                    {
                        break;
                    }
                    return false;
                }
                // Each segment is rejected if it starts with '.' or '-', or ends with ".lock". For
                // example, "a/.b", "-x" and "x.lock" all fail.
                if (s[0] == '.')
                    return false;
                if (s[0] == '-')
                    return false;
                if (s.EndsWith(".lock", StringComparison.Ordinal))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the given diff string into a list of DiffFiles
        /// </summary>
        /// <param name="lineLimit">Parameter that takes in line limit.</param>
        /// <param name="diff">Parameter that takes in diff.</param>
        /// <param name="maxFiles">Parameter that takes in max files.</param>
        /// <param name="diffEnvironment">Parameter that takes in diff environment</param>
        /// <param name="configurationManager">Parameter that takes in configurationManager</param>
        /// <returns>A list of DiffFile objects containing all changes in the diff string</returns>
        public static List<DiffFile> ParseDiffToModel(string diff, int maxFiles, DiffEnvironment diffEnvironment, IConfigurationManager configurationManager, int lineLimit = -1)
        {
            // This is a single-pass state machine over the diff text. The file and hunk currently
            // being built stay open until the next "diff" header, the next "@@" header, or the end
            // of input flushes them.
            LineEndingType currentLineEnding = default(LineEndingType);
            //store a reference to the current DiffFile whilst processing data
            DiffFile currentFile = null;
            //store a reference to the current DiffHunk whilst processing data
            IDiffHunk currentHunk = null;

            //Store the hunks for the current file
            List<IDiffHunk> hunks = null;
            //Store the hunk data for the current DiffHunk whilst processing data
            StringBuilder currentHunkData = null;
            //store line data for serialisation to model when current hunk is finished
            List<DiffHunkLine> currentHunkLines = null;
            //store hunk truncation state as we process lines
            bool hunkTruncated = false;
            //store the current before line number
            int beforeLine = 0;
            //store the current after line number
            int afterLine = 0;

            

            //Regex to determine the start of a diff section
            const string FileRegexString = @"diff --.+ a\/(.+?)\s+b\/(.+)";

            // Combined-diff headers name only one path, so this pattern is tried when the two-path
            // form does not match.
            const string MergeFileRegexString = @"diff --cc (.+)";

            //Regex to determine the start of a standard diff hunk
            const string HunkRegexString = @"\@\@\s+\-(\d+),?(\d+)?\s+\+(\d+),?(\d+)?\s+\@\@";

            //Regex to determine the start of a merge diff hunk
            const string MergeHunkRegexString = @"\@\@\@\s+\-(\d+),(\d+)\s+\-(\d+),(\d+)\s+\+(\d+),(\d+)\s+\@\@\@";

            const string OldModeRegexString = @"old mode (\d+)";

            const string NewModeRegexString = @"new mode (\d+)";

            // Truncation marker lines count toward this total, so the lineLimit budget includes
            // them.
            int totalLinesProcessed = 0;
            string previousLine = "";
            var files = new List<DiffFile>();

            // The index is advanced by GetNextLineFromString through its out argument, or by the
            // skip-ahead in the truncation branch, never by the loop header.
            for (int index = 0; index < diff.Length; )
            {
                // A lineLimit of -1 means no limit.
                if (lineLimit != -1 && totalLinesProcessed >= lineLimit)
                    break;
                var line = FileHelper.GetNextLineFromString(diff, index, out currentLineEnding, out index);
                // The line is rebuilt with the detected line ending so that RawHunk keeps the
                // ending style of the source text.
                var rawLine = line + (currentLineEnding == LineEndingType.Unix ? "\n" : "\r\n");

                // Blank lines are dropped only outside a hunk. Inside a hunk they are context
                // lines and must be kept to preserve line numbering.
                if (currentHunkData == null && line.Trim().Length == 0)
                {
                    continue;
                }

                // A leading terminal colour escape sequence is removed so that prefix detection
                // sees '+', '-' or ' ' in the first column.
                line = System.Text.RegularExpressions.Regex.Replace(line, "^\\\u001B\u001B?\\[[0-9]*[m]", "", System.Text.RegularExpressions.RegexOptions.Multiline);

                // A stray carriage return, left when the endings are mixed, is shown as a visible
                // symbol instead of breaking the rendered line.
                line = line.Replace('\r', '␍');

                line = UnicodeHelper.GetNormalizedStringFromBidiCode(line);

                //if we hit a diff section
                if (line.StartsWith("diff"))
                {
                    //if we're already processing a file grab the data
                    if (currentFile != null)
                    {
                        //if theres an open hunk save it's data
                        if (currentHunk != null)
                        {
                            // The open hunk must be closed before the file is finalised, otherwise
                            // its lines would be lost.
                            currentHunk.RawHunk = currentHunkData?.ToString() ?? string.Empty;
                            currentHunk.HunkLines = new ObservableCollection<DiffHunkLine>(currentHunkLines);
                            currentHunk.IsTruncated = hunkTruncated;
                            currentHunk = null;
                        }
                        //save the data we have in the final hunk and shove it into the file
                        if (hunks != null)
                        {
                            // A file counts as truncated if its last hunk was truncated, because
                            // truncation only ever cuts off the tail of a file.
                            currentFile.Hunks = new ObservableCollection<IDiffHunk>(hunks);
                            if (hunks.Count > 0)
                                currentFile.IsTruncated = hunks.Last().IsTruncated;
                        }
                        else
                            currentFile.Hunks = new ObservableCollection<IDiffHunk>(new List<IDiffHunk>());

                        // Resetting both references here means the flush at the end of the method
                        // will not finalise this file a second time.
                        hunks = null;
                        currentFile = null;
                    }

                    //Break if we have reached the file limit
                    if (files.Count >= maxFiles)
                        break;

                    //create a new file and reset it's data
                    currentFile = new DiffFile(diffEnvironment)
                    {
                        ChangeType = FileStatus.Modified,
                        IsBinary = false,
                        LinesAdded = 0,
                        LinesRemoved = 0
                    };

                    //grab the filename from the line
                    var regex = Regex.Matches(line, FileRegexString, RegexOptions.Compiled);
                    // The merge pattern is tried only when the two-path form fails. If neither
                    // matches, Filename stays unset.
                    if (regex.Count == 0 || regex[0].Groups.Count == 0)
                    {
                        regex = Regex.Matches(line, MergeFileRegexString, RegexOptions.Compiled);
                    }
                    if (regex.Count > 0 && regex[0].Groups.Count > 0)
                    {
                        // The b/ path is preferred. For deletions the b/ path is "/dev/null", so
                        // the a/ path is used instead.
                        var fileName = regex[0].Groups[1].Value.Trim();
                        var fileName2 = fileName;
                        if (regex[0].Groups.Count > 2)
                            fileName2 = regex[0].Groups[2].Value.Trim();
                        if (!fileName2.Equals("/dev/null"))
                            currentFile.Filename = fileName2;
                        else
                            currentFile.Filename = fileName;
                    }

                    //store the file
                    files.Add(currentFile);

                    //reset the data string
                    currentHunkData = null;
                    // Clearing the hunk buffers means body lines that arrive before the next "@@"
                    // are ignored rather than appended to the previous file.
                    currentHunkLines = null;
                    hunkTruncated = false;
                }
                else
                {
                    // The ---/+++ file headers are skipped only outside a hunk. Inside a hunk, a
                    // line such as "---x" is a removed line whose content starts with "--".
                    if ((line.StartsWith("---") || line.StartsWith("+++")) && currentHunk == null)
                    {
                        //swallow text not in a hunk.
                    }
                    //If lines change to deleted / new / renamed, inform the current file of the change
                    else if (line.StartsWith("deleted file"))
                    {
                        // The metadata lines below only update an open file. Any that appear
                        // before the first "diff" header are ignored.
                        if (currentFile != null)
                            currentFile.ChangeType = FileStatus.Deleted;
                    }
                    else if (line.StartsWith("new file"))
                    {
                        if (currentFile != null)
                            currentFile.ChangeType = FileStatus.Added;
                    }
                    else if (line.StartsWith("copy from"))
                    {
                        if (currentFile != null)
                        {
                            currentFile.ChangeType = FileStatus.Copied;
                            // The rest of the line after the keyword and its space is the previous
                            // path. For example, "copy from src/a.cs" gives "src/a.cs".
                            currentFile.PreviousFilename = line.Substring("copy from ".Length);
                        }
                    }
                    else if (line.StartsWith("rename from"))
                    {
                        if (currentFile != null)
                        {
                            currentFile.ChangeType = FileStatus.Renamed;
                            currentFile.PreviousFilename = line.Substring("rename from ".Length);
                        }
                    }

                    //If we hit a binary indicator then this diff section is flagged as binary
                    else if (line.StartsWith("GIT binary patch", StringComparison.OrdinalIgnoreCase)
                        || line.StartsWith("Binary file", StringComparison.OrdinalIgnoreCase)
                    )
                    {
                        if (currentFile != null)
                            currentFile.IsBinary = true;
                    }
                    //if this line is a DiffHunk header parse it
                    else if (line.StartsWith("@@"))
                    {
                        //if there's an existing hunk save it's data
                        if (currentHunk != null)
                        {
                            // The previous hunk is closed and its buffers cleared before the new
                            // header is parsed, so lines never carry over from one hunk to the
                            // next.
                            currentHunk.RawHunk = currentHunkData?.ToString() ?? string.Empty;
                            currentHunk.HunkLines = new ObservableCollection<DiffHunkLine>(currentHunkLines);
                            currentHunk.IsTruncated = hunkTruncated;
                            currentHunkData = null;
                            currentHunkLines = null;
                            currentHunk = null;
                        }

                        //create a new hunk for this line
                        currentHunk = new DiffHunk(currentFile);

                        //Get all regex matches for this hunk header
                        var regex = Regex.Matches(line, HunkRegexString, RegexOptions.Compiled);
                        string beforeStart, beforeEnd, afterStart, afterEnd;
                        // A missing count means one line. The end is inclusive: start + count - 1.
                        // For example, "-8,6" gives lines 8 to 13. A count of 0 with start 0 is
                        // left at 0, which avoids -1.
                        if (regex.Count > 0 && regex[0].Groups.Count >= 5)
                        {
                            //check for any matches
                            beforeStart = regex[0].Groups[1].Value; //from-file-start-line // -(8)
                            beforeEnd = regex[0].Groups[2].Value; //from-file-line-count //,(6)
                            //stop us from having an empty count
                            if (beforeEnd.Length == 0)
                                beforeEnd = "1";

                            afterStart = regex[0].Groups[3].Value; //to-file-start-line // +15,(3)
                            afterEnd = regex[0].Groups[4].Value; //to-file-line-count
                            //stop us from having an empty count
                            if (afterEnd.Length == 0)
                                afterEnd = "1";

                            //store the values
                            try
                            {
                                // Parse failures are swallowed, so a malformed number leaves the
                                // hunk with default line numbers rather than aborting the whole
                                // diff.
                                currentHunk.StartLineBefore = int.Parse(beforeStart);
                                currentHunk.EndLineBefore = currentHunk.StartLineBefore + int.Parse(beforeEnd);
                                if (currentHunk.EndLineBefore != 0)
                                    currentHunk.EndLineBefore--;

                                currentHunk.StartLineAfter = int.Parse(afterStart);
                                currentHunk.EndLineAfter = currentHunk.StartLineAfter + int.Parse(afterEnd);
                                if (currentHunk.EndLineAfter != 0)
                                    currentHunk.EndLineAfter--;
                            }
                            catch (Exception)
                            {

                            }

                        }
                        else
                        {
                            //lets see if this is possibly a merge hunk header
                            regex = Regex.Matches(line, MergeHunkRegexString, RegexOptions.Compiled);
                            // For a "@@@" combined hunk, the first parent's range becomes Before
                            // and the result range becomes After. The second parent's range,
                            // groups 3 and 4, is not used.
                            if (regex.Count > 0 && regex[0].Groups.Count >= 7)
                            {
                                //check for any matches
                                beforeStart = regex[0].Groups[1].Value; //from-file-start-line // -(8)
                                beforeEnd = regex[0].Groups[2].Value; //from-file-line-count //,(6)
                                afterStart = regex[0].Groups[5].Value; //to-file-start-line // +15,(3)
                                afterEnd = regex[0].Groups[6].Value; //to-file-line-count

                                //store the values
                                try
                                {
                                    currentHunk.StartLineBefore = int.Parse(beforeStart);
                                    currentHunk.EndLineBefore = currentHunk.StartLineBefore + int.Parse(beforeEnd);
                                    if (currentHunk.EndLineBefore != 0)
                                        currentHunk.EndLineBefore--;

                                    currentHunk.StartLineAfter = int.Parse(afterStart);
                                    currentHunk.EndLineAfter = currentHunk.StartLineAfter + int.Parse(afterEnd);
                                    if (currentHunk.EndLineAfter != 0)
                                        currentHunk.EndLineAfter--;
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }

                        //instance the hunk lines list
                        if (hunks == null)
                            hunks = new List<IDiffHunk>();

                        //add this hunk to the current file
                        hunks.Add(currentHunk);
                        // Index is one-based within the file.
                        currentHunk.Index = hunks.Count;

                        //instance the current hunk data for buffering all lines
                        currentHunkData = new StringBuilder();
                        currentHunkLines = new List<DiffHunkLine>();
                        hunkTruncated = false;

                        //setup the base line numbers for this file
                        beforeLine = currentHunk.StartLineBefore;
                        afterLine = currentHunk.StartLineAfter;

                        // When the +++ path differs from the file name taken from the diff header,
                        // it is stored as the hunk annotation.
                        if (currentHunk.File.ChangeType != FileStatus.Deleted && previousLine.StartsWith("+++"))
                        {
                            var prevLineWithoutPrefix = Regex.Replace(previousLine, @"^\+\+\+ b\/", "", RegexOptions.Multiline).Trim();
                            if (prevLineWithoutPrefix != currentFile.Filename)
                            {
                                currentHunk.HunkAnnotation = prevLineWithoutPrefix;
                            }
                        }
                    }
                    else if (line.StartsWith("old mode", StringComparison.OrdinalIgnoreCase))
                    {
                        if (currentFile != null)
                        {
                            var regex = Regex.Matches(line, OldModeRegexString, RegexOptions.Compiled);
                            if (regex.Count > 0 && regex[0].Groups.Count > 0)
                            {
                                // If TryParse fails the mode stays 0. The digits are stored as a
                                // decimal int, so "100755" becomes 100755 rather than its octal
                                // value.
                                var mode = 0;
                                Int32.TryParse(regex[0].Groups[1].Value, out mode);
                                currentFile.OldFileMode = mode;
                            }
                        }
                    }
                    else if (line.StartsWith("new mode", StringComparison.OrdinalIgnoreCase))
                    {
                        if (currentFile != null)
                        {
                            var regex = Regex.Matches(line, NewModeRegexString, RegexOptions.Compiled);
                            if (regex.Count > 0 && regex[0].Groups.Count > 0)
                            {
                                var mode = 0;
                                Int32.TryParse(regex[0].Groups[1].Value, out mode);
                                currentFile.NewFileMode = mode;
                            }
                        }
                    }
                    else
                    {
                        //if we're processsing a hunk then treat any valid line data as hunk data and not another header
                        if (currentHunkData != null && currentFile != null)
                        {
                            //store the character prefix
                            var prefix = line.Length > 0 ? line[0] : ' ';

                            //store the raw data
                            currentHunkData.Append(rawLine);

                            //Cut off the first charcter we don't need it anymore
                            var diffLine = line.Length >= 2 ? line.Substring(1) : string.Empty;

                            // convert tabs to spaces in diff. solves problem with unequal length lines
                            diffLine = FileHelper.ConvertTabsToSpaces(diffLine, configurationManager);

                            //Build the applicability of line numbers, we wont show numbers for lines not in the corresponding revisions
                            bool beforeApplicapable = true;
                            bool afterApplicapable = true;

                            // Added lines advance only the after-side number and removed lines
                            // only the before-side number. "\ No newline" advances neither.
                            if (line.StartsWith("+"))
                            {
                                currentFile.LinesAdded++;
                                beforeApplicapable = false;
                            }
                            else if (line.StartsWith("-"))
                            {
                                currentFile.LinesRemoved++;
                                afterApplicapable = false;
                            }
                            else if (line.StartsWith("\\"))
                            {
                                //'\ No newline at end of file'
                                beforeApplicapable = false;
                                afterApplicapable = false;
                            }

                            // If a deleted or added file is large, we truncate the display in SourceTree.
                            if (
                                (currentFile.ChangeType == FileStatus.Deleted && beforeLine > 100)
                                || (currentFile.ChangeType == FileStatus.Added && afterLine > 100)
                            )
                            {
                                // Add a single line break if we haven't done it yet.
                                if (beforeLine == 101 || afterLine == 101)
                                {
                                    DiffHunkLine breakLine = new DiffHunkLine()
                                    {
                                        Prefix = ' ',
                                        BeforeLineNo = string.Empty,
                                        AfterLineNo = "...",
                                        Line = "...",
                                    };
                                    currentHunkLines.Add(breakLine);
                                    totalLinesProcessed++;
                                    hunkTruncated = true;
                                }

                                beforeLine = beforeLine + 1;
                                afterLine = afterLine + 1;

                                // seek out the end of the current file.
                                int endOfHunkIndex = diff.IndexOf("\ndiff", index, StringComparison.InvariantCulture);

                                index = (endOfHunkIndex != -1 ? endOfHunkIndex + 1 : diff.Length);

                                continue;
                            }

                            // When one line of budget remains, a "..." marker uses it instead of
                            // real content. The check at the top of the loop then stops parsing.
                            if (totalLinesProcessed + 1 == lineLimit)
                            {
                                DiffHunkLine finalLine = new DiffHunkLine()
                                {
                                    Prefix = ' ',
                                    BeforeLineNo = string.Empty,
                                    AfterLineNo = "...",
                                    Line = "...",
                                };
                                currentHunkLines.Add(finalLine);
                                totalLinesProcessed++;
                                hunkTruncated = true;
                                continue;
                            }

                            //Create a new instance of DiffHunkLine and store all the relevant data for the line
                            var line2 = new DiffHunkLine();
                            line2.Prefix = prefix;
                            // The post-increment hands out the current number and then advances it
                            // only for the sides the line applies to.
                            line2.BeforeLineNo = beforeApplicapable ? string.Format("{0}", beforeLine++) : "";
                            line2.AfterLineNo = afterApplicapable ? string.Format("{0}", afterLine++) : "";
                            line2.Line = diffLine;
                            line2.RawLine = rawLine;

                            //store the line
                            currentHunkLines.Add(line2);
                            totalLinesProcessed++;
                        }
                    }
                }

                // The next "@@" header uses this line to compare its +++ path against the file
                // name.
                previousLine = line;
            }

            //Add any relevant data to finalize the diff model
            //if we're already processing a file grab the data
            if (currentFile != null)
            {
                //if theres an open hunk save it's data
                if (currentHunk != null)
                {
                    // The file still open at the end of the input is finalised the same way as one
                    // closed by a following "diff" header.
                    currentHunk.RawHunk = currentHunkData?.ToString() ?? string.Empty;
                    currentHunk.HunkLines = new ObservableCollection<DiffHunkLine>(currentHunkLines);
                    currentHunk.IsTruncated = hunkTruncated;
                    currentHunk = null;
                }

                //save the data we have in the final hunk and shove it into the file
                if (hunks != null)
                {
                    currentFile.Hunks = new ObservableCollection<IDiffHunk>(hunks);
                    if (hunks.Count > 0)
                        currentFile.IsTruncated = hunks.Last().IsTruncated;
                }
                else
                    currentFile.Hunks = new ObservableCollection<IDiffHunk>(new List<IDiffHunk>());

                hunks = null;
                currentFile = null;
            }

            return files;
        }

        #region Single Tier and Multi Tier helper methods

        /// <summary>
        /// Cloud's single tier in practice 
        /// 
        /// action    : Take the last 2 things as repo and project. anything before those don't matter
        /// 
        /// </summary>
        public static void GetSingleTierRepoSlugAndProjectFromCloneUrl(string cloneUrl, out string repoSlug, out string ownerOrProject)
        {
            repoSlug = "";
            ownerOrProject = "";

            var cleanedPathComponents = GetPathComponents(string.Empty, cloneUrl);

            // When there are fewer than two components, both outputs stay as empty strings.
            if (cleanedPathComponents.Length < 2)
                return;

            repoSlug = cleanedPathComponents[cleanedPathComponents.Length - 1];
            ownerOrProject = cleanedPathComponents[cleanedPathComponents.Length - 2];
        }

        /// <summary>
        /// Bitbucket multitier in practice
        /// 
        /// action : Take until before last 2 json's instanceUrl.path.     last one is repo. second last one is project. Anything before that is NOT project. It's midpath components.
        /// vary1  : single mid path component
        /// vary2  : double mid path components
        /// 
        /// </summary>
        public static void GetMultiTierRepoSlugAndProjectFromCloneUrl(string baseUrl, string cloneUrl, out string repoSlug, out string ownerOrProject)
        {
            repoSlug = "";
            ownerOrProject = "";

            var cleanedPathComponents = GetPathComponents(baseUrl, cloneUrl);

            if (cleanedPathComponents.Length < 2)
                return;

            repoSlug = cleanedPathComponents.Last();

            // Everything except the last component is joined with '/' to form the owner or
            // project. Components that contain '@', such as a user prefix, are dropped first.
            ownerOrProject = string.Join("/", cleanedPathComponents.Where(c => !c.Contains("@")).SkipLastN(1).ToArray());
        }

        private static string[] GetPathComponents(string baseUrl, string cloneUrl)
        {
            var val = cloneUrl;

            //Remove .git
            if (val.EndsWith(".git"))
                val = val.Substring(0, val.Length - 4);

            var actualPath = "";

            //Normalize into project/repo
            if (val.Contains("git@"))
            {
                // For SSH-form addresses with a base URL, the "git@host/path:" prefix built from
                // that URL is removed. The base path's trailing slash is trimmed first so that the
                // prefix matches.
                if (!string.IsNullOrWhiteSpace(baseUrl))
                {
                    Uri uri = new Uri(baseUrl);
                    var path = uri.LocalPath;
                    if (path != null && path.EndsWith(@"/"))
                    {
                        path = path.Substring(0, (uri.LocalPath).Length - 1);
                    }
                    actualPath = val.Replace($"git@{uri.Authority}{path}:", string.Empty);
                }
                else
                {
                    // Without a base URL, everything after the last ':' is taken as the path.
                    actualPath = val.Substring(val.LastIndexOf(":") + 1);
                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(baseUrl))
                {
                    // The base URL must match the clone address, including scheme and case, for it
                    // to be removed. A user prefix before the host is dropped when only that differs.
                    var valForBase = val.Contains(baseUrl) ? val : Regex.Replace(val, @"^([A-Za-z][A-Za-z0-9+.\-]*://)[^/@]+@", "$1");
                    actualPath = valForBase.Replace(baseUrl, string.Empty);
                }
                else
                {
                    actualPath = val;
                }
            }

            // Both '/' and ':' separate components, and empty entries are dropped, so doubled or
            // trailing separators add no empty names.
            var cleanedPathComponents = actualPath.Split(new string[] { "/", ":" }, StringSplitOptions.RemoveEmptyEntries);
            return cleanedPathComponents;
        }

        #endregion
    }
}
