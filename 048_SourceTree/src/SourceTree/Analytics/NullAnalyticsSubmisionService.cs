/*
 * Implements the analytics submission interface as a no-op and exports it through MEF, so
 * composition can supply it wherever that interface is imported. No member writes files, uploads
 * data or keeps state beyond one settable flag. Text-building methods return an empty string, path
 * properties return null, and operations report success with true.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SourceTree.Analytics
{
    [Export(typeof(IAnalyticsSubmissionService))]
    public class NullAnalyticsSubmisionService : IAnalyticsSubmissionService
    {

        public NullAnalyticsSubmisionService()
        {
        }

        public string FileExtension => null;

        public string FileSearchPattern => null;

        /// <summary>
        /// The only writable state; nothing in this class sets it, so it stays false until a caller
        /// assigns it.
        /// </summary>
        public bool HasBeenInitialised { get; set; }

        public bool CacheIsInitialised => true;

        public string UploadDirectory => null;

        /// <summary>
        /// Reports that no events are accepted even though the store and submit methods still
        /// return true.
        /// </summary>
        public bool AcceptingNewEvents => false;

        public string QueuedAnalyticsFullFilePath(System.DateTime timeStamp)
        {
            return string.Empty;
        }

        public string QueuedAnalyticsLine(string @event, Dictionary<string, string> info)
        {
            return string.Empty;
        }

        public string QueuedAnalyticsLineWithValueAndDate(string @event, string value, System.DateTime timeStamp)
        {
            return string.Empty;
        }

        public string QueuedAnalyticsLineWithCountAndDate(string @event, int count, System.DateTime timeStamp)
        {
            return string.Empty;
        }

        public string QueuedAnalyticsLineWithCount(string @event, int count)
        {
            return string.Empty;
        }

        public bool StoreAnalyticsEvent(string @event, Dictionary<string, string> info)
        {
            return true;
        }

        public bool SubmitAnalyticsEvents(System.DateTime timeStamp, List<string> events)
        {
            return true;
        }

        public bool UploadFile(string localFilePath, string date, string remoteFileName)
        {
            return true;
        }

        public bool InitialiseCache(HostSystemStateInformation hostSystemStateInformation)
        {
            return true;
        }

        public string QueuedAnalyticsFileName(System.DateTime timeStamp)
        {
            return string.Empty;
        }

        public System.DateTime QueuedDateFromFileName(string file)
        {
            // Ignores the file name and returns the current local time, so two calls with the same
            // name give different values.
            return System.DateTime.Now;
        }
        public void QueuedUploadAndDeleteUnprocessedFiles()
        {
            return;
        }

        /// <summary>
        /// Leaves targetFile exactly as the caller passed it while still reporting success.
        /// </summary>
        public bool QueuedGzipFile(string file, ref string targetFile)
        {
            return true;
        }

        public IEnumerable<string> GetFiles()
        {
            // A new empty list on each call, so callers find no files and can change the result
            // without affecting later calls.
            return new List<string>();
        }

        public void ForceSubmission() {}
    }
}
