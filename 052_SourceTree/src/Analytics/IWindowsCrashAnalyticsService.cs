namespace SourceTree.Analytics
{
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// A crash analytics service that also takes the Windows UI threads' unhandled exceptions.
    /// </summary>
    public interface IWindowsCrashAnalyticsService : ICrashAnalyticsService
    {
        string ToolPath { get; }

        /// <summary>Order among the startup checks; the handlers are attached late.</summary>
        int ExecutionOrder { get; }

        void ApplicationThreadExceptionHandler(object sender, ThreadExceptionEventArgs e);

        void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e);
    }
}
