/*
 * Wraps a message and an integer progress value into one tuple and reports it through the standard
 * Progress<T> reporting path.
 */
using System;

namespace SourceTree.Notifications
{
    public class NotificationProgress : Progress<Tuple<string, int>>
    {
        public void ReportProgress(string message, int progress)
        {
            OnReport(new Tuple<string, int>(message, progress));
        }
    }
}
