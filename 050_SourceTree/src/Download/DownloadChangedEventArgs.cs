/*
 * Event data that names a download by its Guid key, optionally with a message.
 */
using System;

namespace SourceTree.Download
{
    public class DownloadChangedEventArgs : EventArgs
    {
        public DownloadChangedEventArgs(Guid key)
        {
            Key = key;
        }

        /// <summary>
        /// Message must not be null here, or ArgumentNullException is thrown; the key-only
        /// constructor leaves Message null.
        /// </summary>
        public DownloadChangedEventArgs(Guid key, string message)
            : this(key)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
        }

        public Guid Key { get; }

        public string Message { get; }
    }
}
