/*
 * Declares the contracts a version-control backend must meet, split into small capability
 * interfaces for configuration, diff, fetch, flow, ignore, large files, log, merge, patch, rebase,
 * stash, status, submodules, subtrees, SVN, tags, terminal, update and more. ICoreSupport and then
 * IRepoHandler combine these by interface inheritance. IRepositoryManager picks a RepoType for a
 * path and holds the collections of known repositories. The repository path is passed into each
 * call rather than stored as a property of these interfaces. Many members return an IRepoProcess
 * or a sequence of them instead of a finished outcome, while others return data directly or act
 * with no result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using SourceTree.Utils;
using SourceTree.Model;
using System.Collections.Specialized;
using SourceTree.Model.Dvcss;
using System.Diagnostics;

namespace SourceTree.Repositories
{
    /// <summary>
    /// Per-backend setup and repository settings: backend identity (RepositoryType,
    /// RepositoryTypeName, WhichOne), path and URL validation, ignore files, user identity,
    /// remotes, proxy and config values. Instance-wide settings such as global ignores, global user
    /// details and proxy take no path, while repository-level ones take the repository path first.
    /// </summary>
    public interface
    IConfigurationSupport
    {
        RepoType RepositoryType {get; }
        string RepositoryTypeName {get; }
        string BasePath { get; }
        string DetachedBranchText { get; }
        IDvcsInstallationConfiguration Configuration { get; }
        StringDictionary CustomEnvironment { get; }
        /// <summary>
        /// The only settable member of this interface; every other member is read-only or a method.
        /// </summary>
        ToolLocation WhichOne { get; set; }
        bool SupportsStaging { get; }
        bool ValidateWorkingDirectory(string path);
        /// <summary>
        /// The optional output builder defaults to null, so callers that need no messages may omit
        /// it; a caller that wants the details passes its own StringBuilder.
        /// </summary>
        bool ValidatePathOrUrl(string path, StringBuilder output = null);
        string GetConfigPath(string repositoryPath);
        void UpdateGlobalIgnoreFile();
        void UpdateLocalConfigFile();

        void SetupLineEndingHandling(string isAutoCrlf);

        string GetGlobalIgnoreFile();
        bool CheckCalling();
        Dictionary<string, string> GetRemoteRepositories(string path);
        string GetDefaultAuthorDisplayString(string path);
        /// <summary>
        /// Both values come back through out parameters and success through the bool, so callers
        /// should check the return value before relying on gitname and gitemail.
        /// </summary>
        bool GetGlobalUserDetails(out string gitname, out string gitemail);
        void SetGlobalUserDetails(string name, string email);
        string IgnoreFilename { get; }
        string GetRepositoryIgnoreFilename(string path);
        bool GetRepositoryUserInformation(string path, out string username, out string email);
        void SetRemotePaths(string path, Dictionary<string, string> remotes);
        void SetRepositoryUserInformation(string path, string userFullName, string userEmail);
        string GetRepoConfigFilename(string path);
        /// <summary>
        /// Lets the caller choose between the two removal routes below: GetRemoveRemoteProcess
        /// returns a process for the removal, while RemoveRemote returns nothing.
        /// </summary>
        bool IsRemoveRemoteDoneWithProcess();
        IRepoProcess GetRemoveRemoteProcess(string path, string remote);
        void RemoveRemote(string path, string remote);
        void RenameRemote(string path, string remote, string newName);
        bool IsEmbeddedVersionInstalled();
        string GetVersionNumber();
        void AddGlobalIgnore(string filenameOrPattern);
        void AddIgnore(string path, string filenameOrPattern);
        void AddGlobalIgnores(IEnumerable<string> filenamesOrPatterns);
        void AddIgnores(string path, IEnumerable<string> filenamesOrPatterns);
        bool IsGlobalIgnoreConfigured();
        void ConfigureDefaultGlobalIgnore();
        /// <summary>
        /// The password is passed as a SecureString rather than a plain string; ClearProxySettings
        /// is the counterpart and takes no arguments.
        /// </summary>
        void SetProxySettings(string server, int port, string username, System.Security.SecureString password);
        void ClearProxySettings();
        SourceTree.Repo.RemoteInfo GetRemoteInfo(string path, string remoteName, bool queryRemote);

        /// <param name="path">path of the repository</param>
        /// <param name="name">name of the configuration knob without location metadata of configuration info</param>
        string GetConfigValue(string path, string name);

        /// <summary>
        /// Gets the commit template content by combining config value and local file content. Used for
        /// determining whether commit template affects ability to cancel commit.
        /// </summary>
        string GetCommitTemplateContent(string repoPath);

        /// <summary>
        /// Returns configs that may be dangerous because they can cause the system to execute shell commands. 
        /// </summary>
        string GetDangerousConfigValue(string path);
    }

    /// <summary>
    /// Gathers the everyday operations (init, fetch, commit, pull, push, clone, merge, log, tag,
    /// stash, branch, diff, status, update, graft, file interaction, archive, search, strip, move,
    /// cherry-pick) into one contract. Because IRepoHandler inherits it, every handler exposes all
    /// of these plus the members declared here.
    /// </summary>
    public interface
    ICoreSupport : IInitSupport, IFetchSupport, ICommitSupport, IPullSupport,
        IPushSupport, ICloneSupport, IMergeSupport, ILogSupport, ITagSupport,
        IStashSupport, IBranchSupport, IDiffSupport, IStatusSupport,
        IUpdateSupport, IGraftSupport, IFileInteractionSupport, IArchiveSupport, ISearchSupport,
        IStripSupport, IMoveSupport, ICherryPickSupport
    {
        /// <summary>
        /// General entry point that returns an IRepoProcess for an arbitrary argument list and
        /// working directory, for commands that have no dedicated method.
        /// </summary>
        IRepoProcess GetGeneralRepoProcess(List<string> args, string workingDir);
        /// <summary>
        /// Setting and reading take a name or key plus a section, but RemoveGlobalConfig takes only
        /// the key.
        /// </summary>
        void SetGlobalConfig(string name, string value, string section);
        string GetGlobalConfig(string key, string section);
        void RemoveGlobalConfig(string key);
        /// <summary>
        /// The two overloads differ only by the cmd argument; they return a mutable
        /// List&lt;string&gt;, so callers can append command-specific arguments after the defaults.
        /// </summary>
        List<string> GetDefaultExeArgs(string path);
        List<string> GetDefaultExeArgs(string path, string cmd);
        IDvcs Dvcs { get; }
        IEnumerable<string> VerboseCommandAllowlist { get; }
        string SmallIcon { get; }
    }

    /// <summary>
    /// Diff processes for a single commit, for a commit range, or for working files against a base.
    /// The hgBundle parameter is optional and defaults to null, so callers that have no bundle can
    /// leave it out.
    /// </summary>
    public interface IDiffSupport
    {
        IRepoProcess GetCommitFileDiffProcess(string path, string commit, List<string> filesToDiff, DiffOptions opts, int contextLevel, string hgBundle = null);
        IRepoProcess GetCommitRangeFileDiffProcess(string path, string commitFrom, string commitTo, List<string> filesToDiff, DiffOptions opts, int contextLevel, string hgBundle = null);
        IRepoProcess GetFileDiffAgainstBaseProcess(string path, IEnumerable<string> files, DiffOptions opts, int context);
        /// <summary>
        /// Adds an explicit baseRevision; the overload above leaves the base to the implementation.
        /// </summary>
        IRepoProcess GetFileDiffAgainstBaseProcess(string path, IEnumerable<string> files, string baseRevision, DiffOptions opts, int context);
    }

    /// <summary>
    /// User and core extensions come back as dictionaries keyed by name, and enabled and disabled
    /// extensions as HashSets, so duplicate names collapse into one entry.
    /// </summary>
    public interface IExtensionSupport
    {
        Dictionary<string, string> GetUserExtensions();
        HashSet<string> GetEnabledUserExtensions();
        Dictionary<string, string> GetCoreExtensions();
        HashSet<string> GetDisabledInternalExtensions();
        /// <summary>
        /// Takes the enabled and disabled sets together in one call; SaveExtensions is declared
        /// separately and takes no arguments.
        /// </summary>
        void SetUserExtensionsEnabled(HashSet<string> enabledExtSet, HashSet<string> disabledExtSet);
        void SaveExtensions();

        List<DvcsExtension> LoadExtensions();
    }

    /// <summary>
    /// ConfigureDiffTool sets the command and arguments, and the GetExternalDiffProcess overloads
    /// pick the comparison by argument types. The options come with an optional baseCommit, and the
    /// string-only forms take one commit or a commitFrom/commitTo pair; stashes have their own
    /// method.
    /// </summary>
    public interface IExternalDiffSupport
    {
        void ConfigureDiffTool(string cmd, string args);
        IRepoProcess GetExternalDiffProcess(string path, string file, DiffOptions opts);
        IRepoProcess GetExternalDiffProcess(string path, string file, string baseCommit, DiffOptions opts);
        IRepoProcess GetStashExternalDiffProcess(string path, string file, string stashName);
        /// <summary>
        /// A call with three strings binds to this overload and one with four strings to the next,
        /// because the other overloads need a DiffOptions argument.
        /// </summary>
        IRepoProcess GetExternalDiffProcess(string path, string file, string commit);
        IRepoProcess GetExternalDiffProcess(string path, string file, string commitFrom, String commitTo);
    }

    public interface IFetchSupport
    {
        /// <summary>
        /// Returns a sequence of processes rather than one, so a single fetch request can expand
        /// into several steps; prune, tags and forceFetchTags are independent flags.
        /// </summary>
        IEnumerable<IRepoProcess> GetFetchProcesses(string path, string remote, string branch, bool prune, bool tags, bool forceFetchTags);
    }

    /// <summary>
    /// Each method returns processes for the given files, except AddRemoveProcesses, which takes no
    /// file list and works on the whole path.
    /// </summary>
    public interface IFileInteractionSupport
    {
        IEnumerable<IRepoProcess> AddProcesses(string path, IEnumerable<string> files);
        IEnumerable<IRepoProcess> AddRemoveProcesses(string path);
        IEnumerable<IRepoProcess> RemoveProcesses(string path, IEnumerable<string> files);
        IEnumerable<IRepoProcess> StopTrackingProcesses(string path, IEnumerable<string> files);
        IEnumerable<IRepoProcess> UnstageProcesses(string path, IEnumerable<string> files);
        /// <summary>
        /// Unlike its siblings this returns a List rather than an IEnumerable, and targetCommit is
        /// optional with a null default.
        /// </summary>
        List<IRepoProcess> DiscardProcesses(string path, IEnumerable<string> files, DiscardOptions opts, string targetCommit = null);
        IEnumerable<IRepoProcess> ResetFilesToCommitProcesses(string path, IEnumerable<string> files, string commit);
    }

    /// <summary>
    /// Flow branching support covers detection and version checks, prefix configuration, starting
    /// and finishing features, releases and hotfixes, and listing them. Start methods return one
    /// process, while finish methods take an options value and return a sequence.
    /// </summary>
    public interface IFlowSupport
    {
        bool IsFlowInstalled(string path);
        bool IsFlowRecommendedVersionInstalled(string path);
        /// <summary>
        /// The recommended-version check and GetFlowInstallationStatusMessage each come in a path
        /// form and a Version form; the Version from GetFlowVersion(path) fits the Version form.
        /// </summary>
        bool IsFlowRecommendedVersionInstalled(Version version);
        bool IsFlowEnabled(string path);
        Dictionary<string, string> GetFlowPrefixes(string path);
        void FlowConfigure(string path, string productionBranch, string developBranch, string featurePrefix, string releasePrefix, string hotfixPrefix, string versionTagPrefix);
        IRepoProcess GetFlowVersionProcess(string path);
        Version GetFlowVersion(string path);

        IRepoProcess GetFlowInitProcess(string path);
        IRepoProcess GetFlowFeatureStartProcess(string path, string name, string @base);
        IEnumerable<IRepoProcess> GetFlowFeatureFinishProcesses(string path, string name, FlowFeatureFinishOptions opts);
        IRepoProcess GetFlowReleaseStartProcess(string path, string name, string @base);
        IEnumerable<IRepoProcess> GetFlowReleaseFinishProcesses(string path, string name, string msg, FlowFinishOptions opts);
        IRepoProcess GetFlowHotfixStartProcess(string path, string name, string @base);
        IEnumerable<IRepoProcess> GetFlowHotfixFinishProcesses(string path, string name, string msg, FlowFinishOptions opts);

        string GetFlowCurrentFeatureName(string path);
        string GetFlowCurrentReleaseName(string path);
        string GetFlowCurrentHotfixName(string path);
        /// <summary>
        /// Each list method returns the names and reports the current one through its out
        /// parameter, which C# requires the implementation to assign.
        /// </summary>
        IEnumerable<string> GetFlowFeatureList(string path, out string current);
        IEnumerable<string> GetFlowReleaseList(string path, out string current);
        IEnumerable<string> GetFlowHotfixList(string path, out string current);

        void RemoveFlowConfiguration(string path);

        string GetFlowInstallationStatusMessage(System.Version version);
        string GetFlowInstallationStatusMessage(string path);
    }

    public interface
    IGraftSupport
    {
        bool IsGraftInProgress(string path);
        IEnumerable<IRepoProcess> GetGraftAbortProcesses(string p);
        IRepoProcess GetGraftContinueProcess(string p);
    }

    /// <summary>
    /// Applies interoperability rules between Hg and Git.
    /// 1. Do not show Mercurial metadata.
    /// 2. .ignore handling between Git & Hg languages.
    /// </summary>
    public interface IIgnoreSupport
    {
        /// <summary>
        /// Determines whether Git should ignore the file (not include in status).
        /// This method will take into consideration the full contents of the .ignore file
        /// when determining visibility.
        /// </summary>
        bool IgnoreChangesToThisFilePath(string rootRepoPath, string filePath);
        bool IsPathIgnored(string rootRepoPath, string filePath);
        bool IgnoreChangesToDvcsFiles(string rootRepoPath, string filePath);
    }

    public interface IInitSupport
    {
        IRepoProcess GetCreateRepoProcess(string path);
    }

    public interface ILargeFileSupport
    {
        /// <summary>
        /// fixAndpromptUser appears here and on CheckConfigForRepo, so both checks can be asked
        /// either only to report or to correct and prompt.
        /// </summary>
        bool CheckLargeFilesInstalled(bool fixAndpromptUser);
        bool IsLargeFileSupportInstalled();
        bool IsLargeFileSupportRecommendedVersionInstalled(System.Version version);
        string GetLargeFileSupportInstallationStatusMessage(System.Version version);
        
        bool LargeFilesInit(string path);
        IEnumerable<string> GetLargeFilesTracked(string path);
        /// <summary>
        /// The only member of this interface that takes a Model.Repository instead of a path
        /// string.
        /// </summary>
        bool CheckForOversizedFiles(IEnumerable<string> files, Model.Repository repo);
        bool LargeFilesTrack(string path, IEnumerable<string> exts);
        bool LargeFilesUnTrack(string path, IEnumerable<string> exts);
        bool NeedsLargeFilesPull(string path);
        IEnumerable<IRepoProcess> LargeFilesPullProcesses(string path);
        IEnumerable<IRepoProcess> LargeFilesPullProcesses(string path, string remote);
        IEnumerable<IRepoProcess> LargeFilesFetchProcesses(string path, string remote);
        IEnumerable<IRepoProcess> LargeFilesCheckoutProcesses(string path);
        IEnumerable<IRepoProcess> LargeFilesPruneProcesses(string path, bool verifyRemote);
        bool CheckConfigForRepo(string path, bool fixAndpromptUser);
        Version GetLargeFileSupportVersion();
        /// <summary>
        /// Pairs with GetLargeFileSupportVersion: this one returns a process, and the other returns
        /// a Version, which can be passed to IsLargeFileSupportRecommendedVersionInstalled or
        /// GetLargeFileSupportInstallationStatusMessage.
        /// </summary>
        IRepoProcess GetLargeFileSupportVersionProcess(); 
    }

    public interface ILogSupport
    {
        /// <summary>
        /// Paged history, where skip and limit are unsigned so negative values cannot be passed;
        /// the second overload follows one filename instead, optionally across renames.
        /// </summary>
        IEnumerable<LogRow> LogRevisions(string path, uint skip, uint limit, string branch, LogOptions opts, string authorName);
        IEnumerable<LogRow> LogRevisions(string path, string filename, bool followRenames, string authorName);
        IEnumerable<BlameRow> Blame(string path, string filename, string commit = null);
        LogRow ParseLogLine(string line);
        /// <summary>
        /// Takes the revision-to-labels map that GetLabelsByRevision returns, so the map can be
        /// built once and reused while parsing many lines.
        /// </summary>
        LogRow ParseLogLine(string line, Dictionary<string, List<LogLabel>> labelsDict);
        Dictionary<string, List<LogLabel>> GetLabelsByRevision(string path, bool includeClosedBranches, bool includeMultipleHeads, string bundleFile = null);
    }

    public interface IMergeSupport
    {
        IEnumerable<FileStatusRecord> GetMergeCommitFileChanges(string path, string commit, string[] parents);
        IEnumerable<FileStatusRecord> GetMergeCommitFileChanges(string path, string commit, string bundleFile);

        /// <summary>
        /// mergeSources is a list, so several sources can be named in one request, and the result
        /// is a sequence of processes.
        /// </summary>
        IEnumerable<IRepoProcess> GetMergeProcesses(string path, List<string> mergeSources, MergeOptions opts, int renameSimilarity);
        void RestartMerge(string path, IEnumerable<string> files);
        IRepoProcess GetVisualMergeProcess(string path, string filename);
        IRepoProcess GetAbortMergeProcess(string path);
        void ConfigureMergeTool(string cmd, string args, bool trustExitCode, bool keepBackup);
        /// <summary>
        /// This and GetMergeToolKeepBackup return bool?, so null is a third answer beside true and
        /// false, and callers must handle it before using the value.
        /// </summary>
        bool? GetMergeToolTrustExitCode();
        bool? GetMergeToolKeepBackup();

        string GetDefaultMergeMessage(string path);

        bool IsMergeInProgress(string path);
        void MarkUnresolved(string path, IEnumerable<string> files);
        void MarkResolved(string path, IEnumerable<string> files);
        string GetResolveUsingMineSummaryText(string path);
        string GetResolveUsingTheirsSummaryText(string path);
        /// <summary>
        /// Success is reported by the bool and failure text through errorMessage; the two
        /// summary-text methods above describe the same two choices.
        /// </summary>
        bool ResolveUsingMine(string path, IEnumerable<string> files, out string errorMessage);
        bool ResolveUsingTheirs(string path, IEnumerable<string> files, out string errorMessage);
    }

    public interface
    IMoveSupport
    {
        IEnumerable<IRepoProcess> GetMoveTasks(string path, string oldFilename, string newFilename);
    }

    public interface IPatchSupport
    {
        void ApplyPatch(string path, string patchText, PatchMode mode, bool reverse, DiffOptions opts);
        /// <summary>
        /// This acts directly, and ApplyPatchFromFileProcess takes the same parameters and returns
        /// a process instead. In both, stripLevel defaults to 0, basePath to null and dryRun to
        /// false.
        /// </summary>
        void ApplyPatchFromFile(string path, string patchFile, PatchMode mode, bool reverse, DiffOptions opts, int stripLevel = 0, string basePath = null, bool dryRun = false);
        IRepoProcess ApplyPatchFromFileProcess(string path, string patchFile, PatchMode mode, bool reverse, DiffOptions opts, int stripLevel = 0, string basePath = null, bool dryRun = false);
        IRepoProcess GetCreatePatchProcess(string path, IEnumerable<string> files, string filename);
        IEnumerable<IRepoProcess> GetCreatePatchProcesses(string path, IEnumerable<string> filesInIndex, IEnumerable<string> filesInTree, string filename);
        IEnumerable<IRepoProcess> GetCreatePatchProcesses(string path, IEnumerable<string> commits, string filename, bool filePerCommit);
        /// <summary>
        /// Omitting opts passes default(DiffOptions) instead of explicit options.
        /// </summary>
        IRepoProcess GetGnuPatchProcess(string path, string file, string basePath, int stripLevel, bool dryRun, DiffOptions opts = default(DiffOptions));
        IRepoProcess GetApplyPatchProcess(string path, string file, string basePath, int stripLevel, PatchMode applyMode, bool dryRun);
    }

    public interface IPullSupport
    {
        IEnumerable<IRepoProcess> GetPullProcesses(string path, string remote, string remoteBranch, PullOptions opts, bool prune, bool fetchTags, bool forceFetchTags);
        /// <summary>
        /// Single-process pull where branch, commit and bundleFile all default to null;
        /// postPullMode is required.
        /// </summary>
        IRepoProcess GetPullProcess(string path, string remote, SourceTree.Shared.HgPostPullMode postPullMode, string branch = null, string commit = null, string bundleFile = null);
    }

    public interface IPushSupport
    {
        /// <summary>
        /// Takes PushBranchEntry items so several branches can be pushed in one call; force
        /// defaults to false here and in GetPushProcess.
        /// </summary>
        IEnumerable<IRepoProcess> GetPushProcesses(string path, string remote, IEnumerable<PushBranchEntry> branches, bool force = false);
        IRepoProcess GetPushProcess(string path, string remoteName, string branch = null, string commit = null, bool force = false);
        /// <summary>
        /// The setter takes no path while the getter takes one, so the default is set without
        /// naming a repository but read for a given repository.
        /// </summary>
        void SetPushBranchDefaultOption(SourceTree.Repo.PushBranchDefaultOption pushDefault);
        SourceTree.Repo.PushBranchDefaultOption GetPushBranchDefaultOption(string path);
    }

    public interface IRebaseSupport 
    {
        bool IsRebaseEditCommitInProgress(string p);
        IRepoProcess GetInteractiveRebaseProcess(string path, string guid);
        /// <summary>
        /// Adds a sha to the guid overload above; GetContinueRebaseProcess also takes a guid,
        /// optional there with a null default.
        /// </summary>
        IRepoProcess GetInteractiveRebaseProcess(string path, string sha, string _guid);
        bool IsRebaseInProgress(string path);
        IRepoProcess GetRebaseProcess(string path, string dest);
        IRepoProcess GetContinueRebaseProcess(string path, string guid = null);
        IRepoProcess GetRebaseAbortProcess(string path);
    }
    
    /// <summary>
    /// The full handler contract combines everything in ICoreSupport with large files, submodules,
    /// flow, configuration, extensions, patches, subtrees, rebase, SVN, external diff, terminal and
    /// ignore support. It adds three queries for modified files and the line-ending setting, and an
    /// attribute marks it as experimental.
    /// </summary>
    [Atlassian.Utilities.Attributes.ExperimentalApi]
    public interface
    IRepoHandler :
        ICoreSupport, ILargeFileSupport, ISubmoduleSupport, IFlowSupport,
        IConfigurationSupport, IExtensionSupport, IPatchSupport, ISubtreeSupport,
        IRebaseSupport, ISvnSupport, IExternalDiffSupport, ITerminalSupport, IIgnoreSupport
    {
        List<string> GetModifiedFilesInCommit(string path, string revision);
        List<string> GetModifiedFilesUnCommitted(string path);
        Repo.AutoCrlfOption GetAutoCRLF();
    }

    /// <summary>
    /// Knows how to create <see cref="IRepoHandler"/> objects given a particular <see cref="RepoType"/>,
    /// and maintains user-bookmarked and in-memory representations of <see cref="Model.Repository"/>.
    /// </summary>
    [Atlassian.Utilities.Attributes.ExperimentalApi]
    public interface
    IRepositoryManager
    {
        /// <summary>
        /// Works on a local path and returns synchronously; DetermineRepoTypeFromPathOrUrl is
        /// asynchronous, also accepts URLs and writes detail to its output builder.
        /// </summary>
        RepoType DetermineRepoType(string path);

        void StartRemoteBackgroundCheck();

        /// <summary>
        /// blocking defaults to false; a Task is returned in every case, so callers can await
        /// completion.
        /// </summary>
        Task CheckRemoteForUpdates(Model.Repository repository, bool localOnly, bool blocking = false);

        Model.Repository GetRepositoryForPath(string path, string name = null);

        bool IsRepo(string p);

        string ResolveParentAmbiguity(Model.Repository repository);

        Task<RepoType> DetermineRepoTypeFromPathOrUrl(string src, StringBuilder output);

        Task DeleteRepositoryAtPath(string repoPath);

        void NotifyRepositoryMoved(string oldPath, string newPath);

        /// <summary>
        /// One of three separate ObservableConcurrentDictionary maps keyed by string, holding
        /// bookmarked repositories, those referenced elsewhere, and those open in tabs.
        /// </summary>
        ObservableConcurrentDictionary<string, Model.Repository> RepositoriesInBookmarks { get; }

        ObservableConcurrentDictionary<string, Model.Repository> RepositoriesReferencedElsewhere { get; }

        ObservableConcurrentDictionary<string, Model.Repository> RepositoriesInTabs { get; }
        
        Model.Repository FocusedRepository { get; set; }
       
        /// <summary>
        /// Each path key maps to a Func&lt;string, bool&gt; delegate supplied by the
        /// implementation.
        /// </summary>
        IDictionary<string, Func<string, bool>> GetAllWatchableRepositoryPaths();

        IEnumerable<Model.Repository> GetAllRepositories();

        IEnumerable<Model.Repository> GetRepositoriesForRemoteProjectLink(Model.RepositoryRemoteProjectLink projectLink);
        
        /// <summary>
        /// Verifies that the repository identified by <paramref name="path"/> exists in <see cref="RepositoriesInTabs"/>.
        /// </summary>
        /// <param name="path">The path to query</param>
        /// <returns><c>True</c> if opened, <c>False</c> otherwise.</returns>
        bool IsRepositoryOpen(string path);
        /// <summary>
        /// Verifies that the repository identified by <paramref name="repo"/> exists in <see cref="RepositoriesInTabs"/>.
        /// </summary>
        /// <param name="repo">The repository to query</param>
        /// <returns><c>True</c> if opened, <c>False</c> otherwise.</returns>
        bool IsRepositoryOpen(Model.Repository repo);

        /// <summary>
        /// Returns a TaskScheduler for a given repository, so work for that repository can be
        /// queued on the scheduler chosen for it.
        /// </summary>
        TaskScheduler GetPrioritySchedulerForRepository(Model.Repository repo);
    }

    public interface
    ISearchSupport
    {
        /// <summary>
        /// Returns only the argument list for a search; GetSearchProcess takes the same searchText
        /// and mode plus a repository path and returns a process.
        /// </summary>
        IEnumerable<string> GetSearchArgs(string searchText, SearchMode mode);
        IRepoProcess GetSearchProcess(string path, string searchText, SearchMode mode);
    }

    public interface
    IStashSupport
    {
        /// <summary>
        /// selectedFiles defaults to null, and opts carries the remaining choices.
        /// </summary>
        IRepoProcess GetCreateStashProcess(string path, string name, string description, StashCreateOptions opts, List<string> selectedFiles = null);
        void DeleteStash(string path, string name);
        IRepoProcess GetApplyStashProcess(string path, string name, bool deleteAfter, StashApplyOptions opts);
        IEnumerable<Stash> ListStashes(string path);
        IRepoProcess GetStashDiffProcess(string path, string stashName);
        IRepoProcess GetStashFileDiffProcess(string path, string name, List<string> files);
        /// <summary>
        /// Takes an IRepoProcess besides the stash name, so the caller supplies the process whose
        /// output the file changes are read from.
        /// </summary>
        IEnumerable<FileStatusRecord> GetStashFileChanges(string path, string stashName, IRepoProcess process);
    }

    public interface IStatusSupport
    {
        Model.Status Status(string path);
        bool IsClean(string path);
        Model.Summary Summary(string path);
        /// <summary>
        /// Asynchronous like GetRepoDetailsAsync; statusMask and separateStaging shape the result,
        /// and supressError defaults to false.
        /// </summary>
        Task<Model.RepoFileStatus> GetFileStatus(string path, FileStatus statusMask, bool separateStaging, bool supressError = false);

        string GetCurrentRevision(string path);

        IRepoProcess GetIncomingProcess(string path, string remote, string bundleFile = null);
        IRepoProcess GetOutgoingProcess(string path, string remote);

        /// <summary>
        /// Counts come back through two uint out parameters and success through the bool.
        /// </summary>
        bool GetIncomingOutgoingChanges(string path, bool localOnly, bool prune, bool fetchTags, out uint incoming, out uint outgoing);
        
        // this method is used specifically to compare against pushed state..
        // when having different remote url or different bookmark names. aka original = https://blah.git:featurebranch &
        // the local branch could be Gitrepo_tmpclone:mycloned_featurebranch
        int GetOutgoingChangesCount(string fullPath, string sourceOriginal);
        
        // this method is used specifically to compare where the remote path and branch are the same between source and destination
        int GetOutgoingChangesCount(string path, string remotepath, bool currentBranchOnly);
        
        Task<RepoDetails> GetRepoDetailsAsync(string path);
    }

    public interface IStripSupport
    {
        IRepoProcess GetStripProcess(string p1, string p2, bool p3);
    }

    public interface ISubmoduleSupport
    {
        /// <summary>
        /// Synchronous, while the listings of submodules with uncommitted or unpushed changes
        /// return Tasks.
        /// </summary>
        List<SubmoduleRecord> ListSubmodules(string path);

        bool DeinitSubmodule(string path, string subpath, bool force);
        void RemoveSubmodule(string path, string subpath, bool force);
        void ChangeSubmoduleSource(string path, string localPath, string src, RepoType subtype);
        Task<IEnumerable<SubmoduleRecord>> ListSubmodulesWithUncommittedChanges(string path);
        Task<IEnumerable<SubmoduleRecord>> ListSubmodulesWithUnpushedChanges(string path);
        bool HasSubmodules(string path);
        IRepoProcess GetSubmoduleUpdateInitProcess(string path);
        IRepoProcess GetSubmoduleUpdateInitProcess(string path, string localpath);
        IEnumerable<IRepoProcess> GetAddSubmoduleProcesses(string path, string localPath, string source, RepoType subtype, string branch, bool recurse);
        /// <summary>
        /// Differs from the overload above only by lacking subtype, so the submodule type is left
        /// to the implementation.
        /// </summary>
        IEnumerable<IRepoProcess> GetAddSubmoduleProcesses(string path, string localPath, string source, string branch, bool recurse);

        IEnumerable<IRepoProcess> GetRemoveSubmoduleProcesses(string repoPath, string subpath, bool force);
    }

    public interface ISubtreeSupport
    {
        IRepoProcess GetPullSubtreeProcess(string p1, string p2, string p3, string p4, bool p5);

        IRepoProcess GetPushSubtreeProcess(string p1, string p2, string p3, string p4, bool p5);

        IRepoProcess GetAddSubtreeProcess(string p, string relativePrefixPath, string SourcePathUrl, string Refspec, bool SquashCommits);
    }

    public interface ISvnSupport
    {
        bool HasSvnInterop(string path);
        IEnumerable<IRepoProcess> GetSvnDCommitProcesses(string path, string dcommitbranch);
        /// <summary>
        /// Takes source and destination rather than a repository path; svnStartRevision defaults to
        /// 0 and authorMapFile to null.
        /// </summary>
        IRepoProcess GetSvnCloneProcess(string source, string destination, int svnStartRevision = 0, string authorMapFile = null);
        IEnumerable<IRepoProcess> GetSvnFetchProcesses(string path);
        IRepoProcess GetSvnRebaseProcess(string path);
        IRepoProcess GetSvnTagProcess(string path, string tagName, string message);
        IRepoProcess GetSvnBranchProcess(string p, string sanitisedName);
        string GetSvnUrl(string path);
        bool GitSvnIsSafeToEditLastCommit(string path);
        /// <summary>
        /// Follows the shape of ValidatePathOrUrl, a bool result plus a StringBuilder for output,
        /// but here the builder is required.
        /// </summary>
        bool ValidateSvnUrl(string s, StringBuilder svnoutput);
    }

    public interface
    ITagSupport
    {
        List<string> GetTags(string path);
        /// <summary>
        /// moveTags and localOrLightweight are independent flags; message defaults to null.
        /// </summary>
        IRepoProcess GetTagProcess(string path, string tagName, string commit, bool moveTags, bool localOrLightweight, string message = null);
        string SanitiseBranchTagName(string inName);
        IRepoProcess GetRemoveTagProcess(string path, string tagName);
        string GetTagDetails(string p, string tag);
        IRepoProcess GetRemoveTagFromRemoteProcess(string p, string remote, string tag);        
    }

    public interface
    ITerminalSupport
    {
        /// <summary>
        /// Returns a System.Diagnostics.Process, so the caller gets a handle to the launched
        /// process.
        /// </summary>
        Process LaunchGitBashPrompt(string path);
    }

   public interface IUpdateSupport
    {
        /// <summary>
        /// Both overloads return process sequences; only this one names a commit.
        /// </summary>
        IEnumerable<IRepoProcess> GetUpdateProcesses(string path, string commit, bool cleanUpdate);
        IEnumerable<IRepoProcess> GetUpdateProcesses(string path, bool cleanUpdate);
    }
}
