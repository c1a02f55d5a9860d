/*
 * Models one working copy for the UI. It caches status reported by an IRepoHandler, exposes that
 * status as ReactiveUI properties, and keeps per-repository settings that are written as JSON and
 * read from JSON or an older XML form. Most status getters pull lazily through CheckSummary: off
 * the UI thread, it asks the handler for a fresh summary only when the dirty flag is set, then
 * raises change notifications on the dispatcher. NotifyUpdated marks both the summary and the
 * revision dirty, and SuppressUpdates holds and merges those notifications until it is cleared.
 * Settings setters write into CustomSettings and set _settingsDirty, which SaveConfig checks
 * before writing. Helpers build project and pull-request web URLs, filter file-watcher paths
 * against the handler's ignore rules, and locate an avatar image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Api.Host.Scm;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Shared;
using SourceTree.Utils;
using Newtonsoft.Json;

namespace SourceTree.Model
{
	public class Repository : ReactiveObject
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(Repository));

		private string _currentBranch;
		/// <summary>
		/// Filled only by CheckCurrentRevision, together with the branch.
		/// </summary>
		private string _currentRevision;
		private readonly object _checkRemotesLocker = new object();
		private readonly object _currentRevisionLocker = new object();
		/// <summary>
		/// Volatile so the unlocked fast-path check in CheckCurrentRevision sees writes made under
		/// _currentRevisionLocker on other threads. It starts true so the first read fetches.
		/// </summary>
		private volatile bool _currentRevisionDirty = true;
		private readonly object _incomingOutgoingLocker = new object();
		private readonly object _summaryLock = new object();
		/// <summary>
		/// Public so callers can serialize their own work with the summary refresh. CheckSummary
		/// holds it while calling Handler.Summary and copying the result into fields.
		/// </summary>
		public object SummaryRunTaskLock { get; } = new object();
		private bool _isClean;
		private bool _isGraftInProgress;
		private bool _isMergeInProgress;
		private bool _isNewBranch;
		private bool _isRebaseInProgress;
		private bool _isUsingLargeFiles;
		private bool _isUsingFlow;
		private string _name;
		private uint _numFilesAdded;
		private uint _numFilesCopiedRenamed;
		private uint _numFilesMissing;
		private uint _numFilesModified;
		private uint _numFilesRemoved;
		private uint _numFilesUnknown;
		private uint _numFilesUnresolved;
		private string _originalBranch;
		/// <summary>
		/// Volatile for the same reason as _currentRevisionDirty. It starts true so the first
		/// CheckSummary fetches.
		/// </summary>
		private volatile bool _summaryDirty = true;
		/// <summary>
		/// Stays true until a summary has been copied in. ForceCheckSummaryFlags sets it back to
		/// true.
		/// </summary>
		private bool _summaryEmpty = true;
		private List<string> _parents;
		private string _path;
		/// <summary>
		/// Holds the update that arrived while SuppressUpdates was on. Later updates are OR-merged
		/// into this same object.
		/// </summary>
		private RepoUpdatedEventArgs _pendingUpdateEventArgs;
		private bool _suppressUpdates;

		private readonly object _configLock = new object();
		/// <summary>
		/// Shared by SaveConfig and LoadConfig. PreserveReferencesHandling.Objects writes reference
		/// markers so shared objects round-trip as one instance, and TypeNameHandling.None keeps
		/// type names out of the file.
		/// </summary>
		private readonly JsonSerializer _configSerializer = JsonSerializer.Create(new JsonSerializerSettings()
		{
			PreserveReferencesHandling = PreserveReferencesHandling.Objects,
			Formatting = Formatting.Indented,
			TypeNameHandling = TypeNameHandling.None
		});

		/// <summary>
		/// All three helpers are built with deferSubscription, so their source observables are
		/// subscribed only when Value is first read.
		/// </summary>
		private ObservableAsPropertyHelper<bool> _hasRemoteProjectLinks;
		private ObservableAsPropertyHelper<bool> _isDetachedHead;
		// used for determining if file watching and other automated fetching operations, but not for unused fetch button
		private ObservableAsPropertyHelper<bool> _canAutoRefreshRemotes;

		// used only for caching file and folder ignore results
		private HashSet<string> _ignoredFilePathCache = new HashSet<string>();
		/// <summary>
		/// Holds raw paths and repository-relative directories that the handler reported as not
		/// ignored. Both cache sets are cleared when the ignore file itself changes.
		/// </summary>
		private HashSet<string> _notIgnoredFilePathCache = new HashSet<string>();

		// This is just to add a little caching to the LargeFiles calls
		// because HG likes to return to slow on that call
		private bool? _cachedIsUsingLargeFiles = null;
		/// <summary>
		/// Null means not yet read. Reading IsUsingLargeFiles or IsUsingFlow fills both caches from
		/// the latest summary.
		/// </summary>
		private bool? _cachedIsUsingFlow = null;

		// IconPath (avatar image)
		private string _iconPath = "";

		// is used for skipping summary calc when repo is being deleted
		public bool IsBeingDeleted
		{
			get;
			set;
		}

		/// <summary>
		/// LoadConfig can swap in a new instance. The shortcut properties below read through
		/// whichever instance is current.
		/// </summary>
		internal RepositoryCustomSettings CustomSettings
		{
			get;
			set;
		}

		#region RepositoryCustomSettings Shortcut Properties

		public ReactiveUI.Legacy.IReactiveList<RepositoryRemoteProjectLink> RemoteProjectLinks
		{
			get
			{
				return CustomSettings.RemoteProjectLinks;
			}
		}

		public List<CommitTextLink> CommitTextLinks
		{
			get
			{
				return CustomSettings.CommitTextLinks;
			}
			set
			{
				// Replacing the list marks settings dirty but raises no property change.
				CustomSettings.CommitTextLinks = value;
				_settingsDirty = true;
			}
		}

		public List<SubtreeLink> SubtreeLinks
		{
			get
			{
				return CustomSettings.SubtreeLinks;
			}
			set
			{
				CustomSettings.SubtreeLinks = value;
				_settingsDirty = true;
			}
		}

		public IConfigurationManager ConfigurationManager { get; }

		public IAccountManager AccountManager { get; }

		public IRepositoryManager RepositoryManager { get; }

		public IDispatcher Dispatcher { get; }

		#endregion

		public event EventHandler<RepoUpdatedEventArgs> Updated;
		public event EventHandler<EventArgs> SummaryUpdated;
		public event EventHandler<EventArgs> IncomingOutgoingUpdated;

		public bool SuppressUpdates
		{
			get
			{
				return _suppressUpdates;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _suppressUpdates, value);

				// Leaving suppression replays the one merged update held in
				// _pendingUpdateEventArgs and then drops it. Turning suppression on changes
				// nothing else here.
				if (!_suppressUpdates && _pendingUpdateEventArgs != null)
				{
					NotifyUpdated(_pendingUpdateEventArgs);
					_pendingUpdateEventArgs = null;
				}
			}
		}

		public string CurrentRevision
		{
			get
			{
				// Refreshes revision and branch first when they are marked dirty.
				CheckCurrentRevision();
				return _currentRevision;
			}
		}

		public bool ShouldAutoRefreshRepositoryViews
		{
			get
			{
				// Three gates apply in order: the global RefreshOnFileEvents setting (default
				// true), deletion in progress, then the per-repository AutoRefresh flag.
				if (!ConfigurationManager.GetSettingValue<bool>("RefreshOnFileEvents", true))
					return false;

				if (IsBeingDeleted)
					return false;

				return CustomSettings.AutoRefresh;
			}
		}

		public Repository()
		{
			// Sets up only CustomSettings; Handler, Dispatcher and the reactive helpers stay null.
			this.CustomSettings = new RepositoryCustomSettings();
		}

		public Repository(IAccountManager accountManager, IRepositoryManager repositoryManager, IRepoHandler handler,
			IConfigurationManager configurationManager, IDispatcher dispatcher)
		{
			_checkRemotesLocker = new object();
			_currentRevisionLocker = new object();
			_currentRevisionDirty = true;
			_incomingOutgoingLocker = new object();
			SummaryRunTaskLock = new object();
			_summaryLock = new object();
			_summaryDirty = true;
			_summaryEmpty = true;
			_configLock = new object();
			_configSerializer = JsonSerializer.Create(new JsonSerializerSettings()
			{
				PreserveReferencesHandling = PreserveReferencesHandling.Objects,
				Formatting = Formatting.Indented,
				TypeNameHandling = TypeNameHandling.None
			});
			_ignoredFilePathCache = new HashSet<string>();
			_notIgnoredFilePathCache = new HashSet<string>();
			_cachedIsUsingLargeFiles = null;
			_cachedIsUsingFlow = null;
			_iconPath = "";
			AccountManager = accountManager;
			RepositoryManager = repositoryManager;
			Handler = handler;
			ConfigurationManager = configurationManager;
			this.CustomSettings = new RepositoryCustomSettings();
			Dispatcher = dispatcher;
			// The helper watches Count on the current RemoteProjectLinks list and is true when
			// Count is above zero.
			_hasRemoteProjectLinks = RemoteProjectLinks.WhenAny(list => list.Count, p => p.Value > 0)
				.ToProperty(this, vm => vm.HasRemoteProjectLinks, false, deferSubscription: true);

			// Detached head holds only for Git, when the branch text equals the handler's detached
			// marker.
			_isDetachedHead = this.WhenAnyValue(vm => vm.CurrentBranch, vm => vm.RepoType,
				(currentBranch, repoType) =>
					string.Equals(currentBranch, Handler.DetachedBranchText)
					&& repoType == RepoType.Git)
				.ToProperty(this, vm => vm.IsDetachedHead, false, deferSubscription: true);

			// Background fetching needs AutoRefreshRemotes on, no deletion in progress and a Git
			// repository. Before subscription the value is true.
			_canAutoRefreshRemotes = this.WhenAnyValue(vm => vm.AutoRefreshRemotes, vm => vm.IsBeingDeleted, vm => vm.RepoType,
				(autoRefresh, isBeingDeleted, repoType) => (autoRefresh && !isBeingDeleted && repoType == RepoType.Git))
				.ToProperty(this, vm => vm.CanAutoRefreshRemotes, true, deferSubscription: true);
		}

		public Repository(IAccountManager accountManager, IRepositoryManager repositoryManager, IRepoHandler handler,
			IConfigurationManager configurationManager, string path, IDispatcher dispatcher)
			: this(accountManager, repositoryManager, handler, configurationManager, dispatcher)
		{
			// Path is set before validation because CheckPathIsValid and LoadConfig both read it.
			_path = path;

			// Check path is valid and derive name from path
			CheckPathIsValid();
			// With a path, the name is derived and saved settings are loaded. The
			// HasRemoteProjectLinks helper is then rebuilt with an immediate subscription, because
			// LoadConfig may have replaced CustomSettings and with it the list the first helper
			// watched.
			if (_path != null)
			{
				// Name is the last path segment; for example, a path ending in projects\app gives
				// app.
				_name = System.IO.Path.GetFileName(_path);
			// Load custom settings from <_path>/.git/sourcetreeconfig
			LoadConfig();
			// Attach an OAPH onto RemoteProjectLinks in order to determine whether List is updated
			_hasRemoteProjectLinks = RemoteProjectLinks.WhenAny(list => list.Count, p => p.Value > 0)
				.ToProperty(this, vm => vm.HasRemoteProjectLinks, false, deferSubscription: false);
			}
		}

		/// <summary>
		/// Guarantees updated summary
		/// </summary>
		public void CheckSummary()
		{
			// Returns without work while deleting or without a handler, leaving cached values in
			// place.
			if (IsBeingDeleted || Handler == null)
			{
				return;
			}

			// check is being done on UI thread and prevents deadlocks
			if (Thread.CurrentThread == Dispatcher.Thread)
			{
				// On the UI thread the cached values are returned as they are, so a property read
				// there does not run Handler.Summary from this method.
				return;
			}

			// Revalidates on every call, updating IsPathValid and ValidationError as a side
			// effect.
			CheckPathIsValid();

			if (!IsPathValid)
			{
				return;
			}

			Logger.LogDebug("Called Checksummary for [{0}]", Path);

			// Set only when this call did the fetch, so change notifications and SummaryUpdated
			// fire once per refresh.
			var notifyChanges = false;
			lock (SummaryRunTaskLock)
			{
				// Revision and branch are refreshed first, under the same lock.
				CheckCurrentRevision();
#pragma warning disable 618
				if (_summaryDirty)
				{
					Logger.LogDebug("Calling Summary for [{0}]", Path);
					// The flag is cleared before the fetch. An update arriving during the handler
					// call sets it again, so the next read refetches.
					_summaryDirty = false;
					notifyChanges = true;
					var summary = Handler.Summary(Path);
					_isClean = summary.isClean;
					_isMergeInProgress = summary.isMergeInProgress;
					_isGraftInProgress = summary.isGraftInProgress;
					_isRebaseInProgress = summary.isRebaseInProgress;
					_isNewBranch = summary.isNewBranch;
					_isUsingLargeFiles = summary.isUsingLargeFiles;
					_isUsingFlow = summary.isUsingFlow;
					_numFilesAdded = summary.numFilesAdded;
					_numFilesMissing = summary.numFilesMissing;
					_numFilesModified = summary.numFilesModified;
					_numFilesRemoved = summary.numFilesRemoved;
					_numFilesUnknown = summary.numFilesUnknown;
					_numFilesUnresolved = summary.numFilesUnresolved;
					// Copies and renames are counted together; for example, 1 copied and 2 renamed
					// gives 3.
					_numFilesCopiedRenamed = summary.numFilesCopied + summary.numFilesRenamed;
					_parents = summary.parents;
					_summaryEmpty = false;
					Logger.Log(LogLevel.Debug,"UncommittedChanges\r\n" +
						$"IsClean:{summary.isClean}\r\n" +
						$"NumFilesUnknown:{summary.numFilesUnknown}\r\n" +
						$"NumFilesMissing:{summary.numFilesMissing}\r\n" +
						$"IsNewBranch:{summary.isNewBranch}\r\n");
				}
#pragma warning restore 618
			}

			// Raised on every pass that gets past validation, even when nothing was fetched.
			this.RaisePropertyChanged(nameof(SummaryDirty));
			// Avatar lookup also runs on each such pass, so an icon added later is picked up.
			DetectValidRepoAvatarPath();
			if (notifyChanges)
			{
				// The fields were written directly, so notifications are raised here in one
				// asynchronous batch on the dispatcher. SummaryUpdated below fires on the calling
				// thread, possibly before that batch runs.
				Dispatcher.InvokeAsync(() =>
				{
					this.RaisePropertyChanged(nameof(IsClean));
					this.RaisePropertyChanged(nameof(IsMergeInProgress));
					this.RaisePropertyChanged(nameof(IsGraftInProgress));
					this.RaisePropertyChanged(nameof(IsRebaseInProgress));
					this.RaisePropertyChanged(nameof(IsNewBranch));
					this.RaisePropertyChanged(nameof(IsUsingLargeFiles));
					this.RaisePropertyChanged(nameof(IsUsingFlow));
					this.RaisePropertyChanged(nameof(NumFilesAdded));
					this.RaisePropertyChanged(nameof(NumFilesMissing));
					this.RaisePropertyChanged(nameof(NumFilesPending));
					this.RaisePropertyChanged(nameof(NumFilesModified));
					this.RaisePropertyChanged(nameof(NumFilesRemoved));
					this.RaisePropertyChanged(nameof(NumFilesUnknown));
					this.RaisePropertyChanged(nameof(NumFilesUnresolved));
					this.RaisePropertyChanged(nameof(NumFilesCopiedRenamed));
					this.RaisePropertyChanged(nameof(Parents));
					this.RaisePropertyChanged(nameof(SummaryEmpty));
					this.RaisePropertyChanged(nameof(CurrentBranch));
				});
				NotifySummaryUpdated();
			}
		}

		private void NotifySummaryUpdated()
		{
			// Copied to a local so a concurrent unsubscribe cannot null the delegate between the
			// check and the call.
			var handler = SummaryUpdated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void NotifyUpdated(RepoUpdatedEventArgs args)
		{
			Logger.LogDebug("Called NotifyUpdated");
			// While suppressed, updates are merged rather than queued, by OR-ing the flags. For
			// example, a pending LogUpdated plus an incoming WorkingCopyUpdated leaves both true.
			// The first args object is kept and mutated.
			if (_suppressUpdates)
			{
				if (_pendingUpdateEventArgs != null)
				{
					_pendingUpdateEventArgs.LogUpdated |= args.LogUpdated;
					_pendingUpdateEventArgs.WorkingCopyUpdated |= args.WorkingCopyUpdated;
				}
				else
					_pendingUpdateEventArgs = args;
			}
			else
			{
				// Marking both flags dirty makes the next status read refetch summary and revision
				// before handlers look at them.
				SummaryDirty = true;
				_currentRevisionDirty = true;
				var handler = Updated;
				if (handler != null)
				{
					Logger.LogDebug("Calling Updated event handler");
					handler(this, args);
				}
			}
		}

		/// <summary>
		/// Guarantees updated current revision
		/// </summary>
		private void CheckCurrentRevision()
		{
			// Unlocked fast path. The flag is checked again under the lock, so only one thread
			// queries the handler.
			if (IsBeingDeleted || !_currentRevisionDirty)
			{
				return;
			}

			string branch = null;
			var branchRead = false;
			lock (_currentRevisionLocker)
			{
				if (_currentRevisionDirty)
				{
					_currentRevision = Handler.GetCurrentRevision(Path);
					branch = Handler.CurrentBranch(Path);
					branchRead = true;
					_currentRevisionDirty = false;
				}
			}

			if (branchRead)
			{
				// The branch is assigned after the lock is released, so change subscribers do not
				// run while it is held.
				CurrentBranch = branch;
			}
		}

		// Properties -------------------------------------------------------
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _name, value);
			}
		}

		public virtual String Path
		{
			get
			{
				return _path;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _path, value);
			}
		}

		public virtual RepoType RepoType
		{
			get
			{
				// No handler means RepoType.None, which the Git and Mercurial checks in this class
				// treat as neither.
				return Handler == null ? RepoType.None : Handler.RepositoryType;
			}
		}

		public static string GitDirName = ".git";

		public static string HgDirName = ".hg";

		/// <summary>
		/// Maps each repository type to its metadata folder. Subversion maps to the Git folder
		/// name, and None maps to a placeholder name.
		/// </summary>
		private static Dictionary<RepoType, string> _repoSubdirDictionary =
			new Dictionary<RepoType, string>()
			{
				{ RepoType.Git,  GitDirName },
				{ RepoType.Mercurial,  HgDirName },
				{ RepoType.None, ".none" },
				{ RepoType.Subversion, GitDirName }
			};

		/// <summary>
		/// DetectValidRepoAvatarPath checks these in this order, and the first existing file wins.
		/// </summary>
		private static List<string> PossibleIconFiles =
			new List<string>()
			{
				"icon.png",
				"icon.jpg",
				"icon.gif",
				"icon.tiff",
				"logo.png",
				"logo.jpg",
				"logo.gif",
				"logo.tiff",
				"avatar.png",
				"avatar.jpg",
				"avatar.gif",
				"avatar.tiff"
			};

		public bool SummaryEmpty
		{
			get
			{
				return _summaryEmpty;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _summaryEmpty, value);
			}
		}

		public bool SummaryDirty
		{
			get
			{
				return _summaryDirty;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _summaryDirty, value);
			}
		}

		/// <summary>
		/// Like most status getters below, reading calls CheckSummary first, so off the UI thread a
		/// dirty summary is fetched before the value is returned.
		/// </summary>
		public List<string> Parents
		{
			get
			{
				CheckSummary();
				return _parents;
			}
			// Private setters raise change notification, but CheckSummary writes the backing
			// fields directly and raises its own notifications.
			private set
			{
				this.RaiseAndSetIfChanged(ref _parents, value);
			}
		}

		public bool IsClean
		{
			get
			{
				CheckSummary();
				return _isClean;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _isClean, value);
			}
		}

		public uint NumFilesAdded
		{
			get
			{
				CheckSummary();
				return _numFilesAdded;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesAdded, value);
			}
		}

		public uint NumFilesModified
		{
			get
			{
				CheckSummary();
				return _numFilesModified;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesModified, value);
			}
		}

		public uint NumFilesRemoved
		{
			get
			{
				CheckSummary();
				return _numFilesRemoved;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesRemoved, value);
			}
		}

		public uint NumFilesUnresolved
		{
			get
			{
				CheckSummary();
				return _numFilesUnresolved;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesUnresolved, value);
			}
		}

		public uint NumFilesUnknown
		{
			get
			{
				CheckSummary();
				return _numFilesUnknown;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesUnknown, value);
			}
		}

		public uint NumFilesMissing
		{
			get
			{
				CheckSummary();
				return _numFilesMissing;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesMissing, value);
			}
		}

		public uint NumFilesCopiedRenamed
		{
			get
			{
				CheckSummary();
				return _numFilesCopiedRenamed;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _numFilesCopiedRenamed, value);
			}
		}

		public uint NumFilesPending
		{
			get
			{
				// Sum of three getters, each of which calls CheckSummary. For example, 2 added, 3
				// modified and 1 removed gives 6. Missing, unknown and unresolved files are not
				// counted.
				return NumFilesAdded + NumFilesModified + NumFilesRemoved;
			}
		}

		public string CurrentBranch
		{
			get
			{
				// Calls CheckSummary, which refreshes the branch through CheckCurrentRevision when
				// it is dirty.
				CheckSummary();
				return _currentBranch;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _currentBranch, value);
			}
		}

		public bool IsMergeInProgress
		{
			get
			{
				CheckSummary();
				return _isMergeInProgress;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isMergeInProgress, value);
			}
		}

		public bool IsRebaseInProgress
		{
			get
			{
				CheckSummary();
				return _isRebaseInProgress;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isRebaseInProgress, value);
			}
		}

		// Remote tracking - we need to know if we have outstanding incoming
		// changes, or changes pending locally to sync with remote(s).
		public uint IncomingChangesCount
		{
			get
			{
				return CustomSettings.IncomingSavedCount;
			}
			private set
			{
				// Compared before the raise, so the label notification and the dirty flag happen
				// only on a real change.
				if (CustomSettings.IncomingSavedCount != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.IncomingSavedCount, value);
					this.RaisePropertyChanged(nameof(IncomingOutgoingLabel));
					_settingsDirty = true;
				}
			}
		}

		public uint OutgoingChangesCount
		{
			get
			{
				return CustomSettings.OutgoingSavedCount;
			}
			private set
			{
				if (CustomSettings.OutgoingSavedCount != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.OutgoingSavedCount, value);
					this.RaisePropertyChanged(nameof(IncomingOutgoingLabel));
					_settingsDirty = true;
				}
			}
		}

		public string IncomingOutgoingLabel
		{
			get
			{
				// The outgoing annotation comes first, then the incoming one, separated by a
				// space. For example, outgoing 2 and incoming 0 gives only the ahead part, and 0
				// and 0 gives an empty string.
				var builder = new System.Text.StringBuilder();
				if (OutgoingChangesCount != 0)
				{
					builder.AppendFormat(SourceTree.Localisation.Labels.GitAheadAnnotate, OutgoingChangesCount);
				}
				if (IncomingChangesCount != 0)
				{
					if (builder.Length > 0)
						builder.Append(" ");
					builder.AppendFormat(SourceTree.Localisation.Labels.GitBehindAnnotate, IncomingChangesCount);
				}
				return builder.ToString();
		}
		}

		public DateTime LastCheckedRemotes
		{
			get
			{
				return CustomSettings.LastCheckedRemotes;
			}
			set
			{
				if(CustomSettings.LastCheckedRemotes != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.LastCheckedRemotes, value);
					_settingsDirty = true;
				}
			}
		}

		public bool IsGraftInProgress
		{
			get
			{
				CheckSummary();
				return _isGraftInProgress;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isGraftInProgress, value);
			}
		}

		public string OriginalBranch
		{
			get
			{
				CheckSummary();
				return _originalBranch;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _originalBranch, value);
			}
		}

		public bool IsNewBranch
		{
			get
			{
				CheckSummary();
				return _isNewBranch;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isNewBranch, value);
			}
		}

		public bool IsDetachedHead
		{
			get
			{
				return _isDetachedHead.Value;
			}
		}

		public bool IsUsingLargeFiles
		{
			get
			{
				CheckSummary();
				// Reading either live flag refreshes both cached flags from the same summary.
				_cachedIsUsingLargeFiles = _isUsingLargeFiles;
				_cachedIsUsingFlow = _isUsingFlow;
				return _isUsingLargeFiles;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isUsingLargeFiles, value);
			}
		}

		public bool CachedIsUsingLargeFiles
		{
			get
		{
				// The first read fills the cache through IsUsingLargeFiles. Later reads return the
				// stored value even after the summary changes, until IsUsingLargeFiles or
				// IsUsingFlow is read again.
				if (_cachedIsUsingLargeFiles == null)
				{
					_cachedIsUsingLargeFiles = IsUsingLargeFiles;
				}

				return _cachedIsUsingLargeFiles.Value;
			}
		}

		public bool IsUsingFlow
		{
			get
			{
				CheckSummary();
				_cachedIsUsingLargeFiles = _isUsingLargeFiles;
				_cachedIsUsingFlow = _isUsingFlow;
				return _isUsingFlow;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref _isUsingFlow, value);
			}
		}

		public bool CachedIsUsingFlow
		{
			get
		{
				// Same scheme as CachedIsUsingLargeFiles, filled through IsUsingFlow.
				if (_cachedIsUsingFlow == null)
				{
					_cachedIsUsingFlow = IsUsingFlow;
				}

				return _cachedIsUsingFlow.Value;
			}
		}

		public bool AutoRefresh
		{
			get { return CustomSettings.AutoRefresh; }
			set { if (this.RaiseAndSetIfChanged(ref CustomSettings.AutoRefresh, value)) _settingsDirty = true; }
		}

		// When false, SourceTree won't run "git fetch" on behalf of user, but only by 
		// her command
		public bool AutoRefreshRemotes
		{
			get { return CustomSettings.AutoRefreshRemotes; }
			set { if (this.RaiseAndSetIfChanged(ref CustomSettings.AutoRefreshRemotes, value)) _settingsDirty = true; }
		}

		// used for determining if ST will "git fetch" in background thread or not
		public bool CanAutoRefreshRemotes
		{
			get
			{
				return _canAutoRefreshRemotes.Value;
			}
		}

		#region User Settings stored in sourcetreeconfig
		public string DraftCommitMsg
		{
			get
			{
				return CustomSettings.DraftCommitMsg;
			}
			set
			{
				// Unlike its neighbours, this marks settings dirty on every assignment, even of an
				// unchanged message.
				this.RaiseAndSetIfChanged(ref CustomSettings.DraftCommitMsg, value);
				_settingsDirty = true;
			}
		}

		public int LogBranchFilterIndex
		{
			get
			{
				return CustomSettings.LogBranchFilterIndex;
			}
			set
			{
				if (CustomSettings.LogBranchFilterIndex != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.LogBranchFilterIndex, value);
					_settingsDirty = true;
				}
			}
		}

		public List<string> SidebarExpandedItems
		{
			get
			{
				return CustomSettings.SidebarExpandedItems;
			}
			set
			{
				// Reference comparison: assigning a different list with the same items still
				// counts as a change.
				if (CustomSettings.SidebarExpandedItems != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.SidebarExpandedItems, value);
					_settingsDirty = true;
				}
			}
		}

		public double SidebarWidth
		{
			get
			{
				return CustomSettings.SidebarWidth;
			}
			set
			{
				if (CustomSettings.SidebarWidth != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.SidebarWidth, value);
					_settingsDirty = true;
				}
			}
		}

		public bool NeedsLargeFilesPull
		{
			get
			{
				return CustomSettings.NeedsLargeFilesPull;
			}
			set
			{
				if (CustomSettings.NeedsLargeFilesPull != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.NeedsLargeFilesPull, value);
					_settingsDirty = true;
				}
			}
		}

		public RepoViewMode LastUsedView
		{
			get
			{
				return CustomSettings.LastUsedView;
			}
			set
			{
				if (CustomSettings.LastUsedView != value)
				{
					this.RaiseAndSetIfChanged(ref CustomSettings.LastUsedView, value);
					_settingsDirty = true;
				}
			}
		}

		#endregion

		#region File and directory helper
		public string GetRepoSubdir()
		{
			// If RepoType has no entry, TryGetValue sets result to null, so callers can receive
			// null rather than an empty string.
			var result = string.Empty;

			_repoSubdirDictionary.TryGetValue(RepoType, out result);

			return result;
		}

		public string GetAbsoluteFilename(string repoRelativeFilename)
		{
			// Null or empty input gives an empty string.
			if (string.IsNullOrEmpty(repoRelativeFilename))
			{
				return string.Empty;
			}
			else if (repoRelativeFilename.StartsWith("\\\\") || repoRelativeFilename.Contains(":\\\\"))
			{
				// On Windows 10, SourceTree would try to open Windows Explorer by UNC path, bad repo user input
				Logger.LogWarning(String.Format("Attempt to open UNC repo path in Explorer: {0}", repoRelativeFilename));
				// Input that starts with two backslashes, or contains a colon followed by two
				// backslashes, is refused with a warning and an empty result.
				return string.Empty;
			}

			// Forward slashes become backslashes before joining; for example, src/app.cs becomes
			// src\app.cs under Path.
			var repoRelativeFilenameNormalized = repoRelativeFilename.Replace('/', '\\');
			return FileHelper.CombinePath(Path, repoRelativeFilenameNormalized);
		}

		private string ConfigFileName()
		{
			if (Handler == null)
			{
				return null;
			}

			// The handler decides where the metadata directory is, and the settings file lives
			// inside it. Null is returned when that directory is missing, with a warning if a path
			// was given.
			string path = Handler.GetConfigPath(Path);
			if (FileHelper.DirectoryExists(path))
				return FileHelper.CombinePath(path, "sourcetreeconfig");

			if (!String.IsNullOrWhiteSpace(path))
			{
				Logger.LogWarning(String.Format("Repository: [{0}] does not exist", path));
			}

			return null;
		}
		#endregion

		#region Configuration (or local state)

		public void SaveConfig()
		{
			// Guards apply in order: nothing to save, repository being deleted, invalid path. Each
			// one returns without touching disk.
			if (!_settingsDirty)
				return;

			if (IsBeingDeleted)
				return;

			if (!IsPathValid)
				return;

			var path = ConfigFileName();

			if (path == null)
			{
				Logger.LogError("Repository: could not find valid path to save repo config");
				return;
			}

			lock (_configLock)
			{
				Logger.LogDebug($"CustomSettings. Repo name: {Name}");
				Logger.LogDebug($"CustomSettings: {CustomSettings.ToString()}");

				// Always writes the .json form. The name without the suffix is only read, by the
				// XML fallback in LoadConfig.
				string newFilePath = $"{path}.json";
				// A false return from WriteFileAtomically leaves _settingsDirty set, so a later
				// call tries again.
				if (FileHelper.WriteFileAtomically(newFilePath, (s) => { using (var writer = new StreamWriter(s)) _configSerializer.Serialize(writer, CustomSettings); }))
				{
					_settingsDirty = false;
					Logger.LogDebug("CustomSettings. Saved.");
				}
				else
				{
							Logger.LogDebug("CustomSettings. Saving failed. Find more info in main log file.");
				}
			}
		}

		public void LoadConfig()
		{
			// A missing config directory leaves the current settings and the dirty flag untouched.
			string path = ConfigFileName();

			if (path == null)
				return;

			string newFilePath = path + ".json";

			lock (_configLock)
			{
				try
				{
					// The JSON file takes precedence, and a null deserialization result keeps the
					// current settings.
					if (FileHelper.FileExists(newFilePath))
					{
						using (StreamReader reader = File.OpenText(newFilePath))
						{
							var settings = (RepositoryCustomSettings)_configSerializer.Deserialize(reader, typeof(RepositoryCustomSettings));
							if (settings != null)
							{
								this.CustomSettings = settings;
							}
						}
					}
					else if (FileHelper.FileExists(path))
					{
						// The older XML form is read with DTDs prohibited and no XmlResolver, so
						// external entities are not resolved.
						var xmlSerializer = new XmlSerializer(typeof(RepositoryCustomSettings));
						using (Stream stream = File.OpenRead(path))
						using (var xmlReader = System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings
						{
							DtdProcessing = System.Xml.DtdProcessing.Prohibit,
							XmlResolver = null
						}))
						{
							this.CustomSettings = (RepositoryCustomSettings)xmlSerializer.Deserialize(xmlReader);
						}
					}
				}
				catch (Exception ex)
				{
					// Catch all, because we don't want to stop the repo from opening because
					// the custom settings were bad
					Logger.LogError(ex, "Unable to deserialize config: " + ex);
				}
			}

			// Reached after a load, when no file exists, and after a caught error. In each case
			// the loaded or default settings are not written back until something changes.
			_settingsDirty = false;
		}

		#endregion

		#region Misc utilities

		/// <summary>
		/// Simple utility test for hg repos during a merge
		/// </summary>
		/// <returns></returns>
		public bool IsParentAmbiguous()
		{
			// True only for Mercurial with a merge in progress. Reading IsMergeInProgress may
			// trigger a summary fetch.
			return IsMergeInProgress && RepoType == RepoType.Mercurial;
		}

		public string ResolveParentAmbiguity()
		{
			// Delegates to the repository manager, passing this instance.
			return RepositoryManager.ResolveParentAmbiguity(this);
		}
		#endregion

		#region Validation

		/// <summary>
		/// Check the working directory state
		/// Set IsPathValid and ValidationError
		/// </summary>
		public bool CheckPathIsValid()
		{
			// Checks stop at the first failure, in this order: null path, missing directory, no
			// handler, handler rejects the directory. Only a null path gets its own message; the
			// others share the moved-or-deleted text. ValidationError keeps its previous value on
			// success.
			if (Path == null)
			{
				IsPathValid = false;
				ValidationError = SourceTree.Localisation.Messages.InvalidPathTitle;
				return false;
			}
			if (!FileHelper.DirectoryExists(Path))
			{
				IsPathValid = false;
				ValidationError = SourceTree.Localisation.Labels.RepoMovedOrDeleted;
				return false;
			}
			if (Handler == null)
			{
				IsPathValid = false;
				ValidationError = SourceTree.Localisation.Labels.RepoMovedOrDeleted;
				return false;
			}
			if (!Handler.ValidateWorkingDirectory(Path))
			{
				IsPathValid = false;
				ValidationError = SourceTree.Localisation.Labels.RepoMovedOrDeleted;
				return false;
			}

			IsPathValid = true;
			return true;
		}

		public void ForceCheckSummary()
		{
			// The flags must be set before CheckSummary, which otherwise returns the cached
			// values.
			ForceCheckSummaryFlags();
			CheckSummary();
		}

		public void ForceCheckSummaryFlags()
		{
			SummaryDirty = true;
			// SummaryEmpty becomes true here and turns false again only when CheckSummary
			// completes a fetch.
			SummaryEmpty = true;
			_currentRevisionDirty = true;
		}

		#endregion

		/// <summary>
		/// This method is called by a task created by RepositoryTreeNodeViewModel.deserialisationTask
		/// We assume that the remotes are all available and not used by anything else
		/// </summary>
		public void NotifyRemoteChangesIncomingOutgoing(uint incoming, uint outgoing)
		{
			lock (_checkRemotesLocker)
			{
				// The timestamp is updated on every call, even when the counts are unchanged.
				this.LastCheckedRemotes = DateTime.Now;
			}

			lock (_incomingOutgoingLocker)
			{
				// When both counts match, the early return skips SaveConfig and
				// IncomingOutgoingUpdated, and the timestamp change stays dirty for a later save.
				if (incoming != this.IncomingChangesCount || outgoing != this.OutgoingChangesCount)
				{
					this.IncomingChangesCount = incoming;
					this.OutgoingChangesCount = outgoing;
				}
				else
				{
					return;
				}
			}

			Logger.LogDebug("CustomSettings. Saving config...");
			// Saved outside both locks.
			SaveConfig();

			NotifyIncomingOutgoingUpdated();
		}

		private void NotifyIncomingOutgoingUpdated()
		{
			EventHandler<EventArgs> handler = IncomingOutgoingUpdated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		#region RemoteProjectLinks

		public bool HasRemoteProjectLinks
		{
			// A null list makes the comparison false, so the result is false.
			get => RemoteProjectLinks?.Count > 0;
		}

		public RepositoryRemoteProjectLink GetRemoteProjectLinkForRemote(string remote)
		{
			if (!HasRemoteProjectLinks)
				return null;

			foreach (var rprl in RemoteProjectLinks)
			{
				// Exact ordinal name match; the first matching link wins.
				if (string.Equals(rprl.RemoteName, remote))
					return rprl;
			}

			return null;
		}

		public RepositoryRemoteProjectLink GetFuzzyMatchedRemoteProjectLink(RepositoryRemoteProjectLink projectLink)
		{
			// Returns the first link where the identifier, clone URL or project URL is non-empty
			// on the stored link and equal to the given link's value. For example, matching clone
			// URLs alone are enough even if the identifiers differ.
			return RemoteProjectLinks.FirstOrDefault(repoRemoteProjectLink =>
				(!string.IsNullOrEmpty(repoRemoteProjectLink.Identifier) && repoRemoteProjectLink.Identifier == projectLink.Identifier) ||
				(!string.IsNullOrEmpty(repoRemoteProjectLink.CloneUrl) && repoRemoteProjectLink.CloneUrl == projectLink.CloneUrl) ||
				(!string.IsNullOrEmpty(repoRemoteProjectLink.ProjectUrl) && repoRemoteProjectLink.ProjectUrl == projectLink.ProjectUrl));
		}

		#endregion

		// This relates to UNDO GIT REMOVE and has nothing to do with literally removing a repository.
		/// <summary>
		/// Resets RepoHandler instance after deleting the repository so that undoing is possible
		/// </summary>
		/// <param name="handler">RepoHandler instance we are restoring</param>
		public void ResetHandler(IRepoHandler handler)
		{
			// Only the handler is swapped; the cached summary and the dirty flags are left as they
			// are.
			this.Handler = handler;
		}

		#region Avatar images

		private void DetectValidRepoAvatarPath()
		{
			// If the IconPath variable is set and the file exists then "refresh" the property (via property changed). For example, memory cache may be empty but the disk cache have been populated (e.g. on an app start).
			if (!String.IsNullOrEmpty(IconPath) && File.Exists(IconPath))
			{
				// A known icon that still exists is kept and just announced again, skipping the
				// file search.
				this.RaisePropertyChanged(nameof(IconPath));
				return;
			}

			var path = "";
			// For each name, the working-tree root is checked before the metadata folder. For
			// example, icon.png in the metadata folder beats logo.png at the root.
			foreach (var file in PossibleIconFiles)
			{
				var repoRootPath = System.IO.Path.Combine(Path, file);
				var repoDotDirPath = System.IO.Path.Combine(Path, GetRepoSubdir(), file);
				if (File.Exists(repoRootPath))
				{
					path = repoRootPath;
					break;
				}
				else if (File.Exists(repoDotDirPath))
				{
					path = repoDotDirPath;
					break;
				}
			}

			// Empty when nothing is found, which clears a previous icon that no longer exists.
			IconPath = path;
		}

		public string IconPath
		{
			get
			{
				return _iconPath;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _iconPath, value);
			}
		}

		#endregion

		public bool IsPathValid
		{
			get
			{
				return _isPathValid;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _isPathValid, value);
			}
		}

		public string ValidationError
		{
			get
			{
				return _validationError;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref _validationError, value);
			}
		}

		#region IgnoreChangesToThisFilePath (Bug #4778: Lingering file watching in the context of `.gitignore`'d paths)

		public void ResetFileIgnoreCache()
		{
			_ignoredFilePathCache.Clear();
			_notIgnoredFilePathCache.Clear();
		}

		public bool IgnoreChangesToThisFilePath(string filePath)
		{
			// Without a handler, every path counts as not ignored and is added to the not-ignored
			// cache.
			if (Handler != null)
			{
				if (!String.IsNullOrWhiteSpace(filePath))
				{
					// A change to the ignore file itself clears both caches before this path is
					// checked.
					if (filePath.EndsWith(Handler.IgnoreFilename))
					{
						ResetFileIgnoreCache();
					}
				}
				if (_notIgnoredFilePathCache.Contains(filePath))
				{
					return false;
				}

				string fullIgnoreInspectedFilePath = filePath;
				// Anything IsDirectory does not report as true, including null, is judged by its
				// parent directory first.
				if (FileHelper.IsDirectory(fullIgnoreInspectedFilePath) != true)
				{
					// PathTooLongException can be thrown from GetDirectoryName and is guarded in FileSystemWatcher
					try
					{
						fullIgnoreInspectedFilePath = System.IO.Path.GetDirectoryName(filePath);
					}
					catch (PathTooLongException ex)
					{
						Logger.LogError("Tried to ignore file watching in a path that's too long: " + ex.Message);
						// A path too long to split is treated as ignored, so it triggers no
						// refresh.
						return true;
					}
				}

				// For example, Path C:\repo and file C:\repo\bin\a.dll give directory C:\repo\bin.
				// If the relative form comes back as bin, it becomes bin\ below.
				var relativeIgnoreInspectedFilePath = FileHelper.GetRelativePath(Path, fullIgnoreInspectedFilePath);

				// For reasons unknown to me, the difference between the directories being
				// excluded and not is that the non-excluded folders, as reported by FileSystemWatcher
				// end with a directory separator. The excluded ones do not. So to make the check succeed
				// we must have that here as well.
				if (!relativeIgnoreInspectedFilePath.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
				{
					relativeIgnoreInspectedFilePath = relativeIgnoreInspectedFilePath + System.IO.Path.DirectorySeparatorChar;
				}

				// The ignored cache may hold directory entries or exact file paths, so both are
				// looked up.
				var cacheResult = _ignoredFilePathCache.Contains(relativeIgnoreInspectedFilePath) || _ignoredFilePathCache.Contains(filePath);

				if (cacheResult)
				{
					return true;
				}
				else
				{
					// The handler is asked about the directory first. A yes caches the directory,
					// so other files in that directory hit the cache next time.
					if (Handler.IgnoreChangesToThisFilePath(Path, relativeIgnoreInspectedFilePath))
					{
						_ignoredFilePathCache.Add(relativeIgnoreInspectedFilePath);
						return true;
					}
					else
					{
						// DirectoryFilePath cache's result is false and must be checked with updatedFilePath next
						_notIgnoredFilePathCache.Add(relativeIgnoreInspectedFilePath);

						// The directory was not ignored, so it is recorded as such and the exact
						// file path is then asked, since a file pattern can still match.
						if (Handler.IgnoreChangesToThisFilePath(Path, filePath))
						{
							// Cache file path result and abort even if '_notIgnoredFilePathCache.Conta...' is false
							_ignoredFilePathCache.Add(filePath);
							return true;
						}
					}
				}
			}

			// NOTE: Default path for when there is no ignore behaviour - keep this at end of this method
			_notIgnoredFilePathCache.Add(filePath);
			return false;
		}

		#endregion

		#region CreatePullRequest
		public string GetProjectURL()
		{
			// Links are tried first, then the handler's remote URL when the links give nothing but
			// whitespace.
			var result = GetProjectUrlByLinks();
			if (string.IsNullOrWhiteSpace(result))
			{
				result = GetProjectUrlByHandler();
			}
			return result;
		}

		private string GetProjectUrlByHandler()
		{
			var result = string.Empty;
			// Only the first remote URL, in the order the dictionary yields them, is used.
			var dict = Handler.GetRemoteRepositories(Path).Values;
			if (!dict.Any())
			{
				return result;
			}

			var firstUrl = dict.FirstOrDefault();

			if (string.IsNullOrWhiteSpace(firstUrl))
			{
				return result;
			}

			// Do with what we can. If it has a username in it we'll remove that. If
			// it doesn't we'll probably not have a valid browser link - handler can't
			// tell us anything based on remotes.
			if (firstUrl.StartsWith("http//") || firstUrl.StartsWith("https//"))
			{
				// A scheme written without its colon gets one inserted before the double slash.
				firstUrl = firstUrl.Insert(firstUrl.IndexOf("//", StringComparison.OrdinalIgnoreCase), ":");
			}

			if (firstUrl.Contains("@"))
			{
				var tmp = firstUrl.Substring(
					0,
					firstUrl.IndexOf("//", StringComparison.OrdinalIgnoreCase) + 2
					);
				result = tmp + firstUrl.Split('@').Last();
			}
			else
			{
				result = firstUrl;
			}

			return result;
		}

		private string GetProjectUrlByLinks()
		{
			string projectUrl = "";
			// Make sure we have a remote link
			var selectedLink = RemoteProjectLinks.FirstOrDefault(link =>
				// default : HG
				(RepoType == RepoType.Mercurial && string.Equals(link.RemoteName, "default")) ||
				// origin : Git
				(RepoType == RepoType.Git && string.Equals(link.RemoteName, "origin")));

			// Attempt to ask a host for the URL
			if (selectedLink != null)
			{
				if (!string.IsNullOrEmpty(selectedLink.AccountId))
				{
					// A linked account whose host implements IScmHost builds the URL; otherwise
					// the method falls through to the next step.
					var account = AccountManager.GetAccount<IScmAccount>(selectedLink.AccountId);
					if (account?.HostInstance.Host is IScmHost host)
					{
						projectUrl = host.GetProjectWebUrl(account, selectedLink);
					}
				}

				// As a fallback, ask the link itself
				if (string.IsNullOrEmpty(projectUrl))
				{
					projectUrl = selectedLink.ProjectUrl;
				}

				// As a last resort, create the URL manually
				if (string.IsNullOrEmpty(projectUrl) && !string.IsNullOrEmpty(selectedLink.Identifier))
				{
					// Joins Identifier onto BaseUrl. Uri resolution replaces the last segment of a
					// base without a trailing slash, so only a base ending in / keeps its full
					// path.
					if (Uri.TryCreate(selectedLink.BaseUrl, UriKind.RelativeOrAbsolute, out Uri baseUri))
					{
						if (Uri.TryCreate(baseUri, selectedLink.Identifier, out Uri resultUri))
						{
							projectUrl = resultUri.AbsoluteUri;
						}
					}
				}
			}

			return projectUrl;
		}

		public string CreatePullRequest(string remote, string remoteBranch, string commitSHA = null)
		{
			// No link for the remote gives an empty string, since both the host route and the
			// templates need the link.
			var link = GetRemoteProjectLinkForRemote(remote);
			if (link == null)
				return "";

			if (string.IsNullOrEmpty(commitSHA))
			{
				// Without an explicit commit, the handler is asked for the commit of remoteBranch.
				commitSHA = Handler.GetCommitSHA(Path, remoteBranch);
			}

			var account = AccountManager.GetAccount<IScmAccount>(link.AccountId);
			if (account?.HostInstance.Host is IScmHost host)
			{
				// Get remote url
				var remoteUrls = Handler.GetRemoteRepositories(Path);
				if (remoteUrls.TryGetValue(remote, out string remoteUrl))
				{
					// The link's own base URL wins over the account's host base URL.
					var baseUrl = link.BaseUrl ?? account.ScmHostInstance.BaseUrl;
					var url = host.GetPullRequestUri(baseUrl, remoteUrl, remoteBranch, commitSHA);
					if (url != null)
					{
						return url.ToString();
					}
				}
			}

			// Templates are used when the account or host is missing, the remote has no URL, or
			// the host returns null.
			return CreatePullRequestLegacy(remote, remoteBranch, commitSHA);
		}

		private string CreatePullRequestLegacy(string remote, string remoteBranch, string commitSHA)
		{
			var link = GetRemoteProjectLinkForRemote(remote);
			if (link == null)
				return "";

			string url = null;

			if (link == null || link.Identifier == null)
			{
				Logger.LogDebug("Remote Link does not contain an identifier");
				return "";
			}

			// Identifier must be owner/slug. For example, team/app gives owner team and slug app,
			// a single segment returns an empty string, and extra segments are ignored.
			string[] identifier = link.Identifier.Split('/');
			if (identifier.Length < 2)
			{
				Logger.LogDebug("Remote Link does not contain an owner and slug");
				return "";
			}

			string owner = identifier[0];
			string slug = identifier[1];
			// UrlEncode uses UTF-8, and the replacements below force any remaining slash or
			// ampersand into escaped form.
			string encodedBranch = System.Web.HttpUtility.UrlEncode(remoteBranch, System.Text.Encoding.UTF8);
			// Urlencoded branch names may contain additional slashes and ampersands
			if (encodedBranch != null)
			{
				encodedBranch = encodedBranch.Replace("/", "%2F");
				encodedBranch = encodedBranch.Replace("&", "%26");
			}

			// Only three link types have templates; any other type leaves url null, and null is
			// returned.
			switch (link.Type)
			{
				// Bitbucket
				case RemoteProjectLinkType.Bitbucket:
					if (commitSHA.Length > 12)
						commitSHA = commitSHA.Substring(0, 12);
					url = $"{link.BaseUrl}/{owner}/{slug}/pull-request/new?source={encodedBranch ?? string.Empty}";
					break;
				// GitHub
				case RemoteProjectLinkType.GitHub:
					url = $"https://github.com/{owner}/{slug}/compare/{encodedBranch}?expand=1";
					break;
				// Stash - We have no idea what the base URL is, so just trust the link.BaseUrl
				case RemoteProjectLinkType.Stash:
					url = $"{link.BaseUrl}/projects/{owner}/repos/{slug}/pull-requests?create&sourceBranch={encodedBranch}";
					break;

			}

			return url;
		}
		#endregion

		#region Private helpers and cache

		public IRepoHandler Handler
		{
			get;
			// Changed after construction only through ResetHandler.
			private set;
		}

		// used for preserving state when validity changes
		private bool _settingsDirty = false;
		private bool _isPathValid = false;
		private string _validationError = null;

		#endregion

		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			// Name, path, a type line only for the three known types, and the branch, trimmed.
			// Reading CurrentBranch can trigger a summary fetch.
			builder.AppendLine(Name);
			builder.AppendLine(Path);

			switch (RepoType)
			{
				case RepoType.Git:
					builder.AppendLine(String.Format("{0} {1}", SourceTree.Localisation.Labels.RepositoryType, "Git"));
					break;
				case RepoType.Mercurial:
					builder.AppendLine(String.Format("{0} {1}", SourceTree.Localisation.Labels.RepositoryType, "Mercurial"));
					break;
				case RepoType.Subversion:
					builder.AppendLine(String.Format("{0} {1}", SourceTree.Localisation.Labels.RepositoryType, "Subversion"));
					break;
			}

			builder.AppendLine($"{SourceTree.Localisation.Labels.Branch}: {CurrentBranch}");

			return builder.ToString().Trim();
		}
	}
}
