/*
 * Builds and caches the host choices shown in the UI. For a host type T, GetHostUIOptions filters
 * HostManager.Hosts to those that are T, wraps each in a GraphicalHostUiOption and sorts them by
 * DisplayName. The collection is stored under T's assembly-qualified name, and the same instance
 * is returned on later calls, so hosts added afterwards appear only after ClearCache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host;
using SourceTree.Api.Host.View.Hosted;
using SourceTree.Logging;

namespace SourceTree.UI.ViewModel.Welcome
{
	/// <summary>
	/// Exported under the "graphical" name, both as this class and as IHostUiManager, and as the unnamed IHostUiManager.
	/// </summary>
	[Export("graphical")]
	[Export("graphical", typeof(IHostUiManager))]
	[Export(typeof(IHostUiManager))]
	public class GraphicalHostUiManager : IHostUiManager
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GraphicalHostUiManager));

		/// <summary>
		/// ClearCache replaces this dictionary rather than emptying it, so collections already
		/// handed out keep their contents.
		/// </summary>
		private ConcurrentDictionary<string, ObservableCollection<IHostUiOption>> cache;

		public IHostManager HostManager { get; }

		[ImportingConstructor]
		public GraphicalHostUiManager(IHostManager hostManager)
		{
			Require.ArgumentNotNull(() => hostManager);

			HostManager = hostManager;

			ClearCache();
		}

		public ObservableCollection<IHostUiOption> GetHostUIOptions<T>()
			where T : IHost
		{
			var key = typeof(T).AssemblyQualifiedName;
			if (!cache.ContainsKey(key))
			{
				cache[key] =
					new ObservableCollection<IHostUiOption>(HostManager.Hosts.Where(host =>
					{
						if (host is T)
						{
							return true;
						}
						return false;
					})
						.Select(host => new GraphicalHostUiOption(host))
						.OrderBy(h => h.DisplayName));
			}
			return cache[key];
		}

		public void ClearCache()
		{
			cache = new ConcurrentDictionary<string, ObservableCollection<IHostUiOption>>();
		}
	}

	public class GraphicalHostUiOption : HostUiOption
	{
		public GraphicalHostUiOption(IHost host) : base(host)
		{
		}
	}
}
