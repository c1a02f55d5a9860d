/*
 * A notification with a title, message and Guid identity; Dismiss returns an awaitable Task,
 * forever defaults to false, and DismissRequested notifies listeners.
 */
using System;
using System.Threading.Tasks;

namespace SourceTree.Notifications
{
    public interface IFlagNotification
    {
        string Title { get; }

        string Message { get; }

        Task Dismiss(bool forever = false);

        Guid Uid { get; }

        bool CanDismissForever { get; }

        bool DismissedForever { get; }

        event EventHandler DismissRequested;

        string DismissForeverSettingName { get; }
    }
}
