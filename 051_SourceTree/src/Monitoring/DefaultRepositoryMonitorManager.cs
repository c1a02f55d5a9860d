/*
 * Connects the file-system monitor to the repository manager. It makes the monitor watch the paths
 * the manager reports, and sends each monitor update to every repository at that path. Tab changes
 * re-sync the watched set, and the RefreshOnFileEvents setting (on by default) resumes or pauses
 * reporting.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Configuration;

namespace SourceTree.Repositories
{
	/// <summary>
	/// Watches every repository the repository manager knows (bookmarks, tabs, elsewhere) and hands
	/// each update to the repositories at that path; the RefreshOnFileEvents preference pauses it.
	/// </summary>
	[Export(typeof(IRepositoryMonitorManager))]
	public class DefaultRepositoryMonitorManager : IRepositoryMonitorManager
	{
		[ImportingConstructor]
		public DefaultRepositoryMonitorManager(IRepositoryManager repositoryManager, IConfigurationManager configurationManager)
		{
			Require.ArgumentNotNull(() => repositoryManager);
			RepositoryManager = repositoryManager;
			Require.ArgumentNotNull(() => configurationManager);
			ConfigurationManager = configurationManager;
			RepoMonitor = new RepoMonitor();
			RepoMonitor.RepoUpdated += (s, e) =>
			{
				// Paths match by exact string equality. ToList takes a snapshot before the
				// repositories are notified.
				foreach (var repository in RepositoryManager.GetAllRepositories().Where(r => r.Path == e.Path).ToList())
					repository.NotifyUpdated(e);
			};
		}

		public IRepositoryManager RepositoryManager { get; }

		public IConfigurationManager ConfigurationManager { get; }

		public IRepoMonitor RepoMonitor { get; }

		public void RefreshFileSystemMonitoring()
		{
			RepoMonitor.SetAllWatchedDirectories(RepositoryManager.GetAllWatchableRepositoryPaths());
		}

		public void SetFileWatcherStatus(string repoPath, bool isEnabled) => RepoMonitor.SetFileWatcherStatus(repoPath, isEnabled);

		/// <summary>
		/// Applies the saved preference at start-up.
		/// </summary>
		public void OnStartUp() => PreferencesChanged();

		public void OnExit() => RepoMonitor.Dispose();

		public void ActivatedTab(string repoPath) => RefreshFileSystemMonitoring();

		public void DeactivatedTab(string repoPath) => RefreshFileSystemMonitoring();

		public void PreferencesChanged()
		{
			if (ConfigurationManager.GetSettingValue("RefreshOnFileEvents", true))
				RepoMonitor.Resume();
			else
				RepoMonitor.Pause();
		}
	}
}
