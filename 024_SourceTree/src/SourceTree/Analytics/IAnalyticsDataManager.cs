/*
 * Contract for recording interactions as an event name plus string arguments, tracking the last
 * interaction time, and saving on request.
 */
using System;

namespace SourceTree.Analytics
{
    public interface IAnalyticsDataManager
    {
        DateTime? LastInteractionTime { get; }
        string AnonymousEmailIdentity { get; }

        void Save(bool p);
        void AddInteraction(string @event, params string[] arg);
        bool HaveBeenInteractionsSince(DateTime since);
        void ClearLastInteractionTime();
    }
}
