/*
 * Exposes an IRepoMonitor, reacts to preference changes through the inherited PreferencesChanged,
 * and tracks startup, exit and tab activation by repository path.
 */
using System.Preferences;
using SourceTree.Api.Utils;

namespace SourceTree.Repositories
{
    public interface IRepositoryMonitorManager : IPreferencesChangeListener
    {
        IRepoMonitor RepoMonitor { get; }

        void RefreshFileSystemMonitoring();

        void SetFileWatcherStatus(string repoPath, bool isEnabled);

        void OnStartUp();

        void OnExit();

        void ActivatedTab(string repoPath);

        void DeactivatedTab(string repoPath);
    }
}
