/*
 * Contract for building queued analytics lines from an event name with a value, count, date or
 * info dictionary, for storing events, and for submitting, gzipping and uploading queued files.
 * QueuedAnalyticsFileName and QueuedDateFromFileName convert between a timestamp and a file name,
 * so an implementation must keep the two consistent for a date to survive the round trip.
 * InitialiseCache takes a HostSystemStateInformation snapshot.
 */
using System;
using System.Collections.Generic;

namespace SourceTree.Analytics
{
    public interface IAnalyticsSubmissionService
    {
        string QueuedAnalyticsFullFilePath(DateTime timeStamp);

        string QueuedAnalyticsLine(string @event, Dictionary<string, string> info);

        string QueuedAnalyticsLineWithValueAndDate(string @event, string value, DateTime timeStamp);

        string QueuedAnalyticsLineWithCountAndDate(string @event, int count, DateTime timeStamp);

        string QueuedAnalyticsLineWithCount(string @event, int count);

        bool StoreAnalyticsEvent(string @event, Dictionary<string, string> info);

        bool SubmitAnalyticsEvents(DateTime timeStamp, List<string> events);

        bool UploadFile(string localFilePath, string date, string remoteFileName);

        bool InitialiseCache(HostSystemStateInformation hostSystemStateInformation);

        string QueuedAnalyticsFileName(DateTime timeStamp);

        DateTime QueuedDateFromFileName(string file);

        void QueuedUploadAndDeleteUnprocessedFiles();

        /// <summary>
        /// The ref parameter lets the implementation read and replace the target path alongside the
        /// bool result.
        /// </summary>
        bool QueuedGzipFile(string file, ref string targetFile);

        IEnumerable<string> GetFiles();

        string FileExtension { get; }
        string FileSearchPattern { get; }
        bool CacheIsInitialised { get; }
        string UploadDirectory { get; }
        bool AcceptingNewEvents { get; }
        void ForceSubmission();
    }
}
