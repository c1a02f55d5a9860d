/*
 * Raises RepoUpdated for watched repository directories; SetAllWatchedDirectories maps each path
 * to a Func<string,bool> predicate, optionally starting clean, Pause and Resume toggle monitoring,
 * and owners dispose it.
 */
using System;
using System.Collections.Generic;

using SourceTree.Model;

namespace SourceTree.Repositories
{ 
    public interface IRepoMonitor : IDisposable
    {
        event EventHandler<RepoUpdatedEventArgs> RepoUpdated;

        void SetAllWatchedDirectories(IDictionary<string, Func<string, bool>> enumerable, bool cleanStart = false);

        void Resume();

        void Pause();

        void SetFileWatcherStatus(string repoPath, bool isEnabled);

        void RaiseManualRepoUpdate(string path, bool workingCopyUpdated, bool logUpdated, bool suppressFurtherUpdates);

        void RemoveWatchedDirectory(string repoPath);
    }
}
