using SourceTree.Scheduler;

namespace SourceTree.Analytics
{
    /// <summary>
    /// An analytics process started, paused and stopped as the application gains and loses focus.
    /// </summary>
    public interface IInFocusAnalyticsProcess : IInFocusProcess
    {
    }
}
