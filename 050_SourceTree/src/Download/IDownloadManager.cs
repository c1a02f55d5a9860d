/*
 * Contract for queued file downloads identified by Guid keys. Each QueueDownload overload returns
 * the key that GetActiveDownload takes. The three events report on a download through that same
 * key in DownloadChangedEventArgs.
 */
using System;
using System.ComponentModel;
using System.Net;
using SourceTree.Api.Utils;

namespace SourceTree.Download
{
    [ExperimentalApi]
    public interface IDownloadManager
    {
        event EventHandler<DownloadChangedEventArgs> DownloadSucceededEvent;

        event EventHandler<DownloadChangedEventArgs> DownloadFailedEvent;

        event EventHandler<DownloadChangedEventArgs> DownloadPercentageChangedEvent;

        Guid QueueDownload(Uri url, string destinationPath);

        /// <summary>
        /// These overloads also take WebClient progress and completion handlers.
        /// </summary>
        Guid QueueDownload(
            Uri url,
            string destinationPath,
            DownloadProgressChangedEventHandler downloadProgressChanged,
            AsyncCompletedEventHandler downloadFileCompleted);

        Guid QueueDownload(string url, string destinationPath);

        Guid QueueDownload(
            string url,
            string destinationPath,
            DownloadProgressChangedEventHandler downloadProgressChanged,
            AsyncCompletedEventHandler downloadFileCompleted);

        /// <summary>
        /// Takes both a download and an extraction destination and reports its outcome as a bool.
        /// </summary>
        bool DownloadFile(Uri url, string downloadDestination, string extractionDestination);

        bool DownloadFile(string url, string downloadDestination, string extractionDestination);

        Download GetActiveDownload(Guid key);
    }
}
