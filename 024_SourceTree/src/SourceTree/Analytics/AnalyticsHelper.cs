/*
 * Converts times to the AUS Eastern Standard Time zone, returning the unchanged input when the
 * zone lookup fails, and formats times as text with a fixed pattern.
 */
using Microsoft.Extensions.Logging;
using System;
using SourceTree.Logging;

namespace SourceTree.Analytics
{
    public static class AnalyticsHelper
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AnalyticsHelper));

        public static DateTime QueuedSydneyDate()
        {
            return QueuedSydneyDateForDate(DateTime.Now);
        }

        public static DateTime QueuedSydneyDateForDate(DateTime date)
        {
            try
            {
                // FindSystemTimeZoneById throws when the host lacks that zone id; the catch logs
                // the error and returns the input unconverted.
                var sydneyDate = TimeZoneInfo.ConvertTime(date, TimeZoneInfo.FindSystemTimeZoneById("AUS Eastern Standard Time"));
                return sydneyDate;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ANALYTICS: couldn't look up Sydney time zone, using local");
                return date;
            }
        }

        public static string DateWithoutPeriodInformation(DateTime date)
        {
            // HH is the 24-hour clock with no AM/PM part, and fff keeps three fractional digits
            // after a comma.
            return date.ToString("yyyy-MM-dd HH:mm:ss,fff");
        }
    }
}
