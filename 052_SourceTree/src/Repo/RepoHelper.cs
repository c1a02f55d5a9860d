using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Input;
using SourceTree.Configuration;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Properties;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.ViewModel;
using SourceTree.Web;

namespace SourceTree.Repo
{
    /// <summary>
    /// Repository tasks the dialogs share: the processes for staging, unstaging and discarding files,
    /// the merge conflict check after a process, and commit details laid out for reading.
    /// </summary>
    public static class RepoHelper
    {
        /// <summary>
        /// Builds one list in which the add processes for non-deleted paths come before the remove
        /// processes for deleted ones. For example, a.txt Modified and b.txt Deleted give added
        /// [a.txt] and removed [b.txt].
        /// </summary>
        public static IEnumerable<IRepoProcess> StageFilesProcesses(this IEnumerable<FileStatusRecord> records, Repository repo)
        {
            // With no usable path the result is an empty list rather than null, unlike
            // DiscardFilesProcesses.
            var files = PathsOf(records);
            if (files.Count == 0)
                return new List<IRepoProcess>();
            // Deleted files go to the remove processes instead of the add processes.
            var removed = records.Where(r => r != null && r.Status == FileStatus.Deleted).Select(r => r.Filepath).ToList();
            var processes = new List<IRepoProcess>();
            // Except also drops repeats, so each remaining path is added once.
            var added = files.Except(removed).ToList();
            if (added.Count > 0)
                processes.AddRange(repo.Handler.AddProcesses(repo.Path, added));
            if (removed.Count > 0)
                processes.AddRange(repo.Handler.RemoveProcesses(repo.Path, removed));
            return processes;
        }

        /// <summary>
        /// Hands every distinct path to the handler in one call, or returns an empty list when
        /// there are none.
        /// </summary>
        public static IEnumerable<IRepoProcess> UnstageFilesProcesses(this IEnumerable<FileStatusRecord> records, Repository repo)
        {
            var files = PathsOf(records);
            return files.Count == 0 ? new List<IRepoProcess>() : repo.Handler.UnstageProcesses(repo.Path, files);
        }

        /// <summary>
        /// The processes that discard the changes to the files, or null when there is nothing to
        /// discard or the handler fails to give them (the user is told).
        /// </summary>
        public static IEnumerable<IRepoProcess> DiscardFilesProcesses(IEnumerable<string> files, Repository repo, DiscardOptions opts, INotificationsManager notificationsManager)
        {
            // A null sequence counts as empty, and blank or repeated names are dropped before the
            // handler sees them.
            var list = (files ?? Enumerable.Empty<string>()).Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList();
            // Null rather than an empty list means nothing is run, so callers test for null.
            if (list.Count == 0 || repo?.Handler == null)
                return null;
            try
            {
                var processes = repo.Handler.DiscardProcesses(repo.Path, list, opts);
                // An empty process list is turned into null as well, so callers have a single
                // "nothing to do" case.
                return processes != null && processes.Count > 0 ? processes : null;
            }
            catch (Exception ex)
            {
                // Any handler exception becomes an error dialog with the full message; with no
                // notifications manager it is swallowed silently.
                notificationsManager?.ShowNotificationDialog(Localisation.Labels.Error, ex.FullExceptionMessage());
                return null;
            }
        }

        /// <summary>
        /// A process dialog's veto: when files are left unresolved it stays open and reports merge
        /// conflicts.
        /// </summary>
        public static bool CheckForMergeConflictsAndVetoCloseProcessDialog(ProcessDialogViewModel mdl, out bool decision, out int returncode)
        {
            var repo = mdl?.Repository;
            // Asks the handler for a fresh summary; one unresolved file is enough to veto closing.
            if (repo?.Handler != null && repo.Handler.Summary(repo.Path).numFilesUnresolved > 0)
            {
                decision = true;
                returncode = AbstractDialogViewModel.ReturnCodeMergeConflicts;
                return true;
            }

            // Both out values are set on every path; a null model, repository or handler means no
            // veto and the Ok code.
            decision = false;
            returncode = AbstractDialogViewModel.ReturnCodeOk;
            return false;
        }

        /// <summary>
        /// False when the handler finds files too large to commit and the user does not go on.
        /// </summary>
        public static bool CheckForOversizedFiles(IEnumerable<string> files, Repository repo)
        {
            // Without a handler the check passes, so the caller goes on as if no file were too
            // large.
            return repo?.Handler == null || repo.Handler.CheckForOversizedFiles(files, repo);
        }

        /// <summary>
        /// The folder a clone of the URL goes to by default: the default project folder (else the
        /// home folder) and the URL's last part without ".git".
        /// </summary>
        /// <summary>
        /// Bitbucket or GitHub by the clone URL's host (https or ssh form); None for any other host.
        /// </summary>
        public static RemoteProjectLinkType GetRemoteProjectLinkTypeFromCloneUrl(string url)
        {
            string host = GetCloneUrlHostAndPath(url, out _);
            if (host == null)
                return RemoteProjectLinkType.None;
            if (host.Equals("bitbucket.org", StringComparison.OrdinalIgnoreCase))
                return RemoteProjectLinkType.Bitbucket;
            return host.Equals("github.com", StringComparison.OrdinalIgnoreCase) ? RemoteProjectLinkType.GitHub : RemoteProjectLinkType.None;
        }

        /// <summary>
        /// Owner and repository of a clone URL ("https://host/owner/repo.git", "git@host:owner/repo.git");
        /// projLink is "owner/repo", empty when the path has no two parts.
        /// </summary>
        public static void GetRemoteProjectLinkDetailsFromCloneUrl(string url, out string owner, out string repo, out string projLink)
        {
            // Every out value is reset first, so each early return leaves empty strings rather
            // than nulls.
            owner = repo = projLink = string.Empty;
            if (GetCloneUrlHostAndPath(url, out string path) == null)
                return;
            var parts = path.Trim('/').Split('/');
            if (parts.Length < 2)
                return;
            owner = parts[parts.Length - 2];
            repo = parts[parts.Length - 1];
            if (repo.EndsWith(".git", StringComparison.OrdinalIgnoreCase))
                repo = repo.Substring(0, repo.Length - 4);
            projLink = owner + "/" + repo;
        }

        /// <summary>
        /// The link of a project on the host of one of the accounts, or null when no account's host serves it.
        /// </summary>
        public static RepositoryRemoteProjectLink GetRemoteProjectLinkFromCloneUrl(string url, IEnumerable<IAccount> accounts)
        {
            string host = GetCloneUrlHostAndPath(url, out _);
            // The first account whose host domain equals the URL's host, ignoring case, is chosen;
            // null accounts give null.
            var account = host == null ? null : accounts?.FirstOrDefault(a => host.Equals(a.HostInstance?.Domain, StringComparison.OrdinalIgnoreCase));
            if (account == null)
                return null;
            GetRemoteProjectLinkDetailsFromCloneUrl(url, out _, out _, out string projLink);
            // A URL on a known host whose path lacks owner and repo still gives no link.
            if (string.IsNullOrEmpty(projLink))
                return null;
            // Any host other than Bitbucket or GitHub is taken to be a Stash server, because an
            // account already vouches for it.
            return new RepositoryRemoteProjectLink
            {
                Type = GetRemoteProjectLinkTypeFromCloneUrl(url) == RemoteProjectLinkType.None ? RemoteProjectLinkType.Stash : GetRemoteProjectLinkTypeFromCloneUrl(url),
                BaseUrl = account.HostInstance.BaseUrl,
                AccountId = account.Id,
                Identifier = projLink,
                Username = account.Credentials?.Username,
                CloneUrl = url
            };
        }

        /// <summary>
        /// The query parameters of a program link ("sourcetree://cloneRepo?cloneUrl=...&amp;ref=..."), unescaped;
        /// the part before "?" is given as "action".
        /// </summary>
        public static Dictionary<string, string> ParseParametersFromCloneURL(string url)
        {
            // Keys ignore case, so "CLONEURL" and "cloneUrl" are the same key, and a later
            // duplicate overwrites an earlier one.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
            string rest = schemeEnd < 0 ? url : url.Substring(schemeEnd + 3);
            int query = rest.IndexOf('?');
            result["action"] = (query < 0 ? rest : rest.Substring(0, query)).Trim('/');
            if (query < 0)
                return result;
            foreach (var pair in rest.Substring(query + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                // Pairs with no "=" or an empty key are skipped. '+' becomes a space only in
                // values, and before unescaping, so "%2B" survives as a literal plus.
                if (eq > 0)
                    result[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// The project link named by a program link's parameters: cloneUrl, type (bitbucket, github, stash), baseUrl.
        /// </summary>
        public static RepositoryRemoteProjectLink ParseFromCloneUrlParameters(Dictionary<string, string> parameters)
        {
            // A missing key leaves its value null. An empty baseUrl is stored as null, not as an
            // empty string.
            parameters.TryGetValue("cloneUrl", out string cloneUrl);
            parameters.TryGetValue("type", out string type);
            parameters.TryGetValue("baseUrl", out string baseUrl);
            var link = new RepositoryRemoteProjectLink { CloneUrl = cloneUrl, BaseUrl = string.IsNullOrEmpty(baseUrl) ? null : baseUrl };
            // Enum.TryParse ignores case; a missing or unparsable type falls back to the type
            // derived from the clone URL's host.
            link.Type = Enum.TryParse(type, true, out RemoteProjectLinkType t) ? t : GetRemoteProjectLinkTypeFromCloneUrl(cloneUrl ?? string.Empty);
            GetRemoteProjectLinkDetailsFromCloneUrl(cloneUrl ?? string.Empty, out _, out _, out string projLink);
            // Identifier is empty when the clone URL has no owner/repo pair.
            link.Identifier = projLink;
            return link;
        }

        /// <summary>
        /// Returns the host and sets path, or returns null with path null when no host is found. An
        /// absolute URI with a host wins; otherwise the "user@host:path" form is read.
        /// </summary>
        private static string GetCloneUrlHostAndPath(string url, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(url))
                return null;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !string.IsNullOrEmpty(uri.Host))
            {
                path = uri.AbsolutePath;
                return uri.Host;
            }
            int at = url.IndexOf('@');
            int colon = url.IndexOf(':', at + 1);
            if (colon < 0)
                return null;
            path = url.Substring(colon + 1);
            return url.Substring(at + 1, colon - at - 1);
        }

        /// <summary>
        /// The base folder is the DefaultProjectFolder setting, else the configuration's home
        /// directory, else the user profile folder.
        /// </summary>
        public static string GetDefaultCloneDestination(string cloneUrl, IConfigurationManager configurationManager = null)
        {
            var root = Settings.Default.DefaultProjectFolder;
            if (string.IsNullOrEmpty(root))
                root = configurationManager?.HomeDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var name = (cloneUrl ?? string.Empty).Trim().TrimEnd('/', '\\');
            name = name.Substring(Math.Max(name.LastIndexOfAny(new[] { '/', '\\', ':' }) + 1, 0));
            if (name.EndsWith(".git", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 4);
            // An empty name, as from a null URL, yields the base folder itself.
            return string.IsNullOrEmpty(name) ? root : Path.Combine(root, name);
        }

        public static FlowDocument CommitDetailsToFlowDocument(CommitDetails details, Repository repository, ICommand commitLinkCommand,
            IDispatcher dispatcher, IWebManager webManager, IConfigurationManager configurationManager)
        {
            var doc = new FlowDocument();
            // A null commit gives an empty document rather than null.
            if (details == null)
                return doc;
            var header = new Paragraph();
            AddLine(header, "Commit: ", details.sha);
            var parents = new Paragraph(new Run("Parents: "));
            // Parents show their first 10 characters, but each hyperlink passes the full hash to
            // commitLinkCommand.
            foreach (var parent in details.parents ?? new string[0])
            {
                parents.Inlines.Add(new Hyperlink(new Run(parent.Length > 10 ? parent.Substring(0, 10) : parent)) { Command = commitLinkCommand, CommandParameter = parent });
                parents.Inlines.Add(new Run(" "));
            }
            header.Inlines.Add(new LineBreak());
            AddLine(header, "Author: ", details.author);
            header.Inlines.Add(new LineBreak());
            // "F" is the full date and time pattern of the current culture.
            AddLine(header, "Date: ", details.authorDate.ToString("F"));
            // A committer line appears only when it is set and differs from the author.
            if (!string.IsNullOrEmpty(details.committer) && details.committer != details.author)
            {
                header.Inlines.Add(new LineBreak());
                AddLine(header, "Committer: ", details.committer);
            }
            // Block order is header, then the parents line, then the message.
            doc.Blocks.Add(header);
            doc.Blocks.Add(parents);
            doc.Blocks.Add(new Paragraph(new Run(details.message ?? string.Empty)));
            return doc;
        }

        /// <summary>
        /// A null end commit leaves an empty value after its label rather than failing.
        /// </summary>
        public static FlowDocument CommitRangeDetailsToFlowDocument(CommitDetails from, CommitDetails to)
        {
            var doc = new FlowDocument();
            var paragraph = new Paragraph();
            AddLine(paragraph, "First: ", Describe(from));
            paragraph.Inlines.Add(new LineBreak());
            AddLine(paragraph, "Last: ", Describe(to));
            doc.Blocks.Add(paragraph);
            return doc;
        }

        /// <summary>
        /// The short hash falls back to the full one, giving e.g. "abc1234 Fix typo (author)".
        /// </summary>
        private static string Describe(CommitDetails details) => details == null ? string.Empty : $"{details.shaShort ?? details.sha} {details.messageFirstLine} ({details.author})";

        /// <summary>
        /// Adds no line break, so callers insert LineBreak between entries; a null value shows as
        /// empty.
        /// </summary>
        private static void AddLine(Paragraph paragraph, string label, string value)
        {
            paragraph.Inlines.Add(new Bold(new Run(label)));
            paragraph.Inlines.Add(new Run(value ?? string.Empty));
        }

        private static List<string> PathsOf(IEnumerable<FileStatusRecord> records)
        {
            // Distinct keeps first-seen order and compares paths case-sensitively; null records
            // and empty paths are dropped.
            return (records ?? Enumerable.Empty<FileStatusRecord>()).Where(r => r != null && !string.IsNullOrEmpty(r.Filepath)).Select(r => r.Filepath).Distinct().ToList();
        }
    }
}
