/*
 * Drives the hg command-line tool for a repository: most queries build an argument list from
 * GetDefaultExeArgs, add a subcommand and its options, run it through RepoProcessFactory with
 * CustomEnvironment, and parse the text hg prints. Queries that need several values ask hg for a
 * --template whose fields are split on U+001E, with list values joined by U+001F, so names and
 * messages with spaces stay whole. Methods whose names end in Process or Processes only build
 * IRepoProcess objects for the caller to run, while the others run hg themselves and fall back to
 * an empty or default value when it fails. ExtensionsCache is the shared state: GetDefaultExeArgs
 * reads it, or calls LoadExtensions when it is null, and CheckConfig writes SourceTree's hgrc
 * before reading the extensions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.Web;

namespace SourceTree.Repo
{
    /// <summary>
    /// The shared piece of the Mercurial handler: construction, the hg command line and environment,
    /// and the queries and processes the other pieces leave out. Every query runs hg and parses its
    /// output; a failed run gives an empty result.
    /// </summary>
    public partial class RepoHandlerHg
    {
        private const string CommandLog = "log";
        private const string LogTemplateParameter = "--template";
        // rev, short node, node, parents, date, author, branch, first line; the trailing separator
        // gives the ninth (empty) field ParseLogLine expects.
        private const string LogStandardTemplate = "{rev}\u001E{node|short}\u001E{node}\u001E{parents}\u001E{date|isodatesec}\u001E{author}\u001E{branch}\u001E{desc|firstline}\u001E\n";
        // "-u" is hg's user option for log and blame, update for pull and unmark for resolve.
        private const string SearchModeAuthor = "-u";
        private const string SearchModeCommitMessage = "-k";
        private const string ConfigUiSection = "ui";
        private const string ConfigIgnoreKey = "ignore";
        private const string NullNode = "0000000000000000000000000000000000000000";

        /// <summary>
        /// Maps each FileStatus bit to an hg status filter. GetFileStatus keeps the entries whose
        /// key bit is set in the mask and drops duplicate flags, so asking for both Added and
        /// Copied passes -a once. hg status then lists the union of all the filters given.
        /// </summary>
        private static readonly Dictionary<FileStatus, string> StatusFlags = new Dictionary<FileStatus, string>
        {
            {FileStatus.Modified, "-m"}, {FileStatus.Added, "-a"}, {FileStatus.Deleted, "-r"}, {FileStatus.Missing, "-d"},
            {FileStatus.Clean, "-c"}, {FileStatus.Unknown, "-u"}, {FileStatus.Ignored, "-i"},
            {FileStatus.Renamed, "-ar"}, {FileStatus.Copied, "-a"}
        };

        /// <summary>
        /// Maps the first character of an hg status line to a FileStatus: 'R' (removed) becomes
        /// Deleted and '!' (tracked but gone from disk) becomes Missing. The indented copy-source
        /// lines from -C start with a space, are not found here, and are handled separately in
        /// GetFileStatus.
        /// </summary>
        private static readonly Dictionary<char, FileStatus> StatusCodes = new Dictionary<char, FileStatus>
        {
            {'M', FileStatus.Modified}, {'A', FileStatus.Added}, {'R', FileStatus.Deleted}, {'!', FileStatus.Missing},
            {'?', FileStatus.Unknown}, {'I', FileStatus.Ignored}, {'C', FileStatus.Clean}
        };

        /// <summary>
        /// Passes most services to the base handler and keeps only the dispatcher and the Git
        /// handler, which this class exposes as properties.
        /// </summary>
        public RepoHandlerHg(IDvcs dvcs, IInteractionsManager interactionsManager, IWebManager webManager, IDispatcher dispatcher,
                             IConfigurationManager configurationManager, IRepoProcessFactory repoProcessFactory,
                             IFailureHandler failureHandler, IApplicationManager applicationManager,
                             INotificationsManager notificationsManager, IDownloadManager downloadManager, IRepoHandler gitHandler,
                             IEnumerable<IDvcsExtension> extensions, ISecretManager secretManager,
                             IDvcsFlagNotificationsManager dvcsFlagNotificationsManager)
            : base(dvcs, interactionsManager, webManager, configurationManager, repoProcessFactory, failureHandler, applicationManager,
                   notificationsManager, downloadManager, extensions, secretManager, dvcsFlagNotificationsManager)
        {
            Dispatcher = dispatcher;
            GitHandler = gitHandler;
        }

        public IDispatcher Dispatcher { get; }

        /// <summary>
        /// The Git handler that serves Git subrepositories.
        /// </summary>
        public IRepoHandler GitHandler { get; }

        /// <summary>
        /// Read on every GetDefaultExeArgs call, so a changed setting applies to the next hg run;
        /// true when the setting is absent.
        /// </summary>
        public bool AllowGitSubrepositories => ConfigurationManager.GetSettingValue("HgAllowGitSubrepositories", true);

        /// <summary>
        /// The extensions as LoadExtensions last listed them; the command line follows this list.
        /// </summary>
        private List<DvcsExtension> ExtensionsCache { get; set; }

        #region Command line and environment
        /// <summary>
        /// Global options for every hg run: no prompts, the enabled core extensions, user extensions
        /// switched off here, and the entries of SourceTree's own hgrc (diff and merge tools, ssh).
        /// </summary>
        public List<string> GetDefaultExeArgs(string path)
        {
            // -y makes hg answer every prompt with its default, so a background run never waits
            // for input it cannot get.
            var args = new List<string> {"-y"};
            // core maps extension names to script locations; an empty location is accepted below
            // as long as the name is found.
            var core = GetCoreExtensions();
            // Uses the cached list when there is one, otherwise LoadExtensions builds it; the
            // order of this list fixes the order of the --config options.
            foreach (var ext in ExtensionsCache ?? LoadExtensions())
            {
                // An enabled user extension is left to the user's own hgrc; a disabled one is
                // forced off with the '!' value, and continue skips the core lookup in both cases.
                if (!ext.IsInternal)
                {
                    if (!ext.Enabled)
                        args.AddRange(new[] {"--config", $"extensions.{ext.Name}=!"});
                    continue;
                }

                // A core extension is looked up by its bare name first, then under hgext.; e.g.
                // "rebase" missing from core under that name is tried as "hgext.rebase", and that
                // key is what reaches the --config option.
                var key = core.ContainsKey(ext.Name) ? ext.Name : $"hgext.{ext.Name}";
                // A script that is not installed would only make hg print an import error.
                if (ext.Enabled && core.TryGetValue(key, out var location) &&
                    (string.IsNullOrEmpty(location) || FileHelper.FileExists(location)))
                    args.AddRange(new[] {"--config", $"extensions.{key}={location}"});
            }

            // Each entry of SourceTree's own hgrc becomes a key=value --config pair, placed after
            // the extension options.
            foreach (var entry in new ConfigFile(GetSourceTreeConfigFilename(), true, true).GetConfigKeysAndValuesWithSection(null))
                args.AddRange(new[] {"--config", $"{entry.Key}={entry.Value}"});

            // hg refuses to check out Git subrepositories unless subrepos.git:allowed is true, so
            // the setting is passed on every run.
            if (AllowGitSubrepositories)
                args.AddRange(new[] {"--config", "subrepos.git:allowed=true"});

            return args;
        }

        /// <summary>
        /// The global options come before the subcommand, and callers append their own options
        /// after it; e.g. GetDefaultExeArgs(path, "log") gives [-y, ...config pairs..., log].
        /// </summary>
        public List<string> GetDefaultExeArgs(string path, string cmd)
        {
            var args = GetDefaultExeArgs(path);
            args.Add(cmd);
            return args;
        }

        /// <summary>
        /// hg reads and writes UTF-8, and each extension adds its own variables (askpass helpers).
        /// </summary>
        public StringDictionary CustomEnvironment
        {
            get
            {
                // Built anew on each read. A later extension overwrites any variable an earlier
                // one set under the same key.
                var env = new StringDictionary {{"HGENCODING", "utf-8"}};
                // When DvcsExtensions is null, the environment holds only HGENCODING.
                foreach (var ext in DvcsExtensions ?? Enumerable.Empty<IDvcsExtension>())
                    foreach (var variable in ext.GetEnvVariables(Dvcs))
                        env[variable.Key] = variable.Value;
                return env;
            }
        }

        public IEnumerable<string> VerboseCommandAllowlist => DefaultVerboseCommandAllowlist;

        public string SmallIcon => "pack://application:,,/SourceTree.Api.Ui.Wpf;Component/Icons/mercurial_16x16.png";

        /// <summary>
        /// Takes a list of arguments and always uses its own context name; the global options come
        /// first.
        /// </summary>
        public IRepoProcess GetGeneralRepoProcess(List<string> args, string workingDir)
        {
            var allArgs = GetDefaultExeArgs(workingDir);
            allArgs.AddRange(args);
            return RepoProcessFactory.CreateRepoProcess(ExePath, workingDir, allArgs, CustomEnvironment, "GetGeneralRepoProcess");
        }

        /// <summary>
        /// Every hg run here that needs no special setup goes through this method, so all runs get
        /// the same global options in the same order and the same environment.
        /// </summary>
        private IRepoProcess HgProcess(string path, string context, params string[] args)
        {
            var allArgs = GetDefaultExeArgs(path);
            allArgs.AddRange(args);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, allArgs, CustomEnvironment, context);
        }

        /// <summary>
        /// Runs hg and returns its non-empty output lines, or none when it fails.
        /// </summary>
        private string[] HgLines(string path, string context, params string[] args)
        {
            // Splitting on both \r and \n and dropping empty entries handles Windows line endings
            // and blank lines; e.g. "a\r\n\r\nb" gives [a, b]. A failure is not reported, so each
            // caller sees an empty array and returns its own default.
            var process = HgProcess(path, context, args);
            process.Run();
            return process.Success
                ? process.Output.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries)
                : new string[0];
        }

        /// <summary>
        /// Logs the failure, then passes it to the shared failure handler with the same context and
        /// exit code.
        /// </summary>
        private void HandleHgFailure(string path, string context, int exitCode, string errorOutput)
        {
            Logger.LogError("{0} failed in [{1}] with {2}: {3}", context, path, exitCode, errorOutput);
            FailureHandler.HandleGeneralTaskFailure(path, context, exitCode, errorOutput, true);
        }

        /// <summary>
        /// Lets the process ask for SSH passwords, and forgets stored credentials when the remote
        /// refuses them. An alias is looked up first so host and user come from its URL.
        /// </summary>
        private void ConfigureSshAskPass(string path, string remote, IRepoProcess process)
        {
            // With no remote there is nothing to authenticate against.
            if (string.IsNullOrEmpty(remote))
                return;
            // In an existing working directory the remote may be an alias such as "default", so
            // GetUriForAlias is tried; when that gives null, the remote text itself is treated as
            // the URL.
            var url = (FileHelper.DirectoryExists(path) ? GetUriForAlias(path, remote) : null) ?? remote;
            process.ConfigureSshAskpass(ConfigurationManager.AskpassPath, AuthenticationHelper.GetUsernameFromUri(url),
                                        AuthenticationHelper.GetHostnameFromUri(url), url);
            // AuthenticationFailed is called when the remote refuses the credentials.
            process.AuthenticationFailedAction = AuthenticationFailed;
        }

        /// <summary>
        /// e.g. "-foo.txt" becomes "./-foo.txt" on Unix or ".\-foo.txt" on Windows; null and other
        /// names pass through unchanged.
        /// </summary>
        private static string SanitizeFilePath(string file)
        {
            // A name starting with '-' would be read as an option.
            return file != null && file.StartsWith("-") ? "." + Path.DirectorySeparatorChar + file : file;
        }

        /// <summary>
        /// A null list gives an empty list, so callers can append the result without a null check.
        /// </summary>
        private static List<string> SanitizeFilePaths(IEnumerable<string> files)
        {
            return (files ?? Enumerable.Empty<string>()).Select(SanitizeFilePath).ToList();
        }
        #endregion

        #region Configuration files
        private string GetGlobalHgrc()
        {
            // The user-level hgrc sits in the home directory: mercurial.ini on Windows, .hgrc
            // elsewhere.
            return FileHelper.CombinePath(ConfigurationManager.HomeDirectory, OperatingSystem.IsWindows() ? "mercurial.ini" : ".hgrc");
        }

        private string GetSourceTreeConfigFilename()
        {
            // SourceTree's own hgrc, which GetDefaultExeArgs turns into --config options.
            return FileHelper.CombinePath(ConfigurationManager.ApplicationDataFolder, "hgrc_sourcetree");
        }

        private string GetHgFlowConfigFile(string path)
        {
            var hgflow = FileHelper.CombinePath(path, ".hgflow");
            var flow = FileHelper.CombinePath(path, ".flow");
            // Prefers .hgflow; .flow is used only when it exists and .hgflow does not. When
            // neither exists, the .hgflow path is returned, so a new file gets that name.
            return FileHelper.FileExists(hgflow) || !FileHelper.FileExists(flow) ? hgflow : flow;
        }

        /// <summary>
        /// Later entries overwrite earlier ones with the same name, so reading several files in
        /// turn into one map lets the last file win.
        /// </summary>
        private static void ExtractHgExtensionsFromFile(string file, Dictionary<string, string> exts)
        {
            foreach (var entry in new ConfigFile(file, true, true).GetConfigKeysAndValuesWithSection("extensions"))
                exts[entry.Key] = entry.Value;
        }

        private void CheckExtensions()
        {
            LoadExtensions();
        }

        /// <summary>
        /// Run once Mercurial is found: writes SourceTree's own hgrc and reads the extensions.
        /// </summary>
        public void CheckConfig()
        {
            UpdateLocalConfigFile();
            CheckExtensions();
        }

        /// <summary>
        /// Always true: no per-repository check or prompt is done for hg.
        /// </summary>
        public override bool CheckConfigForRepo(string path, bool fixAndpromptUser) => true;

        public string GetGlobalConfig(string key, string section)
        {
            // Reads the user's global hgrc file directly rather than asking hg, so repository and
            // system settings do not take part.
            return new ConfigFile(GetGlobalHgrc(), true, true).GetConfigValueForKey(key, section);
        }

        public void SetGlobalConfig(string name, string value, string section)
        {
            // Each call loads the file, changes one value and saves the whole file.
            var config = new ConfigFile(GetGlobalHgrc(), true, true);
            config.SetConfigValue(name, value, section);
            config.Save();
        }

        public void RemoveGlobalConfig(string key)
        {
            // The key is removed without naming a section.
            var config = new ConfigFile(GetGlobalHgrc(), true, true);
            config.RemoveConfigValueForKey(key);
            config.Save();
        }

        private void SetGlobalIgnoreFile(string file)
        {
            // Points ui.ignore in the global hgrc at the given file.
            SetGlobalConfig(ConfigIgnoreKey, file, ConfigUiSection);
        }

        /// <summary>
        /// Appends the patterns not yet listed; a new file starts in glob syntax.
        /// </summary>
        private static void AddIgnoresToFile(IEnumerable<string> patterns, string file)
        {
            // A missing file starts with "syntax: glob", so the added patterns are read as globs;
            // an existing file keeps its own lines and syntax.
            var lines = FileHelper.FileExists(file) ? File.ReadAllLines(file).ToList() : new List<string> {"syntax: glob"};
            // e.g. an existing file holding "*.log", given [*.log, bin/, bin/], gains only "bin/".
            // When nothing is new, no write happens, so a missing file with no patterns is not
            // created.
            var added = patterns.Where(p => !lines.Contains(p)).Distinct().ToList();
            if (added.Any())
                File.WriteAllLines(file, lines.Concat(added));
        }

        /// <summary>
        /// The .hg directory inside the working copy.
        /// </summary>
        public string GetConfigPath(string repositoryPath) => FileHelper.CombinePath(repositoryPath, ".hg");

        public string GetConfigValue(string path, string name)
        {
            // hg config with a name prints that value; the first line is taken. When hg fails or
            // prints nothing, the result is null.
            var lines = HgLines(path, "GetConfigValue", "config", name);
            return lines.Length > 0 ? lines[0].Trim() : null;
        }

        /// <summary>
        /// The user hg would record for a commit here, from any of its sources (HGUSER, hgrc).
        /// </summary>
        public string GetDefaultAuthorDisplayString(string path)
        {
            // wdir() is the working-directory revision, and its author is the one a commit made
            // now would record. The result is an empty string when hg fails.
            var lines = HgLines(path, "GetDefaultAuthorDisplayString", CommandLog, "-r", "wdir()", LogTemplateParameter, "{author}\n");
            return lines.Length > 0 ? lines[0].Trim() : string.Empty;
        }

        public override Dictionary<string, string> GetRemoteRepositories(string path)
        {
            var remotes = new Dictionary<string, string>();
            // hg paths prints "name = source" per line; e.g. "default-push = ../other" maps
            // default-push to ../other. A line without " = ", or one that starts with it, is
            // skipped, and a repeated name keeps its last source.
            foreach (var line in HgLines(path, "GetRemoteRepositories", "paths"))
            {
                var separator = line.IndexOf(" = ", StringComparison.Ordinal);
                if (separator > 0)
                    remotes[line.Substring(0, separator).Trim()] = line.Substring(separator + 3).Trim();
            }
            return remotes;
        }

        private string GetDefaultPushRemote(string path)
        {
            // Pushes go to default-push when it is configured, otherwise to the default alias,
            // whether or not that alias exists.
            return GetRemoteRepositories(path).ContainsKey("default-push") ? "default-push" : "default";
        }

        /// <summary>
        /// Always an empty RemoteInfo, whatever queryRemote says.
        /// </summary>
        public RemoteInfo GetRemoteInfo(string path, string remoteName, bool queryRemote) => new RemoteInfo();

        public ToolLocation WhichOne
        {
            // The setting stores the enum as an int; -1 when unset, cast to ToolLocation as is.
            get { return (ToolLocation)ConfigurationManager.GetSettingValue(Mercurial.InstalledTypeSettingName, -1); }
            set { ConfigurationManager.SetSettingValue(Mercurial.InstalledTypeSettingName, (int)value); }
        }

        public bool SupportsStaging => false;

        public bool IsEmbeddedVersionInstalled() => Dvcs.IsEmbeddedVersionInstalled();

        public bool ValidateWorkingDirectory(string path) => Dvcs.PathRepresentsDvcsInstance(path);

        public bool ValidatePathOrUrl(string path, StringBuilder output = null)
        {
            // identify accepts a local path or a URL. An existing directory serves as the working
            // directory, and any other value runs from the temp folder.
            var process = HgProcess(FileHelper.DirectoryExists(path) ? path : Path.GetTempPath(), "ValidatePathOrUrl", "identify", path);
            // The value checked is itself the remote, so an SSH source can prompt for a password
            // during the check.
            ConfigureSshAskPass(Path.GetTempPath(), path, process);
            process.Run();
            // Appends identify's report on success or hg's error text on failure; output may be
            // null.
            output?.Append(process.Success ? process.Output : process.ErrorOutput);
            return process.Success;
        }
        #endregion

        #region Status
        /// <summary>
        /// Reads "hg summary": the parent revisions and the counts and states of its commit line,
        /// e.g. "commit: 1 modified, 2 unknown (merge)".
        /// </summary>
        public Summary Summary(string path)
        {
            // A failed run returns a Summary with default values after a warning, and skips the
            // graft, rebase and flow checks.
            var summary = new Summary();
            var process = HgProcess(path, "Summary", "summary");
            process.Run();
            if (!process.Success)
            {
                Logger.LogWarning("hg summary failed in [{0}]: {1}", path, process.ErrorOutput);
                return summary;
            }

            foreach (var line in process.Output.ToArrayOfLines())
            {
                if (line.StartsWith("parent: "))
                {
                    // e.g. "parent: 12:abc123 tip" gives "12": the text after the eight-character
                    // prefix, up to the first colon.
                    summary.parents.Add(line.Substring(8).Split(':')[0].Trim());
                }
                else if (line.StartsWith("commit: "))
                {
                    // Each "number word" pair fills one count; e.g. "commit: 1 modified, 2 unknown
                    // (merge)" sets modified to 1 and unknown to 2. Words outside the switch are
                    // ignored, and bracketed states have no number, so they never match.
                    foreach (Match count in Regex.Matches(line, @"(\d+) (\w+)"))
                    {
                        var n = uint.Parse(count.Groups[1].Value);
                        switch (count.Groups[2].Value)
                        {
                            case "modified": summary.numFilesModified = n; break;
                            case "added": summary.numFilesAdded = n; break;
                            case "removed": summary.numFilesRemoved = n; break;
                            case "renamed": summary.numFilesRenamed = n; break;
                            case "copied": summary.numFilesCopied = n; break;
                            // hg calls tracked files that are gone from disk "deleted"; this model
                            // calls them Missing.
                            case "deleted": summary.numFilesMissing = n; break;
                            case "unknown": summary.numFilesUnknown = n; break;
                            case "unresolved": summary.numFilesUnresolved = n; break;
                        }
                    }
                    // These are substring checks, so "(new branch" also matches "(new branch
                    // head)".
                    summary.isClean = line.Contains("(clean)");
                    summary.isMergeInProgress = line.Contains("(merge)");
                    summary.isNewBranch = line.Contains("(new branch");
                }
            }

            // These come from files and settings, not from hg summary, so they are set even when
            // the output has no commit line.
            summary.isGraftInProgress = IsGraftInProgress(path);
            summary.isRebaseInProgress = IsRebaseInProgress(path);
            summary.isUsingFlow = IsFlowEnabled(path);
            return summary;
        }

        /// <summary>
        /// The status is the full summary.
        /// </summary>
        public Status Status(string path) => Summary(path);

        public bool IsClean(string path) => Summary(path).isClean;

        /// <summary>
        /// hg parents prints one node per parent, so two lines mean the working copy has two
        /// parents, as during an uncommitted merge. A failure gives no lines and false.
        /// </summary>
        public bool IsMergeInProgress(string path)
        {
            return HgLines(path, "IsMergeInProgress", "parents", LogTemplateParameter, "{node}\n").Length > 1;
        }

        /// <summary>
        /// Only whether the state file exists under .hg is checked; hg is not run.
        /// </summary>
        public bool IsRebaseInProgress(string path) => FileHelper.FileExists(FileHelper.CombinePath(path, ".hg", "rebasestate"));

        public bool IsGraftInProgress(string path) => FileHelper.FileExists(FileHelper.CombinePath(path, ".hg", "graftstate"));

        /// <summary>
        /// Filepath stays relative to the repository and AbsolutePath joins it to the repository
        /// path; e.g. "src/a.cs" gives Filename a.cs and Path src.
        /// </summary>
        private static FileStatusRecord NewFileStatusRecord(string path, string file, FileStatus status)
        {
            return new FileStatusRecord
            {
                Status = status,
                Filepath = file,
                Filename = FileHelper.GetFileName(file),
                Path = FileHelper.GetDirectoryName(file),
                AbsolutePath = FileHelper.CombinePath(path, file)
            };
        }

        /// <summary>
        /// "hg status -C" for the statuses in the mask: a copy is listed with its source, and a copy
        /// whose source is removed becomes one renamed entry. Conflicts come from "hg resolve -l".
        /// hg has no staging area, so every file is in the working copy list.
        /// </summary>
        public Task<RepoFileStatus> GetFileStatus(string path, FileStatus statusMask, bool separateStaging, bool supressError = false)
        {
            // Runs on the thread pool, so the hg runs do not block the caller.
            return Task.Run(() =>
            {
                var flags = StatusFlags.Where(f => (statusMask & f.Key) != 0).Select(f => f.Value).Distinct();
                var process = HgProcess(path, "GetFileStatus", new[] {"status", "-C"}.Concat(flags).ToArray());
                process.Run();
                var records = new List<FileStatusRecord>();
                // The error reaches the failure handler unless suppressed; either way a failed run
                // yields no records from hg status.
                if (!process.Success && !supressError)
                    HandleHgFailure(path, "hg status", process.ExitCode, process.ErrorOutput);

                // last is the record added most recently, so a copy-source line attaches to the
                // entry just above it.
                FileStatusRecord last = null;
                foreach (var line in process.Success ? process.Output.ToArrayOfLines() : new string[0])
                {
                    // With -C, hg prints the source of a copy or move on its own line, indented by
                    // two spaces, under the added file; e.g. "A b.txt" then "  a.txt" makes b.txt
                    // a Copied entry with PreviousFilename a.txt.
                    if (line.StartsWith("  ") && last != null)
                    {
                        last.PreviousFilename = line.Trim();
                        last.Status = FileStatus.Copied;
                    }
                    else if (line.Length > 2 && StatusCodes.TryGetValue(line[0], out var status))
                    {
                        // The first two characters are the code and a space, so the rest is the
                        // path; lines of two characters or fewer and unknown codes are skipped.
                        records.Add(last = NewFileStatusRecord(path, line.Substring(2), status));
                    }
                }

                // ToList takes a snapshot so records can be removed inside the loop. A copy whose
                // source is also listed as removed was a move: the copy becomes Renamed and the
                // removed entry is dropped. The removed entry appears only when the mask asked for
                // removed files (-r); otherwise the copy stays Copied.
                foreach (var copy in records.Where(r => r.Status == FileStatus.Copied).ToList())
                {
                    var source = records.FirstOrDefault(r => r.Status == FileStatus.Deleted && r.Filepath == copy.PreviousFilename);
                    if (source == null)
                        continue;
                    copy.Status = FileStatus.Renamed;
                    records.Remove(source);
                }

                // hg resolve -l is run only when the mask asks for merge states.
                if ((statusMask & (FileStatus.MergeConflicted | FileStatus.MergeResolved)) != 0)
                {
                    // Each line is a state letter, a space and the path; 'U' means unresolved and
                    // any other letter is taken as resolved. A file that hg status did not list is
                    // first added as a Modified record.
                    foreach (var line in HgLines(path, "GetFileStatus", "resolve", "-l").Where(l => l.Length > 2))
                    {
                        var file = line.Substring(2);
                        var record = records.FirstOrDefault(r => r.Filepath == file);
                        if (record == null)
                            records.Add(record = NewFileStatusRecord(path, file, FileStatus.Modified));
                        record.Status = line[0] == 'U' ? FileStatus.MergeConflicted : FileStatus.MergeResolved;
                    }
                }

                // Every record goes in the working-copy list, and the staging list is always
                // empty.
                return new RepoFileStatus {stagingStatus = new List<FileStatusRecord>(), workingCopyStatus = records};
            });
        }

        public string GetCurrentRevision(string path)
        {
            // "." is the working copy's parent; the result is an empty string when hg fails.
            var lines = HgLines(path, "GetCurrentRevision", CommandLog, "-r", ".", LogTemplateParameter, "{node}\n");
            return lines.Length > 0 ? lines[0].Trim() : string.Empty;
        }

        private int CountChanges(string path, string command, string remote, bool currentBranchOnly, out bool success)
        {
            // -q makes hg print one line per changeset, so counting non-blank lines counts
            // changesets.
            var args = new List<string> {command, "-q"};
            if (currentBranchOnly)
                args.AddRange(new[] {"-b", CurrentBranch(path)});
            args.Add(remote);
            var process = HgProcess(path, command, args.ToArray());
            ConfigureSshAskPass(path, remote, process);
            process.Run();
            // hg exits with 1 when there is nothing to compare.
            success = process.Finished && (process.ExitCode == 0 || process.ExitCode == 1);
            // Exit 1 counts as success but gives 0, since there is nothing to count, and any other
            // code also gives 0. So only the success flag tells a failure apart from having no
            // changes.
            return process.ExitCode == 0 ? process.Output.ToArrayOfLines().Count(l => !string.IsNullOrWhiteSpace(l)) : 0;
        }

        public int GetOutgoingChangesCount(string fullPath, string sourceOriginal)
        {
            // Counts outgoing changesets on all branches.
            return GetOutgoingChangesCount(fullPath, sourceOriginal, false);
        }

        public int GetOutgoingChangesCount(string path, string remotepath, bool currentBranchOnly)
        {
            // The success flag is dropped, so a failed run and having nothing to push both give 0.
            return CountChanges(path, "outgoing", remotepath, currentBranchOnly, out _);
        }

        private bool GetIncomingChanges(string path, string remote, out uint incoming)
        {
            // The count is cast to uint; the return value says whether hg finished with exit code
            // 0 or 1.
            incoming = (uint)CountChanges(path, "incoming", remote, false, out var success);
            return success;
        }

        public Task<RepoDetails> GetRepoDetailsAsync(string path)
        {
            return Task.Run(() =>
            {
                // One line per changeset with author and date; a line that does not split into
                // exactly two fields is skipped.
                var commits = HgLines(path, "GetRepoDetailsAsync", CommandLog, LogTemplateParameter, "{author}\u001E{date|isodatesec}\n")
                    .Select(l => l.Split('\u001E')).Where(f => f.Length == 2).ToList();
                // A date that does not parse counts as DateTime.MinValue, which then becomes the
                // earliest date.
                var dates = commits.Select(f => DateTime.TryParse(f[1], out var d) ? d : DateTime.MinValue).ToList();
                // Authors are grouped by the exact author string and ordered by commit count,
                // largest first.
                var authors = commits.GroupBy(f => f[0]).OrderByDescending(g => g.Count())
                                     .Select(g => new RepoInfoAuthor(g.Key, g.Count())).ToList();
                var store = new DirectoryInfo(FileHelper.CombinePath(path, ".hg"));
                // The total size of every file under .hg, in KiB; e.g. files of 1024, 2048 and 512
                // bytes give 3.5. The size is 0 when .hg does not exist.
                var size = store.Exists ? store.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) / 1024f : 0;
                // With no commits, both dates are MinValue. The branch, tag and file counts each
                // take a further hg run.
                return new RepoDetails(authors, dates.Any() ? dates.Min() : DateTime.MinValue, dates.Any() ? dates.Max() : DateTime.MinValue,
                                       GetBranches(path).Count(), GetTags(path).Count, HgLines(path, "GetRepoDetailsAsync", "files").Length,
                                       commits.Count, size);
            });
        }
        #endregion

        #region Branches
        public string CurrentBranch(string path)
        {
            // hg branch prints the working directory's branch name; the result is an empty string
            // on failure.
            var lines = HgLines(path, "CurrentBranch", "branch");
            return lines.Length > 0 ? lines[0].Trim() : string.Empty;
        }

        public IEnumerable<string> GetBranches(string path)
        {
            // hg branches leaves out closed branches unless asked, so they are not counted or
            // listed here.
            return HgLines(path, "GetBranches", "branches", LogTemplateParameter, "{branch}\n").Select(l => l.Trim()).ToList();
        }

        /// <summary>
        /// Named branches, then bookmarks, each with the changeset it points at.
        /// </summary>
        public IEnumerable<BranchInfo> GetBranchesFull(string path)
        {
            // The current branch is fetched once; IsCurrent is set on the named branch whose name
            // equals it.
            var current = CurrentBranch(path);
            var branches = HgLines(path, "GetBranchesFull", "branches", LogTemplateParameter, "{branch}\u001E{node}\n")
                .Select(l => l.Split('\u001E')).Where(f => f.Length == 2)
                .Select(f => new BranchInfo {FriendlyName = f[0], Commit = f[1], IsCurrent = f[0] == current, LabelType = LabelType.Branch});
            // {active} prints True only for the active bookmark. A bookmark and a named branch can
            // both be marked current.
            var bookmarks = HgLines(path, "GetBranchesFull", "bookmarks", LogTemplateParameter, "{bookmark}\u001E{node}\u001E{active}\n")
                .Select(l => l.Split('\u001E')).Where(f => f.Length == 3)
                .Select(f => new BranchInfo {FriendlyName = f[0], Commit = f[1], IsCurrent = f[2] == "True", LabelType = LabelType.Bookmark});
            // ToList runs both hg queries now, not when the caller enumerates.
            return branches.Concat(bookmarks).ToList();
        }

        public IEnumerable<IRepoProcess> GetCheckoutBranchProcesses(string p1, string sanitisedName, string localBranch, bool p2)
        {
            // Checking out a branch is an update to its name; only the path and the name are
            // passed on.
            return GetUpdateProcesses(p1, sanitisedName, false);
        }

        /// <summary>
        /// Every hg repository's default branch is named "default", so the URL is not read.
        /// </summary>
        public string GetDefaultBranch(string url) => "default";

        public IEnumerable<string> GetRemoteBranchesForUrl(string SourcePathUrl) => new List<string>();

        private string GetFlowCurrentState(string path, string type)
        {
            // e.g. prefix "feature/" and current branch "feature/login" give "login". An empty
            // prefix, or a branch outside the prefix, gives null.
            var prefix = GetFlowPrefixes(path)[type];
            var branch = CurrentBranch(path);
            return !string.IsNullOrEmpty(prefix) && branch.StartsWith(prefix) ? branch.Substring(prefix.Length) : null;
        }

        private IEnumerable<string> GetFlowList(string path, string type, out string current)
        {
            // Names of the branches under the type's prefix, with the prefix cut off; current is
            // set even when the list is empty.
            var prefix = GetFlowPrefixes(path)[type];
            current = GetFlowCurrentState(path, type);
            return string.IsNullOrEmpty(prefix)
                ? new List<string>()
                : GetBranches(path).Where(b => b.StartsWith(prefix)).Select(b => b.Substring(prefix.Length)).ToList();
        }
        #endregion

        #region Log
        /// <summary>
        /// Labels keyed by local revision number: the head of each named branch (every head when
        /// multiple heads are wanted), tags and bookmarks.
        /// </summary>
        public Dictionary<string, List<LogLabel>> GetLabelsByRevision(string path, bool includeClosedBranches, bool includeMultipleHeads, string bundleFile = null)
        {
            var labels = new Dictionary<string, List<LogLabel>>();
            // hg's -R with a bundle file reads the bundle's changesets on top of the repository,
            // so labels of changesets not yet pulled can be shown.
            var bundle = string.IsNullOrEmpty(bundleFile) ? new string[0] : new[] {"-R", bundleFile};

            // Groups labels under their revision number, creating the list on first use.
            void Add(string rev, string node, string label, LabelType type)
            {
                if (!labels.TryGetValue(rev, out var list))
                    labels[rev] = list = new List<LogLabel>();
                list.Add(new LogLabel(label, type, rev, node));
            }

            // head() selects the heads of named branches; closed heads are left out unless asked
            // for.
            var heads = HgLines(path, "GetLabelsByRevision", bundle.Concat(new[]
                {
                    CommandLog, "-r", includeClosedBranches ? "head()" : "head() and not closed()", LogTemplateParameter,
                    "{rev}\u001E{node}\u001E{branch}\n"
                }).ToArray())
                .Select(l => l.Split('\u001E')).Where(f => f.Length == 3).ToList();
            foreach (var head in heads)
            {
                // Unless every head is wanted, only the head with the highest revision in each
                // branch is labelled; e.g. default heads at 5 and 9 label only 9. int.Parse
                // compares numerically, so 10 beats 9.
                if (includeMultipleHeads || !heads.Any(h => h[2] == head[2] && int.Parse(h[0]) > int.Parse(head[0])))
                    Add(head[0], head[1], head[2], LabelType.Branch);
            }

            // One line per tagged or bookmarked changeset and for tip; tags and bookmarks are
            // joined with U+001F so a name with spaces stays whole.
            foreach (var line in HgLines(path, "GetLabelsByRevision", bundle.Concat(new[]
                {
                    CommandLog, "-r", "tag() or bookmark() or tip", LogTemplateParameter,
                    "{rev}\u001E{node}\u001E{join(tags,'\\x1f')}\u001E{join(bookmarks,'\\x1f')}\n"
                }).ToArray()))
            {
                var fields = line.Split('\u001E');
                // Lines that do not split into four fields are skipped.
                if (fields.Length != 4)
                    continue;
                // Empty fields give no labels, so a changeset with only bookmarks adds no tags.
                foreach (var tag in fields[2].Split(new[] {'\u001F'}, StringSplitOptions.RemoveEmptyEntries))
                    Add(fields[0], fields[1], tag, LabelType.Tag);
                foreach (var bookmark in fields[3].Split(new[] {'\u001F'}, StringSplitOptions.RemoveEmptyEntries))
                    Add(fields[0], fields[1], bookmark, LabelType.Bookmark);
            }

            return labels;
        }

        public IEnumerable<LogLabel> GetAllCommitLabels(string path, LogOptions opts)
        {
            // Flattens the labels of all revisions; their order follows the dictionary.
            return GetLabelsByRevision(path, opts.HasFlag(LogOptions.IncludeClosedBranches), opts.HasFlag(LogOptions.IncludeMultipleHeads))
                .Values.SelectMany(l => l).ToList();
        }

        /// <summary>
        /// Appends the template to the caller's list, so args is changed. It must already hold the
        /// global options and "log", since it goes to the process as is.
        /// </summary>
        private List<LogRow> RunLog(string path, List<string> args, Dictionary<string, List<LogLabel>> labels)
        {
            args.Add(LogTemplateParameter);
            args.Add(LogStandardTemplate);
            // Created directly rather than through HgProcess, because args already begins with the
            // global options.
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "LogRevisions");
            process.Run();
            if (!process.Success)
            {
                HandleHgFailure(path, "hg log", process.ExitCode, process.ErrorOutput);
                return new List<LogRow>();
            }
            // Output passes through RemoveUnicodeLineSeparators before it is split into lines.
            // Empty lines, and rows that ParseLogLine returns as null, are dropped.
            return process.Output.RemoveUnicodeLineSeparators().ToArrayOfLines().Where(l => l.Length > 0)
                          .Select(l => ParseLogLine(l, labels)).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Newest first; hg has no skip, so skip + limit rows are read and the first skip dropped.
        /// </summary>
        public IEnumerable<LogRow> LogRevisions(string path, uint skip, uint limit, string branch, LogOptions opts, string authorName)
        {
            var args = GetDefaultExeArgs(path, CommandLog);
            // A limit of 0 adds no -l, so every changeset is read; e.g. skip 100 and limit 50 ask
            // hg for 150 rows, and the last 50 are returned.
            if (limit > 0)
                args.AddRange(new[] {"-l", (skip + limit).ToString()});
            if (!string.IsNullOrEmpty(branch))
                args.AddRange(new[] {"-b", branch});
            if (!string.IsNullOrEmpty(authorName))
                args.AddRange(new[] {SearchModeAuthor, authorName});
            // The labels are read before the log runs, so each parsed row can find its revision's
            // labels.
            var labels = GetLabelsByRevision(path, opts.HasFlag(LogOptions.IncludeClosedBranches), opts.HasFlag(LogOptions.IncludeMultipleHeads));
            // Skip drops rows from the newest end, which matches the newest-first order of hg log.
            return RunLog(path, args, labels).Skip((int)skip).ToList();
        }

        public IEnumerable<LogRow> LogRevisions(string path, string filename, bool followRenames, string authorName)
        {
            var args = GetDefaultExeArgs(path, CommandLog);
            // -f follows the file back through copies and renames.
            if (followRenames)
                args.Add("-f");
            if (!string.IsNullOrEmpty(authorName))
                args.AddRange(new[] {SearchModeAuthor, authorName});
            // The file name goes last, after all options.
            args.Add(SanitizeFilePath(filename));
            // Closed-branch heads are left out, and every head of an open branch is labelled.
            return RunLog(path, args, GetLabelsByRevision(path, false, true));
        }
        #endregion

        #region Commits
        public CommitDetails GetCommitDetails(string path, string revision, string bundleFile = null)
        {
            var args = new List<string>();
            if (!string.IsNullOrEmpty(bundleFile))
                args.AddRange(new[] {"-R", bundleFile});
            // desc comes last, so its line breaks and any separator characters cannot shift the
            // fields before it.
            args.AddRange(new[]
            {
                CommandLog, "-r", revision, LogTemplateParameter,
                "{rev}\u001E{node}\u001E{node|short}\u001E{author}\u001E{date|isodatesec}\u001E{join(tags,'\\x1f')}\u001E{p1node} {p2node}\u001E{desc}"
            });
            var process = HgProcess(path, "GetCommitDetails", args.ToArray());
            process.Run();
            if (!process.Success)
            {
                HandleHgFailure(path, "hg log", process.ExitCode, process.ErrorOutput);
                return null;
            }

            // Splitting into at most eight parts keeps any separator inside the message within
            // fields[7].
            var fields = process.Output.Split(new[] {'\u001E'}, 8);
            if (fields.Length != 8)
                return null;
            // A date that does not parse leaves default(DateTime).
            DateTime.TryParse(fields[4], out var date);
            // The author also fills the committer, and the one date fills both dates, since each
            // hg changeset records one of each. Parent nodes are split on the space, and entries
            // equal to NullNode are dropped.
            return new CommitDetails
            {
                revision = fields[0],
                sha = fields[1],
                shaShort = fields[2],
                author = fields[3],
                committer = fields[3],
                authorDate = date,
                commitDate = date,
                tags = fields[5].Split(new[] {'\u001F'}, StringSplitOptions.RemoveEmptyEntries),
                parents = fields[6].Split(' ').Where(p => p != NullNode).ToArray(),
                message = fields[7],
                messageFirstLine = fields[7].Split('\n')[0].TrimEnd('\r')
            };
        }

        /// <summary>
        /// "." is the working copy's parent.
        /// </summary>
        public CommitDetails GetLatestCommitDetails(string path) => GetCommitDetails(path, ".");

        public string GetCommitSHA(string path, string branchOrTag)
        {
            // Takes any revision expression hg accepts; the result is null when nothing matches or
            // hg fails.
            var lines = HgLines(path, "GetCommitSHA", CommandLog, "-r", branchOrTag, LogTemplateParameter, "{node}\n");
            return lines.Length > 0 ? lines[0].Trim() : null;
        }

        /// <summary>
        /// hg repositories get no commit message template.
        /// </summary>
        public string GetCommitMessageTemplate(string path) => string.Empty;

        public IRepoProcess GetCommitMessageFromShaProcess(string path, string sha)
        {
            // {desc} with no trailing newline gives the full message exactly as stored.
            return HgProcess(path, "GetCommitMessageFromShaProcess", CommandLog, "-r", sha, LogTemplateParameter, "{desc}");
        }

        /// <summary>
        /// Only a changeset still in the draft or secret phase has not been shared, so only then
        /// may it be amended.
        /// </summary>
        public bool IsSafeToAmendLastCommit(string path)
        {
            // hg phase -r . prints "rev: phase"; e.g. "4: draft" allows amending and "4: public"
            // does not. A line starting with "-1" means there is no commit to amend.
            var lines = HgLines(path, "IsSafeToAmendLastCommit", "phase", "-r", ".");
            return lines.Length > 0 && !lines[0].StartsWith("-1") && !lines[0].EndsWith("public");
        }

        public uint GetCommitCountSinceCommit(string path, string commit)
        {
            // (commit)::. is the commit and every descendant up to the working copy's parent, so
            // the commit itself is one line and is taken off; e.g. 4 lines give 3. A commit that
            // is not an ancestor of "." gives no lines and 0.
            var count = HgLines(path, "GetCommitCountSinceCommit", CommandLog, "-r", $"({commit})::.", LogTemplateParameter, "{rev}\n").Length;
            return count > 1 ? (uint)(count - 1) : 0;
        }

        public IRepoProcess CommitProcess(string path, string commitMessage, string useAuthor, CommitOptions opts)
        {
            return CommitProcess(path, null, commitMessage, useAuthor, opts);
        }

        /// <summary>
        /// The message goes through a file, so quotes and new lines reach hg as they are. Without
        /// files (or with CommitAll) every change is committed.
        /// </summary>
        public IRepoProcess CommitProcess(string path, IEnumerable<string> files, string commitMessage, string useAuthor, CommitOptions opts)
        {
            // The temp file is not disposed here; it is handed to the process through TempFiles.
            var message = new TempFile();
            File.WriteAllText(message.FilePath, commitMessage ?? string.Empty);
            var args = GetDefaultExeArgs(path, "commit");
            // --amend replaces the working copy's parent changeset instead of adding a new one.
            if (opts.HasFlag(CommitOptions.Amend))
                args.Add("--amend");
            if (!string.IsNullOrEmpty(useAuthor))
                args.AddRange(new[] {SearchModeAuthor, useAuthor});
            // -l makes hg read the message from the file.
            args.AddRange(new[] {"-l", message.FilePath});
            // With CommitAll no paths are given, so hg commits every change; a null files list
            // also adds no paths.
            if (!opts.HasFlag(CommitOptions.CommitAll))
                args.AddRange(SanitizeFilePaths(files));
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "CommitProcess");
            process.TempFiles = new List<TempFile> {message};
            return process;
        }
        #endregion

        #region File changes and diffs
        private List<string> DiffArgs(string path, string bundleFile, DiffOptions opts, int contextLevel)
        {
            var args = GetDefaultExeArgs(path, "diff");
            if (!string.IsNullOrEmpty(bundleFile))
                args.AddRange(new[] {"-R", bundleFile});
            // --git gives the git diff format, which shows copies, renames and binary changes; -U
            // sets the context lines, and a negative value is raised to 0.
            args.AddRange(new[] {"--git", "-U", Math.Max(contextLevel, 0).ToString()});
            if (opts.HasFlag(DiffOptions.IgnoreWhitespace))
                args.Add("-w");
            return args;
        }

        private IRepoProcess DiffProcess(string path, List<string> args, IEnumerable<string> files, string context)
        {
            // Files go after all options; with none, hg diffs every changed file in the selection.
            args.AddRange(SanitizeFilePaths(files));
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, context);
        }

        public IRepoProcess GetCommitFileDiffProcess(string path, string commit, List<string> filesToDiff, DiffOptions opts, int contextLevel, string hgBundle = null)
        {
            var args = DiffArgs(path, hgBundle, opts, contextLevel);
            // -c diffs a changeset against its first parent.
            args.AddRange(new[] {"-c", commit});
            return DiffProcess(path, args, filesToDiff, "GetCommitFileDiffProcess");
        }

        public IRepoProcess GetCommitRangeFileDiffProcess(string path, string commitFrom, string commitTo, List<string> filesToDiff, DiffOptions opts, int contextLevel, string hgBundle = null)
        {
            var args = DiffArgs(path, hgBundle, opts, contextLevel);
            // Two -r options compare the two revisions directly.
            args.AddRange(new[] {"-r", commitFrom, "-r", commitTo});
            return DiffProcess(path, args, filesToDiff, "GetCommitRangeFileDiffProcess");
        }

        public IRepoProcess GetFileDiffAgainstBaseProcess(string path, IEnumerable<string> files, DiffOptions opts, int context)
        {
            return GetFileDiffAgainstBaseProcess(path, files, null, opts, context);
        }

        public IRepoProcess GetFileDiffAgainstBaseProcess(string path, IEnumerable<string> files, string baseRevision, DiffOptions opts, int context)
        {
            var args = DiffArgs(path, null, opts, context);
            // Without a base revision, hg diffs the working copy against its parent.
            if (!string.IsNullOrEmpty(baseRevision))
                args.AddRange(new[] {"-r", baseRevision});
            return DiffProcess(path, args, files, "GetFileDiffAgainstBaseProcess");
        }

        /// <summary>
        /// Runs the diff and turns its text into records with ParseDiffToModel; a failure is
        /// reported and gives an empty list.
        /// </summary>
        private List<FileStatusRecord> FileChanges(string path, IRepoProcess process)
        {
            process.Run();
            if (process.Success)
                return ParseDiffToModel(path, process.Output, int.MaxValue);
            HandleHgFailure(path, "hg diff", process.ExitCode, process.ErrorOutput);
            return new List<FileStatusRecord>();
        }

        public IEnumerable<FileStatusRecord> GetCommitFileChanges(string path, string commit) => GetCommitFileChanges(path, commit, (string)null);

        public IEnumerable<FileStatusRecord> GetCommitFileChanges(string path, string commit, string bundleFile)
        {
            // Zero context lines and default options, since only which files changed is wanted
            // here.
            return FileChanges(path, GetCommitFileDiffProcess(path, commit, null, default(DiffOptions), 0, bundleFile));
        }

        public IEnumerable<FileStatusRecord> GetCommitRangeFileChanges(string path, string commitFrom, string commitTo) => GetCommitRangeFileChanges(path, commitFrom, commitTo, null);

        public IEnumerable<FileStatusRecord> GetCommitRangeFileChanges(string path, string commitFrom, string commitTo, string bundleFile)
        {
            return FileChanges(path, GetCommitRangeFileDiffProcess(path, commitFrom, commitTo, null, default(DiffOptions), 0, bundleFile));
        }

        /// <summary>
        /// A merge's changes are shown against its first parent.
        /// </summary>
        public IEnumerable<FileStatusRecord> GetMergeCommitFileChanges(string path, string commit, string[] parents)
        {
            // A null or empty parents array falls back to the plain commit diff; otherwise the
            // merge is diffed from its first parent.
            return parents == null || parents.Length == 0
                ? GetCommitFileChanges(path, commit)
                : GetCommitRangeFileChanges(path, parents[0], commit);
        }

        /// <summary>
        /// With a bundle, only the plain commit diff is used.
        /// </summary>
        public IEnumerable<FileStatusRecord> GetMergeCommitFileChanges(string path, string commit, string bundleFile) => GetCommitFileChanges(path, commit, bundleFile);

        /// <summary>
        /// Runs the caller's process and parses its diff; stashName takes no part.
        /// </summary>
        public IEnumerable<FileStatusRecord> GetStashFileChanges(string path, string stashName, IRepoProcess process) => FileChanges(path, process);

        public string GetDefaultMergeMessage(string path) => "Merge";
        #endregion

        #region Working copy
        public IEnumerable<IRepoProcess> AddProcesses(string path, IEnumerable<string> files)
        {
            // Paths are sanitised first, then handed to SplitTaskIfRequired with the global
            // options and subcommand, so every process it returns starts the same way.
            return SplitTaskIfRequired(path, GetDefaultExeArgs(path, "add"), ExePath, SanitizeFilePaths(files), CustomEnvironment);
        }

        public IEnumerable<IRepoProcess> AddRemoveProcesses(string path)
        {
            // addremove with no paths covers the whole working copy: it adds unknown files and
            // removes missing ones.
            return new List<IRepoProcess> {HgProcess(path, "AddRemoveProcesses", "addremove")};
        }

        public IEnumerable<IRepoProcess> RemoveProcesses(string path, IEnumerable<string> files)
        {
            return SplitTaskIfRequired(path, GetDefaultExeArgs(path, "remove"), ExePath, SanitizeFilePaths(files), CustomEnvironment);
        }

        public IEnumerable<IRepoProcess> StopTrackingProcesses(string path, IEnumerable<string> files)
        {
            // forget stops tracking the files and leaves them on disk.
            return SplitTaskIfRequired(path, GetDefaultExeArgs(path, "forget"), ExePath, SanitizeFilePaths(files), CustomEnvironment);
        }

        /// <summary>
        /// hg has no staging area, so there is nothing to unstage.
        /// </summary>
        public IEnumerable<IRepoProcess> UnstageProcesses(string path, IEnumerable<string> files) => new List<IRepoProcess>();

        public List<IRepoProcess> DiscardProcesses(string path, IEnumerable<string> files, DiscardOptions opts, string targetCommit = null)
        {
            var args = GetDefaultExeArgs(path, "revert");
            // --no-backup keeps hg from writing .orig copies of reverted files.
            args.Add("--no-backup");
            if (!string.IsNullOrEmpty(targetCommit))
                args.AddRange(new[] {"-r", targetCommit});
            return SplitTaskIfRequired(path, args, ExePath, SanitizeFilePaths(files), CustomEnvironment).ToList();
        }

        public bool IsPathIgnored(string rootRepoPath, string filePath)
        {
            // -i lists ignored files and -n prints names only, so any output line means the path
            // is ignored; a failed run gives false.
            return HgLines(rootRepoPath, "IsPathIgnored", "status", "-i", "-n", SanitizeFilePath(filePath)).Any();
        }

        private bool IsTagLocal(string path, string tagName)
        {
            // Each line is name, U+001E, type, and a tag is local when its type is "local". Whole
            // lines are compared, so a tag whose name contains another's is not confused with it.
            return HgLines(path, "IsTagLocal", "tags", LogTemplateParameter, "{tag}\u001E{type}\n").Contains($"{tagName}\u001Elocal");
        }

        /// <summary>
        /// "hg shelve --list" prints the name, then its age in brackets: "my work   (2m ago)  ...".
        /// </summary>
        private static string ParseShelveName(string name)
        {
            // The lazy .+? stops at the first run of spaces followed by "("; e.g. "my work   (2m
            // ago)" gives "my work". With no match, the trimmed text comes back, and null stays
            // null.
            var match = Regex.Match(name ?? string.Empty, @"^(.+?)\s+\(");
            return match.Success ? match.Groups[1].Value : name?.Trim();
        }
        #endregion

        #region Remotes
        public IEnumerable<IRepoProcess> GetFetchProcesses(string path, string remote, string branch, bool prune, bool tags, bool forceFetchTags)
        {
            // A fetch is a pull that leaves the working copy alone; the prune and tag options have
            // no effect here.
            return new List<IRepoProcess> {GetPullProcess(path, remote, HgPostPullMode.DoNothing, branch)};
        }

        /// <summary>
        /// A named branch is pushed with --new-branch, since it may not exist on the remote yet.
        /// </summary>
        public IRepoProcess GetPushProcess(string path, string remoteName, string branch = null, string commit = null, bool force = false)
        {
            var args = GetDefaultExeArgs(path, "push");
            if (!string.IsNullOrEmpty(branch))
                args.AddRange(new[] {"-b", branch, "--new-branch"});
            if (!string.IsNullOrEmpty(commit))
                args.AddRange(new[] {"-r", commit});
            // -f pushes even when the push would create new heads on the remote.
            if (force)
                args.Add("-f");
            // The remote name goes last; ConfigureSshAskPass resolves it as an alias when it is
            // one.
            args.Add(remoteName);
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment, "GetPushProcess");
            ConfigureSshAskPass(path, remoteName, process);
            return process;
        }

        public IEnumerable<IRepoProcess> GetPushProcesses(string path, string remote, IEnumerable<PushBranchEntry> branches, bool force = false)
        {
            // No entries push everything; otherwise there is one process per entry marked Push, so
            // a list with none marked gives no processes.
            if (branches == null || !branches.Any())
                return new List<IRepoProcess> {GetPushProcess(path, remote, null, null, force)};
            return branches.Where(b => b.Push).Select(b => GetPushProcess(path, remote, b.LocalBranch, null, force)).ToList();
        }

        public CloneOptions GetCloneOptions() => new HgCloneOptions {GetWorkingCopy = true};

        public CloneOptions GetCloneOptions(string checkoutBranch) => new HgCloneOptions {GetWorkingCopy = true, Branch = checkoutBranch};

        public CloneOptions GetCloneOptions(bool GetWorkingCopy, string Branch, string CloneToRevision, string UpdateToRevision, int CloneDepth, bool NoHardlinks, bool RecurseSubmodules)
        {
            return new HgCloneOptions
            {
                GetWorkingCopy = GetWorkingCopy, Branch = Branch, CloneToRevision = CloneToRevision, UpdateToRevision = UpdateToRevision,
                CloneDepth = CloneDepth, NoHardlinks = NoHardlinks, RecurseSubmodules = RecurseSubmodules
            };
        }

        public IRepoProcess GetCloneProcess(string source, string destinationPath, CloneOptions opts)
        {
            // hgOpts is null when opts is another CloneOptions type, and then only the shared
            // options apply.
            var hgOpts = opts as HgCloneOptions;
            var args = GetDefaultExeArgs(destinationPath, "clone");
            // -U clones without checking out a working copy.
            if (opts != null && !opts.GetWorkingCopy)
                args.Add("-U");
            // --pull copies through the pull protocol, so a local clone does not hard-link store
            // files.
            if (opts != null && opts.NoHardlinks)
                args.Add("--pull");
            if (!string.IsNullOrEmpty(opts?.Branch))
                args.AddRange(new[] {"-b", opts.Branch});
            // -r clones only that revision and its ancestors; -u picks the revision to check out
            // afterwards.
            if (!string.IsNullOrEmpty(hgOpts?.CloneToRevision))
                args.AddRange(new[] {"-r", hgOpts.CloneToRevision});
            if (!string.IsNullOrEmpty(hgOpts?.UpdateToRevision))
                args.AddRange(new[] {"-u", hgOpts.UpdateToRevision});
            // Source, then destination, after every option.
            args.Add(source);
            args.Add(destinationPath);
            // Runs from the temp folder, because the destination does not exist yet.
            var process = RepoProcessFactory.CreateRepoProcess(ExePath, Path.GetTempPath(), args, CustomEnvironment, "GetCloneProcess");
            ConfigureSshAskPass(Path.GetTempPath(), source, process);
            return process;
        }
        #endregion

        #region Graft, merge and patches
        /// <summary>
        /// Abort returns the working copy to its parent revision, ".".
        /// </summary>
        public IEnumerable<IRepoProcess> GetGraftAbortProcesses(string p) => GetUpdateProcesses(p, ".", true);

        public IRepoProcess GetGraftContinueProcess(string p) => HgProcess(p, "GetGraftContinueProcess", "graft", "--continue");

        public IRepoProcess ApplyPatchFromFileProcess(string path, string patchFile, PatchMode mode, bool reverse, DiffOptions opts, int stripLevel = 0, string basePath = null, bool dryRun = false)
        {
            // reverse and opts are not passed on; GetApplyPatchProcess gets the path, file, base
            // path, strip level, mode and dry-run flag.
            return GetApplyPatchProcess(path, patchFile, basePath, stripLevel, mode, dryRun);
        }

        public void ApplyPatchFromFile(string path, string patchFile, PatchMode mode, bool reverse, DiffOptions opts, int stripLevel = 0, string basePath = null, bool dryRun = false)
        {
            var process = ApplyPatchFromFileProcess(path, patchFile, mode, reverse, opts, stripLevel, basePath, dryRun);
            // Runs the patch and sends a failure to the failure handler; nothing is returned.
            if (!process.Run())
                HandleHgFailure(path, "hg import", process.ExitCode, process.ErrorOutput);
        }

        public void ApplyPatch(string path, string patchText, PatchMode mode, bool reverse, DiffOptions opts)
        {
            // The temp file is disposed whether the patch applies or fails.
            using (var patch = new TempFile())
            {
                File.WriteAllText(patch.FilePath, patchText);
                // Strip level 1 drops the first path component, such as a/ and b/ in git-style
                // diffs.
                ApplyPatchFromFile(path, patch.FilePath, mode, reverse, opts, 1);
            }
        }
        #endregion

        #region Subrepositories
        /// <summary>
        /// Entries of .hgsub ("path = [git]source"), with the revision .hgsubstate records.
        /// </summary>
        public List<SubmoduleRecord> ListSubmodules(string path)
        {
            var records = new List<SubmoduleRecord>();
            var hgsub = FileHelper.CombinePath(path, ".hgsub");
            if (!FileHelper.FileExists(hgsub))
                return records;

            var stateFile = FileHelper.CombinePath(path, ".hgsubstate");
            // .hgsubstate lines are "revision path". Grouped by path, the last line wins; e.g. two
            // lines for lib keep the later revision.
            var state = (FileHelper.FileExists(stateFile) ? File.ReadAllLines(stateFile) : new string[0])
                .Select(l => l.Split(new[] {' '}, 2)).Where(f => f.Length == 2)
                .GroupBy(f => f[1].Trim()).ToDictionary(g => g.Key, g => g.Last()[0]);
            // Each .hgsub entry is "local path = source".
            foreach (var entry in new ConfigFile(hgsub, false, false).GetConfigKeysAndValuesWithSection(null))
            {
                var source = entry.Value;
                var type = RepoType.Mercurial;
                // "[git]" and "[svn]" are both five characters, which Substring(5) cuts; e.g.
                // "[git]../lib" gives source ../lib and type Git. A source with no prefix is
                // Mercurial.
                if (source.StartsWith("[git]"))
                    type = RepoType.Git;
                else if (source.StartsWith("[svn]"))
                    type = RepoType.Subversion;
                if (type != RepoType.Mercurial)
                    source = source.Substring(5);
                // A subrepository missing from .hgsubstate gets a null commit.
                state.TryGetValue(entry.Key, out var commit);
                records.Add(new SubmoduleRecord {localPath = entry.Key, sourceOriginal = source, sourceLocal = source, commit = commit, repoType = type});
            }
            return records;
        }

        public IEnumerable<IRepoProcess> GetAddSubmoduleProcesses(string path, string localPath, string source, string branch, bool recurse)
        {
            // Defaults the subrepository type to Mercurial.
            return GetAddSubmoduleProcesses(path, localPath, source, RepoType.Mercurial, branch, recurse);
        }

        public IEnumerable<IRepoProcess> GetRemoveSubmoduleProcesses(string repoPath, string subpath, bool force)
        {
            // The removal happens at once instead of as returned work, so the returned list is
            // empty.
            RemoveSubmodule(repoPath, subpath, force);
            return new List<IRepoProcess>();
        }
        #endregion

        #region Not available with Mercurial
        /// <summary>
        /// Subtrees, Subversion interop and large files are not offered for hg; each member below
        /// returns null, false, true, an empty list or a default value.
        /// </summary>
        public IRepoProcess GetAddSubtreeProcess(string p, string relativePrefixPath, string SourcePathUrl, string Refspec, bool SquashCommits) => null;

        public bool HasSvnInterop(string path) => false;

        public IEnumerable<IRepoProcess> GetSvnDCommitProcesses(string path, string dcommitbranch) => new List<IRepoProcess>();

        public IRepoProcess GetSvnCloneProcess(string source, string destination, int svnStartRevision = 0, string authorMapFile = null) => null;

        public IRepoProcess GetSvnBranchProcess(string p, string sanitisedName) => null;

        public string GetSvnUrl(string path) => null;

        public bool GitSvnIsSafeToEditLastCommit(string path) => true;

        public bool ValidateSvnUrl(string s, StringBuilder svnoutput) => false;

        public bool CheckLargeFilesInstalled(bool fixAndpromptUser) => false;

        public string GetLargeFileSupportInstallationStatusMessage(Version version) => string.Empty;

        public Version GetLargeFileSupportVersion() => new Version();

        public IEnumerable<IRepoProcess> LargeFilesPullProcesses(string path) => new List<IRepoProcess>();

        public IEnumerable<IRepoProcess> LargeFilesPullProcesses(string path, string remote) => new List<IRepoProcess>();

        public IEnumerable<IRepoProcess> LargeFilesFetchProcesses(string path, string remote) => new List<IRepoProcess>();

        public IEnumerable<IRepoProcess> LargeFilesCheckoutProcesses(string path) => new List<IRepoProcess>();

        public IEnumerable<IRepoProcess> LargeFilesPruneProcesses(string path, bool verifyRemote) => new List<IRepoProcess>();
        #endregion
    }
}
