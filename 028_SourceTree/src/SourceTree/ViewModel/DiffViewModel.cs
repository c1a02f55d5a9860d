/*
 * Each RefreshDiff method turns the records into paths and calls Show with three things: a factory
 * for the diff process, a DiffEnvironment naming the diff kind, and a factory for one file's
 * external diff. Show stores all of them, so Refresh can repeat the last diff and ExternalDiff can
 * open the same files in an external tool. Run calls the factory on a worker task, parses the
 * output, and replaces Files and Hunks through the dispatcher. A failed process is reported to the
 * failure handler and leaves the shown Files and Hunks unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.View.Repo;
using SourceTree.View.Process;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
	/// <summary>
	/// The diff panel of a repository tab: runs the handler's diff for the files asked for and
	/// shows the parsed files and their hunks.
	/// </summary>
	[TypeConverter(typeof(ViewModelToViewConverter<DiffViewModel, DiffViewPanel>))]
	public class DiffViewModel : CommandSink, IDiffViewModel
	{
		/// <summary>
		/// Lines of context requested for every internal diff.
		/// </summary>
		private const int ContextLevel = 3;

		private bool _isExternalDiffEnabled = true;
		private bool _isReversible;
		private bool _isModifiable;
		private string _useBundleFile;
		/// <summary>
		/// Null until the first diff is shown; Refresh and RefreshDiffIfRequired both test it.
		/// </summary>
		private Func<IRepoProcess> _lastDiff;
		private DiffEnvironment _lastEnvironment;
		/// <summary>
		/// A stash diff stores an empty list here, so ExternalDiff then falls back to the file
		/// names that were shown.
		/// </summary>
		private List<string> _lastFiles = new List<string>();
		private Func<string, IRepoProcess> _lastExternalDiff;

		public DiffViewModel(Repository repository, bool modifiable, bool reversible, IRepositoryTabContainerViewModel repositoryTabContainerViewModel,
			IDispatcher dispatcher, IRepositoryManager repositoryManager, IRepositoryMonitorManager repositoryMonitorManager, IProcessDialogViewManager processDialogViewManager,
			IFailureHandler failureHandler, INotificationsManager notificationsManager, IConfigurationManager configurationManager, IDvcsManager dvcsManager)
		{
			Repository = repository;
			_isModifiable = modifiable;
			_isReversible = reversible;
			RepositoryTabContainerViewModel = repositoryTabContainerViewModel;
			Dispatcher = dispatcher;
			RepositoryManager = repositoryManager;
			RepositoryMonitorManager = repositoryMonitorManager;
			ProcessDialogViewManager = processDialogViewManager;
			FailureHandler = failureHandler;
			NotificationsManager = notificationsManager;
			ConfigurationManager = configurationManager;
			DvcsManager = dvcsManager;
		}

		public Repository Repository { get; }
		public IRepositoryTabContainerViewModel RepositoryTabContainerViewModel { get; }
		public IDispatcher Dispatcher { get; }
		public IRepositoryManager RepositoryManager { get; }
		public IRepositoryMonitorManager RepositoryMonitorManager { get; }
		public IProcessDialogViewManager ProcessDialogViewManager { get; }
		public IFailureHandler FailureHandler { get; }
		public INotificationsManager NotificationsManager { get; }
		public IConfigurationManager ConfigurationManager { get; }
		public IDvcsManager DvcsManager { get; }

		public ObservableCollection<DiffFile> Files { get; } = new ObservableCollection<DiffFile>();

		public ObservableCollection<WindowsAwareDiffHunk> Hunks { get; } = new ObservableCollection<WindowsAwareDiffHunk>();

		public bool IsExternalDiffEnabled
		{
			get => _isExternalDiffEnabled;
			set => SetProperty(ref _isExternalDiffEnabled, value);
		}

		public bool IsReversible
		{
			get => _isReversible;
			set => SetProperty(ref _isReversible, value);
		}

		public bool IsModifiable
		{
			get => _isModifiable;
			set => SetProperty(ref _isModifiable, value);
		}

		public string UseBundleFile
		{
			get => _useBundleFile;
			set => SetProperty(ref _useBundleFile, value);
		}

		/// <summary>
		/// Read on every access: the repository's handler if it has one, otherwise one looked up by
		/// the repository path.
		/// </summary>
		private IRepoHandler Handler => Repository.Handler ?? DvcsManager.GetRepositoryHandler(Repository.Path);

		/// <summary>
		/// A null list gives no paths, and the order is kept because RefreshDiffIfRequired compares
		/// paths in sequence.
		/// </summary>
		private static List<string> Paths(List<FileStatusRecord> records) => (records ?? new List<FileStatusRecord>()).Select(r => r.Filepath).ToList();

		public void RefreshDiffAlways(List<FileStatusRecord> toList, DiffOptions diffOpts)
		{
			var files = Paths(toList);
			// Only the factory is stored; the process is created when Run calls it on the worker
			// task.
			Show(() => Handler.GetFileDiffAgainstBaseProcess(Repository.Path, files, diffOpts, ContextLevel),
				new DiffEnvironment { Opts = diffOpts, Type = DiffType.FileStatus }, files,
				file => Handler.GetExternalDiffProcess(Repository.Path, file, diffOpts));
		}

		public void RefreshDiffIfRequired(List<FileStatusRecord> toList, DiffOptions diffOpts)
		{
			// The diff is skipped only when the last one was a working-copy diff with the same
			// options and the same paths in the same order; for example, [a, b] after [b, a] runs
			// again.
			if (_lastDiff != null && _lastEnvironment.Type == DiffType.FileStatus && _lastEnvironment.Opts == diffOpts && _lastFiles.SequenceEqual(Paths(toList)))
				return;
			RefreshDiffAlways(toList, diffOpts);
		}

		public void RefreshDiffForCommit(List<FileStatusRecord> lst, string commit)
		{
			var files = Paths(lst);
			// UseBundleFile is read when the factory runs, not when this method is called.
			Show(() => Handler.GetCommitFileDiffProcess(Repository.Path, commit, files, DiffOptions.None, ContextLevel, UseBundleFile),
				new DiffEnvironment { Opts = DiffOptions.None, Type = DiffType.SingleNonMergeCommit }, files,
				file => Handler.GetExternalDiffProcess(Repository.Path, file, commit));
		}

		public void RefreshDiffForCommitRange(List<FileStatusRecord> lst, string commitFrom, string commitTo)
		{
			var files = Paths(lst);
			Show(() => Handler.GetCommitRangeFileDiffProcess(Repository.Path, commitFrom, commitTo, files, DiffOptions.None, ContextLevel, UseBundleFile),
				new DiffEnvironment { Opts = DiffOptions.None, Type = DiffType.CommitRange }, files,
				file => Handler.GetExternalDiffProcess(Repository.Path, file, commitFrom, commitTo));
		}

		public void RefreshDiffForMergeCommit(List<FileStatusRecord> lst, string commit, string[] parents)
		{
			// A merge commit is shown against its first parent.
			if (parents == null || parents.Length == 0)
			{
				RefreshDiffForCommit(lst, commit);
				return;
			}
			var files = Paths(lst);
			// For merge M with parents P1 and P2, the diff is taken from P1 to M.
			Show(() => Handler.GetCommitRangeFileDiffProcess(Repository.Path, parents[0], commit, files, DiffOptions.None, ContextLevel, UseBundleFile),
				new DiffEnvironment { Opts = DiffOptions.None, Type = DiffType.MergeCommit }, files,
				file => Handler.GetExternalDiffProcess(Repository.Path, file, parents[0], commit));
		}

		public void RefreshDiffForStashContent(string name)
		{
			RefreshDiffForStashContent(name, null);
		}

		public void RefreshDiffForStashContent(string name, IRepoProcess diffProcess)
		{
			// A supplied process is used for this first run only; the assignment below replaces
			// the stored factory.
			Show(() => diffProcess ?? Handler.GetStashDiffProcess(Repository.Path, name),
				new DiffEnvironment { Opts = DiffOptions.None, Type = DiffType.Stash }, new List<string>(),
				file => Handler.GetStashExternalDiffProcess(Repository.Path, file, name));
			// A given process runs once; a later Refresh asks the handler again.
			_lastDiff = () => Handler.GetStashDiffProcess(Repository.Path, name);
		}

		/// <summary>
		/// Repeats the stored factory with the stored environment; before any diff this does
		/// nothing.
		/// </summary>
		public void Refresh()
		{
			if (_lastDiff != null)
				Run(_lastDiff, _lastEnvironment);
		}

		public void ExternalDiff()
		{
			if (!IsExternalDiffEnabled || _lastExternalDiff == null) return;
			// Example: after a stash diff _lastFiles is empty, so the names of the parsed files
			// are used instead.
			var files = _lastFiles.Count > 0 ? _lastFiles : Files.Select(f => f.Filename).ToList();
			foreach (var file in files)
			{
				var process = _lastExternalDiff(file);
				// Each file's external tool runs on its own task, so a slow tool does not hold up
				// the others or the caller.
				Task.Run(() =>
				{
					if (!process.Run())
						FailureHandler.HandleGeneralTaskFailure(Repository.Path, "External diff", process.ExitCode, process.ErrorOutput, true);
				});
			}
		}

		private void Show(Func<IRepoProcess> diff, DiffEnvironment environment, List<string> files, Func<string, IRepoProcess> externalDiff)
		{
			// The state is stored before the run starts, so Refresh and ExternalDiff act on this
			// request even while it is still running.
			_lastDiff = diff;
			_lastEnvironment = environment;
			_lastFiles = files;
			_lastExternalDiff = externalDiff;
			Run(diff, environment);
		}

		private void Run(Func<IRepoProcess> diff, DiffEnvironment environment)
		{
			Task.Run(() =>
			{
				// The factory runs off the UI thread, so the handler lookup and process creation
				// happen there too.
				var process = diff();
				if (!process.Run())
				{
					// Returning here skips the dispatcher step, so the previous Files and Hunks
					// stay on screen.
					FailureHandler.HandleGeneralTaskFailure(Repository.Path, "Diff", process.ExitCode, process.ErrorOutput, false);
					return;
				}
				// Null output is parsed as an empty diff, which clears both lists.
				var files = DvcsHelper.ParseDiffToModel(process.Output ?? string.Empty, int.MaxValue, environment, ConfigurationManager);
				// The collections are changed only on the dispatcher thread; Hunks is a flat list
				// of every file's hunks in file order, each wrapped.
				Dispatcher.Invoke(() =>
				{
					Files.Clear();
					Hunks.Clear();
					foreach (var file in files)
					{
						Files.Add(file);
						foreach (var hunk in file.Hunks)
							Hunks.Add(new WindowsAwareDiffHunk(hunk));
					}
				});
			});
		}
	}
}
