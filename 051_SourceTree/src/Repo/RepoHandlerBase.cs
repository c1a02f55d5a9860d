using Microsoft.Extensions.Logging;
using SourceTree.Applications;
using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Download;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.Web;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceTree.Repo
{
    /// <summary>
    /// Base class that defines the RepoHandler
    /// </summary>
    public abstract class RepoHandlerBase
    {
        /// <summary>
        /// Counts how many files, starting at startIndex, fit on one command line. The result can
        /// be zero when the first file alone is too long.
        /// </summary>
        private int DetermineSingleCommandFileRange(IEnumerable<string> enumfiles, int startIndex)
        {
            // The budget shrinks by each file's length plus one, so it counts what is left of the
            // command line rather than one file's size.
            var maxFileSize = 32000;          //max size of files - something less than the full 32K (by magic number margin below)
            var maxFileCount = 3996;          //max number of files
            int fileCount = 0;

            //need to count out the entire file passed, including the length and any quote marks.
            List<string> files = enumfiles as List<string> ?? enumfiles.ToList();
            // Loop bounds come from the materialised list, so a lazy sequence is enumerated once
            // per call rather than once per item.
            int count = files.Count();
            for (int i = startIndex; i < count; i++)
            {
                var f = files[i];
                var len = f.Length;
                // A path with any whitespace is counted two characters longer to allow for the
                // quotes around it.
                if (Regex.IsMatch(f, @"\s"))
                    len += 2;
                // The count check runs before incrementing, so a run can hold up to maxFileCount +
                // 1 files, for example 3997 with the value 3996.
                if (len > maxFileSize || fileCount > maxFileCount)
                    break;
                fileCount++;
                // Example: with 32000 left, "a b.txt" counts as 9 and leaves 32000 - 10 = 31990.
                maxFileSize -= len + 1;        //compensate for 1 charactor space in CLI between every filepath and the command prefix.
            }

            //send range back
            return fileCount;
        }

        /// <summary>
        /// Returns a set of IRepoProcesses.
        /// This allows us to split up heavy operations into multiple IRepoProcesses.
        /// 
        /// This avoids any issues caused by specifying too many file names for a command
        /// to handle. Usually the commands will fail with "the input line is too long".
        /// We deal with this by splitting up commands into chunks of files that fit
        /// on a single command line and executing them one at a time.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="baseargs"></param>
        /// <param name="command"></param>
        /// <param name="files"></param>
        /// <param name="customEnvironment"></param>
        /// <returns></returns>
        public IEnumerable<IRepoProcess> SplitTaskIfRequired(string path,
                                                                    List<string> baseargs,
                                                                    string command,
                                                                    IEnumerable<string> files,
                                                                    StringDictionary customEnvironment)
        {
            // Returns an empty list when files is empty, because the loop never runs.
            List<IRepoProcess> repoProcessList = new List<IRepoProcess>();
            // files is enumerated here, inside the range count, and again when taking each slice,
            // so it must yield the same items every time.
            int fileCount = files.Count();

            int fileIdx = 0;
            // If a range returns zero, fileCount never drops and this loop does not end, so every
            // single path must fit the budget.
            while (fileCount > 0)
            {
                int fileMax = DetermineSingleCommandFileRange(files, fileIdx);
                List<String> newFiles = new List<String>();
                // When everything fits in one run, the whole sequence is passed as it is and
                // skipping is avoided.
                if (fileIdx == 0 && fileMax == fileCount)
                    newFiles.AddRange(files);
                else
                    newFiles.AddRange(files.Skip(fileIdx).Take(fileMax));
                IRepoProcess repoProcess = RepoProcessFactory.CreateRepoProcess(command, path, baseargs, newFiles, customEnvironment, nameof(SplitTaskIfRequired));
                repoProcessList.Add(repoProcess);


                // Each run starts where the previous one stopped, so runs never overlap and every
                // file lands in exactly one run.
                fileIdx += fileMax;
                fileCount -= fileMax;
            }

            return repoProcessList;
        }

        /// <summary>
        /// Gets a process ready to run 'patch.exe'
        /// </summary>
        /// <param name="path"></param>
        /// <param name="file"></param>
        /// <param name="basePath"></param>
        /// <param name="stripLevel"></param>
        /// <param name="dryRun"></param>
        /// <param name="opts"></param>
        /// <returns></returns>
        public IRepoProcess GetGnuPatchProcess(string path, string file, string basePath, int stripLevel, bool dryRun, DiffOptions opts = DiffOptions.None)
        {
            //get patch.exe process
            string patchPath = FileHelper.CombinePath(ConfigurationManager.ToolsDirectory, "patch.exe");
            // basePath is resolved against the repository path and becomes patch's working
            // directory. Together with stripLevel it decides which files the patch paths resolve
            // to.
            string workingDirectory = FileHelper.CombinePath(path, basePath);
            // -f stops patch from asking questions, and -p strips that many leading path parts
            // from the names in the patch.
            List<string> arguments = new List<string>
            {
                "-f",
                $"-p{stripLevel}"
            };
            if (dryRun)
                arguments.Add("--dry-run");

            if (opts.HasFlag(DiffOptions.IgnoreWhitespace))
                arguments.Add("--ignore-whitespace");

            // -i must come directly before the patch file name, so these two adds stay together
            // and in this order.
            arguments.Add("-i");
            arguments.Add(file);
            return RepoProcessFactory.CreateRepoProcess(patchPath, workingDirectory, arguments, new StringDictionary(), nameof(GetGnuPatchProcess));
        }

        protected static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RepoHandlerBase));

        public IInteractionsManager InteractionsManager { get; }
        public IWebManager WebManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IRepoProcessFactory RepoProcessFactory { get; }

        public IFailureHandler FailureHandler { get; }
        public IApplicationManager ApplicationManager { get; }
        public INotificationsManager NotificationsManager { get; }
        public IDownloadManager DownloadManager { get; }
        public IEnumerable<IDvcsExtension> DvcsExtensions { get; }
        public ISecretManager SecretManager { get; }
        public IDvcsFlagNotificationsManager DvcsFlagNotificationsManager { get; }
        public IDvcs Dvcs { get; }

        /// <summary>Pushes the flag notification of the given type this DVCS exports, if any.</summary>
        public void PushDvcsFlagNotification(Type notificationType)
        {
            var notification = DvcsFlagNotificationsManager.GetNotification(notificationType, Dvcs);
            if (notification != null) NotificationsManager?.PushFlagNotification(notification);
        }

        public IDvcsInstallationConfiguration Configuration => Dvcs.CurrentInstallationConfiguration;

        /// <summary>
        /// Only Dvcs and RepoProcessFactory are set on this path. ConfigurationManager,
        /// SecretManager and the other services stay null, so GetGnuPatchProcess and
        /// AuthenticationFailed need the full constructor.
        /// </summary>
        public RepoHandlerBase(IDvcs dvcs, IRepoProcessFactory repoProcessFactory)
        {
            Require.ArgumentNotNull(() => dvcs);
            Dvcs = dvcs;

            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;
        }

        public RepoHandlerBase(IDvcs dvcs, IInteractionsManager interactionsManager, IWebManager webManager, IConfigurationManager configurationManager, IRepoProcessFactory repoProcessFactory, IFailureHandler failureHandler, IApplicationManager applicationManager, INotificationsManager notificationsManager, IDownloadManager downloadManager, IEnumerable<IDvcsExtension> extensions, ISecretManager secretManager, IDvcsFlagNotificationsManager dvcsFlagNotificationsManager)
            : this(dvcs, repoProcessFactory)
        {
            Require.ArgumentNotNull(() => interactionsManager);
            InteractionsManager = interactionsManager;

            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;

            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;

            Require.ArgumentNotNull(() => failureHandler);
            FailureHandler = failureHandler;

            Require.ArgumentNotNull(() => applicationManager);
            ApplicationManager = applicationManager;

            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;

            Require.ArgumentNotNull(() => downloadManager);
            DownloadManager = downloadManager;

            // This manager is required and throws ArgumentNullException. SecretManager and
            // extensions below are stored even when null.
            DvcsFlagNotificationsManager = dvcsFlagNotificationsManager ?? throw new ArgumentNullException(nameof(dvcsFlagNotificationsManager));

            SecretManager = secretManager;

            DvcsExtensions = extensions;
        }

        /// <summary>
        /// The RepoType for this computer. Either Hg or Git
        /// </summary>
        public RepoType RepositoryType => Dvcs.RepoType;

        public string RepositoryTypeName => Dvcs.Name;

        /// <summary>
        /// The disk location of the DVCS executable
        /// </summary>
        public string ExePath => Configuration.ExePath;

        public string ExeFolder => Configuration.ExeFolder;

        /// <summary>
        /// The disk location used for storing repositories
        /// </summary>
        public string BasePath => Configuration.HomePath;

        public const string UnknownVersion = "unknown";

        /// <summary>
        /// Check that the DVCS is installed and call-able
        /// </summary>
        /// <returns></returns>
        public bool CheckCalling()
        {
            // Any reply other than the exact "unknown" string counts as a callable installation.
            string vers = GetVersionNumber();
            if (UnknownVersion.Equals(vers))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Override to change how the version is read. CheckCalling goes through this method.
        /// </summary>
        public virtual string GetVersionNumber()
        {
            return Dvcs.GetVersionNumber(ExePath);
        }

        /// <summary>
        /// Returns a value indicating whether the DVCS is configured correctly for a repo at path,
        /// if fixAndPrompt is true, and the DVCS is not configured correctly, 
        /// then the DVCS will be automatically configured for the repo, and the user will be prompted regardless of configuration settings
        /// </summary>
        /// <returns></returns>
        public abstract bool CheckConfigForRepo(string path, bool fixAndpromptUser);

        /// <summary>
        /// A value indicating whether a given filepath should be excluded from status checks.
        /// mainly used to avoid listing some .hg/.git ignored files that are being tracked for hooks.
        /// </summary>
        /// <returns></returns>
        public bool IgnoreChangesToDvcsFiles(string repoPath, string filePath)
        {
            // A substring check is used first as a cheap filter. Paths without the folder name are
            // never ignored.
            string dvcsFolder = Configuration.VersionConfiguration.DvcsFolderName;

            if (filePath.Contains(dvcsFolder))//string argument checks are faster than Regex
            {
                //filepath may contain relative path tokens, so simplify the path
                string dvcsFolderPath = Path.Combine(repoPath, dvcsFolder);
                // GetFullPath collapses ".." parts, so "sub/../.git/x" resolves inside the
                // repository's folder.
                string localPath = Path.GetFullPath(Path.Combine(repoPath, filePath));
                string dvcsFolderPrefix = Path.GetFullPath(dvcsFolderPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
                if (!localPath.StartsWith(dvcsFolderPrefix, StringComparison.OrdinalIgnoreCase))
                    return false;
                string relativePath = FileHelper.GetRelativePath(dvcsFolderPath, localPath);

                //if the argument repo path does not contain the filepath's original path, then the path was not relative Ex: ../somepath/dvcsfolder
                if (!string.IsNullOrEmpty(relativePath))
                {
                    //trim starting '.' and path delimeters
                    relativePath = relativePath.TrimStart('.', '\\', '/');
                    // The prefix match is case-sensitive and plain, so "hooksX" also matches an
                    // interesting path "hooks".
                    if (!string.IsNullOrEmpty(relativePath) && Dvcs.InterestingPaths.Any(s => relativePath.StartsWith(s)))
                    {
                        return false;//cannot exclude this filepath since it has matched an 'interestingpath'
                    }
                }

                Logger.LogDebug("Ignoring file changes to [{0}]", filePath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the stored secret for the remote so the next attempt asks for credentials again.
        /// The alias is resolved to its URL first, so the host and user come from the real address.
        /// </summary>
        protected void AuthenticationFailed(string path, string urlOrAlias)
        {
            Logger.LogDebug("Authentication failed in repo {0} for remote {1}", path, urlOrAlias);

            // Try to find the URL from the alias
            string found = GetUriForAlias(path, urlOrAlias);

            string username;
            string hostName;
            if (found != null)
            {
                username = AuthenticationHelper.GetUsernameFromUri(found);
                hostName = AuthenticationHelper.GetHostnameFromUri(found);
                
            }
            else
            {
                username = AuthenticationHelper.GetUsernameFromUri(urlOrAlias);
                hostName = AuthenticationHelper.GetHostnameFromUri(urlOrAlias);
            }
            
            // The original urlOrAlias is passed to the key builder even when a resolved URL was
            // found.
            SecretManager.DeleteSecretByCategory(Dvcs.CurrentInstallationConfiguration.VersionConfiguration.CredentialsCategory,
                Dvcs.CurrentInstallationConfiguration.VersionConfiguration.GetCredentialsKey(hostName, username, urlOrAlias));

        }

        protected string GetUriForAlias(string path, string alias)
        {
            string url = null;
            var aliasUrlDict = GetRemoteRepositories(path);
            // Returns null when the alias is unknown, and the caller then treats the value as a
            // URL itself.
            if (aliasUrlDict.TryGetValue(alias, out url)) return url;
            return null;
        }

        /// <summary>
        /// Dictionary of known 'remote' paths.
        /// </summary>
        public abstract Dictionary<string, string> GetRemoteRepositories(string path);

        /// <summary>
        /// Path to the "wantedignores" filename (often ".gitignore").
        /// </summary>
        public string IgnoreFilename => Dvcs.IgnoreFilename;

        protected bool DvcsVersionIsCompatible(Version requiredVersion)
        {
            try
            {
                // An unparseable version string counts as not compatible.
                if (Version.TryParse(Dvcs.CurrentInstallationConfiguration.ActualVersion, out var dvcsVersion) && dvcsVersion >= requiredVersion)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Unable to check version compatibility");
            }
            return false;
        }
    }
}
