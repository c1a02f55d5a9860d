using System;
using System.Net;

namespace SourceTree.Download
{
    /// <summary>
    /// A single file transfer and its client; Key is new for every download and kept by its retry.
    /// </summary>
    public class Download
    {
        public Download(Uri uri, string destinationPath, WebClient webClient)
        {
            Uri = uri;
            DestinationPath = destinationPath;
            WebClient = webClient;
            Key = Guid.NewGuid();
            PercentageDownloaded = 0;
            PreviousPercentageDownloaded = 0;
        }

        /// <summary>
        /// Retries the same source and target under the same Key with a fresh client, with progress
        /// set back to 0.
        /// </summary>
        public Download(Download download, WebClient webClient)
            : this(download.Uri, download.DestinationPath, webClient)
        {
            Key = download.Key;
        }

        public Guid Key { get; }

        public Uri Uri { get; }

        public string DestinationPath { get; }

        public WebClient WebClient { get; }

        public int PercentageDownloaded { get; set; }

        /// <summary>
        /// Progress last reported, kept so that only real changes are raised.
        /// </summary>
        public int PreviousPercentageDownloaded { get; set; }
    }
}
