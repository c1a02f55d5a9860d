/*
 * Starts asynchronous WebClient file downloads, keeps each one in a thread-safe table keyed by
 * Guid, and turns the client's progress and completion callbacks into the manager's own
 * percentage, success and failure events. QueueDownload starts the client through StartDownload,
 * wraps it in a Download and stores it. The callbacks later find their Download by matching the
 * sender against each entry's WebClient. They hop onto the dispatcher thread before touching
 * state, so the events are raised there. A failure whose message mentions 407 can start one retry
 * under the same key with fresh proxy credentials; any other outcome disposes the client, removes
 * the entry and raises the matching event.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Extensions.Logging;
using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View;
using SourceTree.Web;
using SourceTree.Logging;

namespace SourceTree.Download
{
	/// <summary>
	/// Exported through MEF as the IDownloadManager implementation, so the container builds it
	/// through the importing constructor below.
	/// </summary>
	[Export(typeof(IDownloadManager))]
	public class DefaultDownloadManager : IDownloadManager
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DefaultDownloadManager));
		#region Constructors
		/// <summary>
		/// Every dependency is checked here and a null one throws ArgumentNullException, so the
		/// rest of the class uses them without checks.
		/// </summary>
		[ImportingConstructor]
		public DefaultDownloadManager(IDispatcher dispatcher, IWebManager webManager,
			IInteractionsManager interactionsManager, IRepoProcessFactory repoProcessFactory, INotificationsManager notificationsManager, IConfigurationManager configurationManager)
		{
			Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
			WebManager = webManager ?? throw new ArgumentNullException(nameof(webManager));
			InteractionsManager = interactionsManager ?? throw new ArgumentNullException(nameof(interactionsManager));
			RepoProcessFactory = repoProcessFactory ?? throw new ArgumentNullException(nameof(repoProcessFactory));
			NotificationsManager = notificationsManager ?? throw new ArgumentNullException(nameof(notificationsManager));
			ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
			ActiveDownloads = new ConcurrentDictionary<Guid, Download>();
		}

		/// <summary>
		/// Shared by the queueing methods and the callbacks: an entry lives from QueueDownload
		/// until DequeueDownload, and a 407 retry overwrites it in place under the same key.
		/// </summary>
		public ConcurrentDictionary<Guid, Download> ActiveDownloads { get; }

		#endregion

		#region IDownloadManager Implementation

		/// <summary>
		/// Passes the manager's own handlers, so a download queued this way reports through
		/// DownloadPercentageChangedEvent, DownloadSucceededEvent and DownloadFailedEvent.
		/// </summary>
		public Guid QueueDownload(string url, string destinationPath)
		{
			return QueueDownload(url, destinationPath, DownloadProgressChanged, DownloadFileCompleted);
		}

		#endregion

		#region IDownloadManager Members

		public Guid QueueDownload(string url, string destinationPath, DownloadProgressChangedEventHandler downloadProgressChanged, AsyncCompletedEventHandler downloadFileCompleted)
		{
			// new Uri throws on a malformed or null url, so nothing is started or stored in that
			// case.
			return QueueDownload(new Uri(url), destinationPath, downloadProgressChanged, downloadFileCompleted);
		}

		public bool DownloadFile(Uri url, string downloadDestination, string extractionDestination)
		{
			// A null Uri is logged and reported as false instead of throwing.
			if (url == null)
			{
				Logger.LogDebug("Passed null URI");
				return false;
			}

			return GeneralHelper.DownloadFile(url.AbsoluteUri, downloadDestination, InteractionsManager, WebManager, Dispatcher, RepoProcessFactory, NotificationsManager, extractionDestination);
		}

		public bool DownloadFile(string url, string downloadDestination, string extractionDestination)
		{
			return GeneralHelper.DownloadFile(url, downloadDestination, InteractionsManager, WebManager, Dispatcher, RepoProcessFactory, NotificationsManager, extractionDestination);
		}

		public Download GetActiveDownload(Guid key)
		{
			Download download;
			// TryGetValue leaves download null for an unknown key, which includes a download that
			// has already finished and been removed.
			ActiveDownloads.TryGetValue(key, out download);
			return download;
		}

		/// <summary>
		/// Each event carries only the download's key; the failure event also carries the error
		/// text.
		/// </summary>
		public event EventHandler<DownloadChangedEventArgs> DownloadSucceededEvent;
		public event EventHandler<DownloadChangedEventArgs> DownloadFailedEvent;
		public event EventHandler<DownloadChangedEventArgs> DownloadPercentageChangedEvent;

		#endregion

		public Guid QueueDownload(Uri uri, string destinationPath)
		{
			return QueueDownload(uri, destinationPath, DownloadProgressChanged, DownloadFileCompleted);
		}

		public Guid QueueDownload(Uri uri, string destinationPath, DownloadProgressChangedEventHandler downloadProgressChanged, AsyncCompletedEventHandler downloadFileCompleted)
		{
			// StartDownload has already begun the transfer when the Download is built, so the
			// entry is stored after the client is running.
			var download = new Download(uri, destinationPath, StartDownload(uri, destinationPath, downloadProgressChanged, downloadFileCompleted));
			ActiveDownloads.TryAdd(download.Key, download);

			return download.Key;
		}

		/// <summary>
		/// Used by the 407 retry, which always rewires the manager's own handlers.
		/// </summary>
		private WebClient StartDownload(Download download)
		{
			return StartDownload(download.Uri, download.DestinationPath, DownloadProgressChanged, DownloadFileCompleted);
		}

		private WebClient StartDownload(Download download, DownloadProgressChangedEventHandler downloadProgressChanged, AsyncCompletedEventHandler downloadFileCompleted)
		{
			return StartDownload(download.Uri, download.DestinationPath, downloadProgressChanged, downloadFileCompleted);
		}

		private WebClient StartDownload(Uri uri, string destinationPath, DownloadProgressChangedEventHandler downloadProgressChanged, AsyncCompletedEventHandler downloadFileCompleted)
		{
			Require.ArgumentNotNull(() => uri);
			Require.ArgumentNotNull(() => destinationPath);

			var client = new WebClient();
			// Any file already at the destination is deleted before the transfer starts.
			if (FileHelper.FileExists(destinationPath))
			{
				Logger.LogDebug("Destination file [{0}] exists, deleting.", destinationPath);
				FileHelper.DeleteFile(destinationPath);
			}
			client.Proxy = WebManager.GetCustomProxy();
			client.DownloadProgressChanged += downloadProgressChanged;
			client.DownloadFileCompleted += downloadFileCompleted;
			// DownloadFileAsync returns at once; the transfer continues and reports through the
			// two handlers attached above.
			client.DownloadFileAsync(uri, destinationPath);

			return client;
		}

		private async void DownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
		{
			// Re-posts itself onto the dispatcher thread and returns, so the table and the events
			// are only handled on that thread.
			if (Thread.CurrentThread != Dispatcher.Thread)
			{
				Dispatcher.InvokeAsync(() => DownloadFileCompleted(sender, asyncCompletedEventArgs));
				return;
			}

			// The entry is found by reference equality with the sender, using a linear scan over
			// the table.
			Download download = ActiveDownloads.Values.FirstOrDefault(d => d.WebClient == sender);
			if (download == null)
			{
				Logger.LogError("Unable to identify sender [{0}]", sender);
				return;
			}

			WebClient client = download.WebClient;
			// Detaching the handlers stops this client, which is about to be disposed or replaced,
			// from calling back into the manager.
			client.DownloadProgressChanged -= DownloadProgressChanged;
			client.DownloadFileCompleted -= DownloadFileCompleted;

			if (asyncCompletedEventArgs.Error != null)
			{
				// we've failed, decide whether we can get out of this soem other way
				if (asyncCompletedEventArgs.Error.Message.Contains("407"))
				{
					if (client.Proxy != null)
					{
						// Reads the Basic credential the proxy currently holds so WebManager can
						// mark it invalid before new credentials are requested.
						var oldcred = client.Proxy.Credentials == null ? null : client.Proxy.Credentials.GetCredential(client.Proxy.GetProxy(new Uri("http://www.google.com")), "Basic");
						if (oldcred != null)
							WebManager.MarkProxyCredentialsInvalid(oldcred);
						var newcred = WebManager.GetProxyCredentials(true);
						// When no new credentials come back, control falls through to the failure
						// path below.
						if (newcred != null)
						{
							client.Proxy.Credentials = newcred;
							// The retry uses a new Download and client. It replaces the old entry
							// under the same key, and the old client is disposed.
							Download newDownload = new Download(download, StartDownload(download));
							ActiveDownloads[download.Key] = newDownload;
							client.Dispose();
							return;
						}
					}
				}
				// Reached for any non-407 error, for a 407 without a proxy, or when no new
				// credentials were obtained.
				FailedDownload(download, asyncCompletedEventArgs.Error.FullExceptionMessage());
			}
			else
			{
				// The Download is set to 100 percent before success is reported, whatever the last
				// progress callback said.
				download.PercentageDownloaded = 100;
				CompletedDownload(download);
			}
		}
		
		private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Same dispatcher hop as DownloadFileCompleted, so PercentageDownloaded is only
			// written on the dispatcher thread.
			if (Thread.CurrentThread != Dispatcher.Thread)
			{
				Dispatcher.InvokeAsync(() => DownloadProgressChanged(sender, e));
				return;
			}

			Download download = ActiveDownloads.Values.FirstOrDefault(d => d.WebClient == sender);
			if (download == null)
			{
				Logger.LogError("Unable to identify sender [{0}]", sender);
				return;
			}
			download.PercentageDownloaded = e.ProgressPercentage;
			DownloadPercentageChanged(download);
		}

		private void DownloadPercentageChanged(Download download)
		{
			RaiseDownloadPercentageChangedEvent(download);
		}

		private void FailedDownload(Download download, string message)
		{
			// The entry is removed before the event fires, so a handler calling GetActiveDownload
			// with the key gets null.
			DequeueDownload(download);
			RaiseDownloadFailedEvent(download, message);
		}

		private void CompletedDownload(Download download)
		{
			DequeueDownload(download);
			RaiseDownloadSucceededEvent(download);
		}

		private void RaiseDownloadSucceededEvent(Download download)
		{
			DownloadSucceededEvent?.Invoke(this, new DownloadChangedEventArgs(download.Key));
		}

		private void RaiseDownloadPercentageChangedEvent(Download download)
		{
			DownloadPercentageChangedEvent?.Invoke(this, new DownloadChangedEventArgs(download.Key));
		}

		private void RaiseDownloadFailedEvent(Download download, string message)
		{
			DownloadFailedEvent?.Invoke(this, new DownloadChangedEventArgs(download.Key, message));
		}

		private void DequeueDownload(Download download)
		{
			// The client is disposed even if the key is missing from the table; a missing key is
			// only logged.
			download.WebClient.Dispose();
			if (!ActiveDownloads.TryRemove(download.Key, out var removedDownload))
				Logger.LogError("Unable to remove download [{0}] via key [{1}]", download, download.Key);
			else
				Logger.LogDebug("Removed [{0}]", removedDownload);
		}

		/// <summary>
		/// Its Thread is compared with the current thread to decide whether a callback must be
		/// re-posted.
		/// </summary>
		public Scheduler.IDispatcher Dispatcher { get; }
		public IWebManager WebManager { get; }
		public IInteractionsManager InteractionsManager { get; }
		public IRepoProcessFactory RepoProcessFactory { get; }
		public INotificationsManager NotificationsManager { get; }
		public IConfigurationManager ConfigurationManager { get; }
	}
}
