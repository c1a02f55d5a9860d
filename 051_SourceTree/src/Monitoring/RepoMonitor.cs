/*
 * Keeps one Watch per repository folder, each pairing a FileSystemWatcher with a timer. Each event
 * that passes the filters marks the pending update as a working-copy change, a log change, or
 * both, and restarts a 300 ms timer, so a burst of events yields one RepoUpdated once it goes
 * quiet. Pausing, or disabling a path, drops events and also drops a flush that comes due. A
 * manual update can silence a watch for one second and clear what it had pending. The watch
 * dictionary and the disabled set each use their own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SourceTree.Repositories
{
	/// <summary>
	/// Watches each repository folder and raises one RepoUpdated per burst of the file events its
	/// filter keeps: changes inside the .git/.hg folder update the log (the index and dirstate the
	/// working copy), changes elsewhere the working copy.
	/// </summary>
	public class RepoMonitor : IRepoMonitor
	{
		private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
		private static readonly TimeSpan Suppression = TimeSpan.FromSeconds(1);
		private static readonly StringComparer PathComparer = OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

		/// <summary>
		/// Keys compare ignoring case on Windows only, so C:\Repo and c:\repo share one watch
		/// there.
		/// </summary>
		private readonly Dictionary<string, Watch> _watches = new Dictionary<string, Watch>(PathComparer);
		private readonly HashSet<string> _disabled = new HashSet<string>(PathComparer);
		private volatile bool _paused;

		public event EventHandler<RepoUpdatedEventArgs> RepoUpdated;

		public void SetAllWatchedDirectories(IDictionary<string, Func<string, bool>> enumerable, bool cleanStart = false)
		{
			lock (_watches)
			{
				// With cleanStart every watch is dropped and rebuilt; otherwise only paths no
				// longer listed are removed. ToList avoids changing the dictionary while
				// enumerating it.
				foreach (var path in _watches.Keys.Where(p => cleanStart || !enumerable.ContainsKey(p)).ToList())
					RemoveWatchedDirectory(path);
				// Paths already watched keep their old filter. Folders that do not exist are
				// skipped and are tried again on a later call.
				foreach (var pair in enumerable.Where(p => !_watches.ContainsKey(p.Key) && Directory.Exists(p.Key)))
					_watches[pair.Key] = new Watch(this, pair.Key, pair.Value);
			}
		}

		public void Resume() => _paused = false;

		public void Pause() => _paused = true;

		public void SetFileWatcherStatus(string repoPath, bool isEnabled)
		{
			lock (_disabled)
			{
				if (isEnabled)
					_disabled.Remove(repoPath);
				else
					_disabled.Add(repoPath);
			}
		}

		public void RaiseManualRepoUpdate(string path, bool workingCopyUpdated, bool logUpdated, bool suppressFurtherUpdates)
		{
			// Suppressing clears the watch's pending update and ignores its file events for one
			// second, so events right after this manual update raise no second one; the event
			// below is raised either way.
			if (suppressFurtherUpdates)
			{
				lock (_watches)
				{
					if (_watches.TryGetValue(path, out var watch))
						watch.Suppress();
				}
			}
			RepoUpdated?.Invoke(this, new RepoUpdatedEventArgs { Path = path, WorkingCopyUpdated = workingCopyUpdated, LogUpdated = logUpdated });
		}

		public void RemoveWatchedDirectory(string repoPath)
		{
			lock (_watches)
			{
				if (_watches.Remove(repoPath, out var watch))
					watch.Dispose();
			}
		}

		public void Dispose()
		{
			lock (_watches)
			{
				foreach (var watch in _watches.Values)
					watch.Dispose();
				_watches.Clear();
			}
		}

		private bool IsDisabled(string path)
		{
			lock (_disabled)
				return _paused || _disabled.Contains(path);
		}

		private sealed class Watch : IDisposable
		{
			private readonly RepoMonitor _monitor;
			private readonly string _path;
			private readonly Func<string, bool> _ignore;
			private readonly FileSystemWatcher _watcher;
			private readonly Timer _timer;
			private RepoUpdatedEventArgs _pending;
			private DateTime _suppressedUntil;

			public Watch(RepoMonitor monitor, string path, Func<string, bool> ignore)
			{
				_monitor = monitor;
				_path = path;
				_ignore = ignore;
				_timer = new Timer(_ => Flush());
				_watcher = new FileSystemWatcher(path) { IncludeSubdirectories = true };
				_watcher.Changed += (s, e) => Changed(e.FullPath);
				_watcher.Created += (s, e) => Changed(e.FullPath);
				_watcher.Deleted += (s, e) => Changed(e.FullPath);
				_watcher.Renamed += (s, e) => Changed(e.FullPath);
				_watcher.EnableRaisingEvents = true;
			}

			public void Suppress()
			{
				lock (this)
				{
					_pending = null;
					_suppressedUntil = DateTime.UtcNow + Suppression;
				}
			}

			private void Changed(string fullPath)
			{
				// Events during suppression are dropped, not deferred.
				if (_monitor.IsDisabled(_path) || DateTime.UtcNow < _suppressedUntil)
					return;
				// For example, with watch C:\r and event C:\r\.git\refs\heads\main, the parts are
				// .git, refs, heads and main.
				var parts = Path.GetRelativePath(_path, fullPath).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				var inStore = parts[0] == ".git" || parts[0] == ".hg";
				// A change to the .git or .hg folder itself (a single part) is ignored. The filter
				// gets the full path, and a filter that throws counts as not ignoring.
				if (inStore && parts.Length == 1 || Ignored(fullPath))
					return;
				// A working-copy change is anything outside the store, or the store's top-level
				// index or dirstate: .git\index sets WorkingCopyUpdated, while
				// .git\refs\heads\main sets LogUpdated.
				var wcFile = !inStore || parts.Length == 2 && (parts[1] == "index" || parts[1] == "dirstate");
				lock (this)
				{
					_pending ??= new RepoUpdatedEventArgs { Path = _path };
					_pending.WorkingCopyUpdated |= wcFile;
					_pending.LogUpdated |= inStore && !wcFile;
					// Each event pushes the one timer 300 ms further out, so a steady stream of
					// events delays the flush until the stream pauses.
					_timer.Change(Quiet, Timeout.InfiniteTimeSpan);
				}
			}

			private bool Ignored(string fullPath)
			{
				try
				{
					return _ignore != null && _ignore(fullPath);
				}
				catch (Exception)
				{
					return false;
				}
			}

			private void Flush()
			{
				RepoUpdatedEventArgs args;
				lock (this)
				{
					// Takes and clears the pending update under the lock, so events arriving while
					// it is raised start a new batch.
					args = _pending;
					_pending = null;
				}
				// The event is raised on the timer's thread-pool thread, and the pause and
				// disabled checks are made again at this point.
				if (args != null && !_monitor.IsDisabled(_path))
					_monitor.RepoUpdated?.Invoke(_monitor, args);
			}

			public void Dispose()
			{
				_watcher.Dispose();
				_timer.Dispose();
			}
		}
	}
}
