/*
 * Tracks Repository objects in three observable concurrent dictionaries keyed by path (bookmarked,
 * open in tabs, and everything else looked up on demand), and works out which version-control
 * system a local path or URL belongs to. GetRepositoryForPath is the main entry point. It searches
 * the three dictionaries in that order, and if none has the path it builds a Repository with the
 * handler chosen by DetermineRepoType and caches it in the third dictionary. The listing, move and
 * delete methods walk the same dictionaries in the same order, so bookmarks take precedence when a
 * path appears more than once. A one-shot timer, rearmed after each pass, drives periodic checks
 * of remote incoming and outgoing changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Logging;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Properties;
using SourceTree.Repo;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Utils;
using TaskDialogInterop;

namespace SourceTree.Repositories
{
	/// <summary>
	/// Exported through MEF as IRepositoryManager; the three dictionaries are get-only and assigned
	/// only in the constructor.
	/// </summary>
	[Export(typeof(IRepositoryManager))]
	public class RepositoryManager : IRepositoryManager
	{
		/// <summary>
		/// Static logger used for failed background remote checks, skipped unsafe URLs and
		/// dictionary removals that fail.
		/// </summary>
		static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RepositoryManager));

		/// <summary>
		/// Each dependency is null-checked before it is stored, so a missing service throws before
		/// any dictionary is created.
		/// </summary>
		[ImportingConstructor]
		public RepositoryManager(IDispatcher dispatcher, IInteractionsManager interactionsManager, IConfigurationManager configurationManager, IAccountManager accountManager, IDvcsManager dvcsManager, ISchedulerManager schedulerManager)
		{
			Require.ArgumentNotNull(() => dispatcher);
			this.Dispatcher = dispatcher;
			Require.ArgumentNotNull(() => configurationManager);
			this.ConfigurationManager = configurationManager;
			Require.ArgumentNotNull(() => accountManager);
			this.AccountManager = accountManager;
			Require.ArgumentNotNull(() => dvcsManager);
			this.DvcsManager = dvcsManager;
			Require.ArgumentNotNull(() => schedulerManager);
			this.SchedulerManager = schedulerManager;

			this.RepositoriesInBookmarks = new ObservableConcurrentDictionary<string, Repository>();
			this.RepositoriesInTabs = new ObservableConcurrentDictionary<string, Repository>();
			this.RepositoriesReferencedElsewhere = new ObservableConcurrentDictionary<string, Repository>();
		}

		/// <summary>
		/// Reads the feature switches from Settings.Default and only inspects a local folder. When
		/// both systems are enabled, a folder holding both a .git and an .hg directory yields
		/// GitMercurial. Otherwise the Git handler's ValidateWorkingDirectory is asked first, so a
		/// folder both handlers accept reports Git. A null path, disabled support or a null handler
		/// falls through to None.
		/// </summary>
		public RepoType DetermineRepoType(string p)
		{
			if (p == null)
				return RepoType.None;

			bool isGitSupported = Settings.Default.EnableGitSupport;
			bool isHgSupported = Settings.Default.EnableHgSupport;

			if (isGitSupported && isHgSupported)
			{
				string gitPath = FileHelper.CombinePath(p, ".git");
				string hgPath = FileHelper.CombinePath(p, ".hg");
				if (FileHelper.DirectoryExists(gitPath) && FileHelper.DirectoryExists(hgPath))
				{
					return RepoType.GitMercurial;
				}
			}

			if (isGitSupported)
			{
				IRepoHandler handler = DvcsManager.GetRepositoryHandler(RepoType.Git);
				if (handler != null && ((IConfigurationSupport)handler).ValidateWorkingDirectory(p))
					return RepoType.Git;
			}

			if (isHgSupported)
			{
				IRepoHandler handler = DvcsManager.GetRepositoryHandler(RepoType.Mercurial);
				if (handler != null && ((IConfigurationSupport)handler).ValidateWorkingDirectory(p))
					return RepoType.Mercurial;
			}

			return RepoType.None;
		}

		/// <summary>
		/// Checks remote(s) for new changes
		/// </summary>
		/// <param name="repository">The repository associated.</param>
		/// <param name="localOnly">if set to <c>true</c> only check local cache, and not remote.</param>
		/// <param name="blocking">if set to <c>true</c> check synchronously. Only use this when the repo is still untracked.</param>
		public async Task CheckRemoteForUpdates(Repository repository, bool localOnly, bool blocking = false)
		{
			// Runs on the caller's thread and lets handler exceptions propagate; the counts reach
			// the repository only when the handler returns true.
			if (blocking)
			{
				uint incoming, outgoing;
				if (((IStatusSupport)repository.Handler).GetIncomingOutgoingChanges(repository.Path, localOnly, Settings.Default.GitFetchPrune, Settings.Default.GitFetchAllTags, out incoming, out outgoing))
				{
					repository.NotifyRemoteChangesIncomingOutgoing(incoming, outgoing);
				}
			}
			else
			{
				// Seeded with the current counts because the lambda below assigns them through out
				// parameters, and the compiler needs them definitely assigned before a lambda that
				// may not run; they are published only when changes is true.
				uint incoming = repository.IncomingChangesCount;
				uint outgoing = repository.OutgoingChangesCount;
				bool changes = await Task.Run(() =>
				{
					// The TaskCompletionSource only wraps a result that is already known. Task.Run
					// unwraps the returned Task<bool>, and a handler exception is logged and
					// turned into false, so this path never throws to background callers.
					var tcs = new TaskCompletionSource<bool>();
					try
					{
						tcs.SetResult(((IStatusSupport)repository.Handler).GetIncomingOutgoingChanges(repository.Path, localOnly, Settings.Default.GitFetchPrune, Settings.Default.GitFetchAllTags, out incoming, out outgoing));
					}
					catch (Exception ex)
					{
						Logger.LogError(ex.Message);
						tcs.SetResult(false);
					}
					return tcs.Task;
				});

				if (changes)
				{
					repository.NotifyRemoteChangesIncomingOutgoing(incoming, outgoing);
				}
			}
		}

		/// <summary>
		/// Gets the repository for path, doesn't check the remote statuses
		/// </summary>
		public Repository GetRepositoryForPath(string path, string name = null)
		{
			Repository repository = null;

			if (RepositoriesInBookmarks == null)
				return null;

			// First, see if this repository already exists.
			if (!RepositoriesInBookmarks.TryGetValue(path, out repository))
			{
				if (!RepositoriesInTabs.TryGetValue(path, out repository))
				{
					RepositoriesReferencedElsewhere.TryGetValue(path, out repository);
				}
			}

			// If this repository does not exist, create it, but do not add it anywhere.
			if (repository == null)
			{
				// The object is built before its type is confirmed, so even a folder that is not
				// yet a repository gets one. It is cached below and re-examined on every later
				// call while its RepoType stays None or Subversion.
				repository = new Repository(AccountManager, this, DvcsManager.GetRepositoryHandler(DetermineRepoType(path)), ConfigurationManager, path, Dispatcher);
				
				if (name != null)
					repository.Name = name;

				// If the repository isn't found in the bookmarks, one-time connect it to remote with the URL obtained from the config file
				if (repository.RemoteProjectLinks.Count == 0)
				{
					string projectUrl = repository.GetProjectURL();

					if (!string.IsNullOrEmpty(projectUrl))
					{
						// The clone URL is matched against the user's hosted accounts; a null
						// result leaves RemoteProjectLinks empty.
						var projectLink = RepoHelper.GetRemoteProjectLinkFromCloneUrl(projectUrl, this.AccountManager.HostedAccounts);
						if (projectLink != null)
						{
							repository.RemoteProjectLinks.Add(projectLink);
						}
					}
				}

				// Store for ref lookup later
				RepositoriesReferencedElsewhere[path] = repository;
			}

			// Checking for unsupported repo-type ensures it only resolves the appropriate type once

			if (repository.RepoType == RepoType.None || repository.RepoType == RepoType.Subversion)
			{
				// We do it this way, to leave the old handler instance ready for GC

				// Have to do this check because some handlers can't handle some RepoTypes
				RepoType handlerType = DetermineRepoType(path);
				// Because this block also runs for cached repositories, a folder that becomes a
				// Git or Mercurial repository after its first lookup is picked up on the next
				// call, with its config reloaded through the new handler.
				repository.ResetHandler(DvcsManager.GetRepositoryHandler(handlerType));
				repository.LoadConfig();
			}

			return repository;
		}

		/// <summary>
		/// Scans the de-duplicated union from GetAllRepositories, so a repository held in several
		/// dictionaries is tested once; any non-null fuzzy match counts as a hit.
		/// </summary>
		public IEnumerable<Repository> GetRepositoriesForRemoteProjectLink(RepositoryRemoteProjectLink projectLink)
		{
			List<Repository> repositories = new List<Repository>();
			foreach (Repository repo in GetAllRepositories())
			{
				if (repo.GetFuzzyMatchedRemoteProjectLink(projectLink) != null)
				{
					repositories.Add(repo);
				}
			}

			return repositories;
		}

		/// <summary>
		/// True only when DetermineRepoType returns plain Git or Mercurial.
		/// </summary>
		public bool IsRepo(string path)
		{
			RepoType repoType = DetermineRepoType(path);
			return repoType == RepoType.Git || repoType == RepoType.Mercurial;
		}

		/// <summary>
		/// Resolve a branch that has two parents (rare) to figure out which is the actual branch you mean
		/// </summary>
		public string ResolveParentAmbiguity(Repository repo)
		{
			// Returns null unless the repository reports an ambiguous parent, the handler lists at
			// least two parents, and the user presses OK with a radio button chosen.
			if (repo.IsParentAmbiguous())
			{
				var parents = ((ICommitSupport)repo.Handler).GetParentCommitDetails(repo.Path).ToList();

				if (parents.Count >= 2)
				{
					// Radio options are built in parent order, so the chosen index maps straight
					// back to the list. For example, with parents [a1 "Fix", b2 "Merge"], picking
					// the second option returns b2.
					var items = parents.Select(p => string.Format("{0}: {1}", p.Revision, p.MessageFirstLine)).ToArray();

					TaskDialogResult result = DialogHelper.ShowMessageBoxWithRadioButtons(Messages.PickParentTitle, Messages.PickParentMsg, items,
						TaskDialogCommonButtons.OKCancel, VistaTaskDialogIcon.Warning);

					if (result.Result == TaskDialogSimpleResult.Ok && result.RadioButtonResult != null)
					{
						return parents[result.RadioButtonResult.Value].Revision;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Determines the repository type of a local path or a remote URL
		/// </summary>
		public async Task<RepoType> DetermineRepoTypeFromPathOrUrl(string p, StringBuilder output = null)
		{
			// Settings come from ConfigurationManager and default to disabled. Unlike
			// DetermineRepoType, the input may be a remote URL.
			if (p == null)
				return RepoType.None;

			bool isGitSupported = ConfigurationManager.GetSettingValue("EnableGitSupport", false);
			bool isMercurialSupported = ConfigurationManager.GetSettingValue("EnableHgSupport", false);

			if (isGitSupported)
			{
				// validate against any URL unsafe transports before resolving a repository type
				IDvcs dvcs = DvcsManager.Dvcses.FirstOrDefault(d => d.RepoType == RepoType.Git);
				// The Git DVCS screens out unsafe transports before any handler sees the input.
				// The reason is appended to output, and the whole method returns None without
				// trying Mercurial.
				if (dvcs != null && !dvcs.PathIsSafe(p, out string unsafeMessage))
				{
					if (output != null) output.AppendLine(unsafeMessage);
					Logger.LogDebug($"Skipping unsupported url format '{p}'");
					return RepoType.None;
				}

				// An input ending in .git is settled by the Git handler alone, so it never reaches
				// the Mercurial or Subversion checks.
				if (isGitSupported && p.EndsWith(".git"))
				{
					// Plain old Git
					RepoType git = await Task.Run(() => ((IConfigurationSupport)DvcsManager.GetRepositoryHandler(RepoType.Git)).ValidatePathOrUrl(p, output) ? RepoType.Git : RepoType.None);
					return git;
				}
			}
			if (isGitSupported)
			{
				// Other inputs try Git validation first; each validation runs off the caller's
				// thread through Task.Run.
				if (await Task.Run(() => ((IConfigurationSupport)DvcsManager.GetRepositoryHandler(RepoType.Git)).ValidatePathOrUrl(p, output)))
				{
					// IF it's a validate repo, use that
					return RepoType.Git;
				}
			}

			if (isMercurialSupported)
			{
				IDvcs dvcs = DvcsManager.Dvcses.FirstOrDefault(d => d.RepoType == RepoType.Mercurial);
				// Mercurial has its own safety check, which is reached only when Git is disabled
				// or did not accept the input.
				if (dvcs != null && !dvcs.PathIsSafe(p, out string unsafeMessage))
				{
					if (output != null) output.AppendLine(unsafeMessage);
					Logger.LogDebug($"Skipping unsupported url format '{p}'");
					return RepoType.None;
				}
				if (await Task.Run(() => ((IConfigurationSupport)DvcsManager.GetRepositoryHandler(RepoType.Mercurial)).ValidatePathOrUrl(p, output)))
				{
					return RepoType.Mercurial;
				}
			}

			if (isGitSupported)
			{
				// Subversion is tried last and through the Git handler's ISvnSupport, so it
				// requires Git to be enabled, and an SVN URL is recognised only after both native
				// checks have failed.
				if (await Task.Run(() => ((ISvnSupport)DvcsManager.GetRepositoryHandler(RepoType.Git)).ValidateSvnUrl(p, output)))
				{
					return RepoType.Subversion;
				}
			}

			return RepoType.None;
		}

		public async Task DeleteRepositoryAtPath(string repoPath)
		{
			if (repoPath == null)
				return;

			// New up a repo so we can clean up any async tasks etc.
			Repository repo = this.GetRepositoryForPath(repoPath);
			// GetRepositoryForPath may have just created and cached this object. The flag is set
			// on the shared instance before it leaves the dictionaries, so any holder of the same
			// reference sees it.
			repo.IsBeingDeleted = true;

			// Then remove it from our lists
			if (this.RepositoriesInBookmarks.ContainsKey(repoPath) && !this.RepositoriesInBookmarks.Remove(repoPath))
			{
				Logger.LogInformation($"Unable to remove bookmark repo [{repoPath}]");
			}
			if (this.RepositoriesInTabs.ContainsKey(repoPath) && !this.RepositoriesInTabs.Remove(repoPath))
			{
				Logger.LogInformation($"Unable to remove tab repo [{repoPath}]");
			}
			if (this.RepositoriesReferencedElsewhere.ContainsKey(repoPath) && !this.RepositoriesReferencedElsewhere.Remove(repoPath))
			{
				Logger.LogInformation($"Unable to remove elsewhere repo [{repoPath}]");
			}

			// Then send it to the recycle bin
			await Task.Factory.StartNew(() => FileHelper.RecycleDirectory(repoPath));
		}

		/// <summary>
		/// Re-keys the same Repository object from oldPath to newPath in whichever dictionaries
		/// hold it. The object itself is not changed here, and the indexer overwrites any entry
		/// already stored under newPath.
		/// </summary>
		public void NotifyRepositoryMoved(string oldPath, string newPath)
		{
			Repository repo = null;

			if (this.RepositoriesInBookmarks.TryGetValue(oldPath, out repo))
			{
				if (!this.RepositoriesInBookmarks.Remove(oldPath))
				{
					Logger.LogInformation("Unable to remove bookmark repo [{}]", oldPath);
				}

				this.RepositoriesInBookmarks[newPath] = repo;
			}
			if (this.RepositoriesInTabs.TryGetValue(oldPath, out repo))
			{
				if (!this.RepositoriesInTabs.Remove(oldPath))
				{
					Logger.LogInformation("Unable to remove tab repo [{}]", oldPath);
				}

				this.RepositoriesInTabs[newPath] = repo;
			}
			if (this.RepositoriesReferencedElsewhere.TryGetValue(oldPath, out repo))
			{
				if (!this.RepositoriesReferencedElsewhere.Remove(oldPath))
				{
					Logger.LogInformation("Unable to remove elsewhere repo [{}]", oldPath);
				}

				this.RepositoriesReferencedElsewhere[newPath] = repo;
			}
		}

		/// <summary>
		/// Bookmarked repositories; the listing methods give these precedence when a path sits in
		/// several dictionaries.
		/// </summary>
		public ObservableConcurrentDictionary<string, Repository> RepositoriesInBookmarks { get; }
		/// <summary>
		/// Fallback cache for repositories looked up by path that are neither bookmarked nor in a
		/// tab; GetRepositoryForPath fills it and DeleteRepositoryAtPath empties it.
		/// </summary>
		public ObservableConcurrentDictionary<string, Repository> RepositoriesReferencedElsewhere { get; }
		/// <summary>
		/// Repositories currently open in tabs; IsRepositoryOpen and scheduler priority depend on
		/// membership here.
		/// </summary>
		public ObservableConcurrentDictionary<string, Repository> RepositoriesInTabs { get; }

		// This one is returned as only paths that can be processed for the FileWatcher
		public IDictionary<string, Func<string, bool>> GetAllWatchableRepositoryPaths()
		{
			// Each path maps to its repository's IgnoreChangesToThisFilePath, so the watcher can
			// ask per file whether a change matters. The first dictionary holding a path supplies
			// the delegate, and null entries are skipped.
			Dictionary<string, Func<string, bool>> paths = new Dictionary<string, Func<string, bool>>();

			if (this.RepositoriesInBookmarks != null)
			{
				foreach (string key in this.RepositoriesInBookmarks.Keys)
				{
					var value = this.RepositoriesInBookmarks[key];
					if (!paths.ContainsKey(key) && value != null)
					{
						paths.Add(key, value.IgnoreChangesToThisFilePath);
					}
				}
			}
			if (this.RepositoriesInTabs != null)
			{
				foreach (string key in this.RepositoriesInTabs.Keys)
				{
					var value = this.RepositoriesInTabs[key];
					if (!paths.ContainsKey(key) && value != null)
					{
						paths.Add(key, value.IgnoreChangesToThisFilePath);
					}
				}
			}
			if (this.RepositoriesReferencedElsewhere != null)
			{
				foreach (string key in this.RepositoriesReferencedElsewhere.Keys)
				{
					var value = this.RepositoriesReferencedElsewhere[key];
					if (!paths.ContainsKey(key) && value != null)
					{
						paths.Add(key, value.IgnoreChangesToThisFilePath);
					}
				}
			}

			return paths;
		}

		public IEnumerable<Repository> GetAllRepositories()
		{
			HashSet<string> processed = new HashSet<string>();
			// De-duplicates by key, taking bookmarks first, then tabs, then the rest; the capacity
			// is only a starting size based on the bookmark count.
			List<Repository> repos = new List<Repository>(this.RepositoriesInBookmarks.Count());

			if (this.RepositoriesInBookmarks != null)
			{
				foreach (KeyValuePair<string, Repository> pair in this.RepositoriesInBookmarks)
				{
					if (!processed.Contains(pair.Key) && pair.Value != null)
					{
						processed.Add(pair.Key);
						repos.Add(pair.Value);
					}
				}
			}
			if (this.RepositoriesInTabs != null)
			{
				foreach (KeyValuePair<string, Repository> pair in this.RepositoriesInTabs)
				{
					if (!processed.Contains(pair.Key) && pair.Value != null)
					{
						processed.Add(pair.Key);
						repos.Add(pair.Value);
					}
				}
			}
			if (this.RepositoriesReferencedElsewhere != null)
			{
				foreach (KeyValuePair<string, Repository> pair in this.RepositoriesReferencedElsewhere)
				{
					if (!processed.Contains(pair.Key) && pair.Value != null)
					{
						processed.Add(pair.Key);
						repos.Add(pair.Value);
					}
				}
			}

			return repos;
		}

		public bool IsRepositoryOpen(string path)
		{
			// A repository counts as open only if it is in the tabs dictionary; being bookmarked
			// or looked up alone does not count.
			return this.RepositoriesInTabs != null && this.RepositoriesInTabs.ContainsKey(path);
		}

		public bool IsRepositoryOpen(Repository repo)
		{
			if (repo != null && !string.IsNullOrEmpty(repo.Path))
				return this.IsRepositoryOpen(repo.Path);
			return false;
		}

		public TaskScheduler GetPrioritySchedulerForRepository(Repository repo)
		{
			// repo must not be null, because its Path is read first. For example, the focused tab
			// gets HighPriorityUiScheduler, another open tab gets TaskScheduler.Default, and a
			// bookmark not open in a tab gets LowerPriorityUiScheduler.
			if (IsRepositoryFocused(repo.Path))
				return SchedulerManager.HighPriorityUiScheduler;
			else if (IsRepositoryOpen(repo))
				return TaskScheduler.Default;
			else
				return SchedulerManager.LowerPriorityUiScheduler;
		}

		/// <summary>
		/// Set from outside this class; null means no repository has focus.
		/// </summary>
		public Repository FocusedRepository { get; set; }

		public bool IsRepositoryFocused(string path)
		{
			// string.Equals here is ordinal and case-sensitive, so paths must match exactly.
			return FocusedRepository != null && FocusedRepository.Path != null && FocusedRepository.Path.Equals(path);
		}

		/// <summary>
		/// Created by StartRemoteBackgroundCheck; the Elapsed handler stops and restarts this same
		/// instance.
		/// </summary>
		Timer _remoteRefreshTimer;

		public void StartRemoteBackgroundCheck()
		{
			// Like the check period in BackgroundCheckRemotes, zero or negative values fall back
			// to 10 minutes.
			int refreshMinutes = ConfigurationManager.GetSettingValue<int>("CheckRemoteStatusMinutes", 10);
			TimeSpan refreshEvery = TimeSpan.FromMinutes(refreshMinutes > 0 ? refreshMinutes : 10);
			// With AutoReset false, each arming fires only once, so a slow pass never overlaps the
			// next; the handler rearms the timer. For example, a setting of 15 gives 900000 ms.
			_remoteRefreshTimer = new Timer(refreshEvery.TotalMilliseconds)
			{
				AutoReset = false,
				Enabled = true
			};

			_remoteRefreshTimer.Elapsed += _remoteRefreshTimer_Elapsed;
		}

		async void _remoteRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Stopped explicitly so that the later Start measures the interval from the end of the
			// pass, not its beginning.
			_remoteRefreshTimer.Stop();

			// User may have cancelled automatic checking for remote
			if (!ConfigurationManager.GetSettingValue("CheckRemotesAutomatically", true))
				return;

			// The timer restarts only after the pass completes. When automatic checking is turned
			// off, the return above skips that restart and the timer stays stopped.
			await BackgroundCheckRemotes();

			_remoteRefreshTimer.Start();
		}

		async Task BackgroundCheckRemotes()
		{
			Debug.WriteLine("Checking remote repositories...");

			// Repositories should be automatically refreshed every 10 minutes by default
			TimeSpan checkPeriod = TimeSpan.FromMinutes(10);
			// Falls back the same way as the timer interval. For example, with 10 a repository
			// last checked 12 minutes ago is checked now, while one checked 4 minutes ago waits
			// for a later pass.
			int delay = ConfigurationManager.GetSettingValue("CheckRemoteStatusMinutes", 10);
			if (delay > 0)
			{
				checkPeriod = TimeSpan.FromMinutes(delay);
			}

			IEnumerable<Repository> repos = GetAllRepositories();

			foreach (Repository repo in repos)
			{
				if (!repo.CanAutoRefreshRemotes)
					continue;

				if (TimeHelper.HasTimePeriodPassed(repo.LastCheckedRemotes, checkPeriod))
				{
					// Stamped before the check, so a repository whose check fails still waits a
					// full period; the non-blocking CheckRemoteForUpdates logs errors instead of
					// throwing.
					repo.LastCheckedRemotes = DateTime.Now;
					await CheckRemoteForUpdates(repo, false);
					// The two-second pause spaces out the checks, so a pass takes at least two
					// seconds for each repository it checks.
					await Task.Delay(2000);
				}
			}
		}

		/// <summary>
		/// Injected services, assigned once in the constructor and read-only afterwards.
		/// </summary>
		public IDispatcher Dispatcher { get; }
		public IConfigurationManager ConfigurationManager { get; }
		public IAccountManager AccountManager { get; }
		public IDvcsManager DvcsManager { get; }
		public ISchedulerManager SchedulerManager { get; }
	}
}
