/*
 * Logs unhandled exceptions from three sources (the thread exception event, the WPF dispatcher and
 * the AppDomain) and passes each one on to the BugSplat CrashReporter. Initialize must run first.
 * It records the application name and version that every log message includes, and gives them to
 * CrashReporter.Init together with the path of the report sender tool. Each handler writes its log
 * entry first and then forwards its sender and arguments unchanged.
 */
namespace SourceTree.Analytics.Crash.BugSplat
{
    using System;
    using System.ComponentModel.Composition;
    using System.Threading;
    using System.Windows.Threading;
    using global::BugSplat;
    using Microsoft.Extensions.Logging;
    using SourceTree.Analytics;
    using SourceTree.Logging;
    using SourceTree.Utils;

    /// <summary>
    /// Crash analytics service that logs unhandled exceptions and reports them through BugSplat.
    /// </summary>
    [Export(typeof(IWindowsCrashAnalyticsService))]
    [Export(typeof(ICrashAnalyticsService))]
    public class CrashAnalyticsService : IWindowsCrashAnalyticsService, ICrashAnalyticsService
    {
        /// <summary>
        /// Database identifier given to CrashReporter.Init as its first argument, shared by every
        /// instance.
        /// </summary>
        private static readonly string AccountId = "YOUR_BUGSPLAT_DATABASE";

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(CrashAnalyticsService));

        public string ToolPath { get; private set; }

        /// <inheritdoc/>
        public event EventHandler ShutdownEventHandler;

        /// <inheritdoc/>
        public void Initialize(string appName, Version appVersion)
        {
            // Each argument is checked before it is stored, so a null version fails here rather
            // than at AppVersion.ToString() further down.
            Require.ArgumentNotNull(() => appName);
            this.AppName = appName;

            Require.ArgumentNotNull(() => appVersion);
            this.AppVersion = appVersion;

            // ToolPath must be set before CrashReporter.Init, which receives it as the sender
            // executable in the installation's tools directory.
            this.ToolPath = FileHelper.CombinePath(InstallationHelper.ToolsDirectory, "BsSndRpt.exe");
            Logger.LogDebug("Initializing with [{0}, {1}, {2}]", this.AppName, this.AppVersion, this.ToolPath);
            CrashReporter.Init(CrashAnalyticsService.AccountId, this.AppName, this.AppVersion.ToString(), this.ToolPath);
        }

        /// <inheritdoc />
        public string AppName { get; private set; }

        /// <inheritdoc />
        public Version AppVersion { get; private set; }

        /// <inheritdoc />
        public int ExecutionOrder
        {
            get { return 9000; }
        }

        /// <inheritdoc />
        public void ApplicationThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            // The exception is attached to the log entry only when args are present; otherwise
            // only the sender is logged.
            if (e != null)
            {
                Logger.LogError(e.Exception, "ApplicationThreadExceptionHandler for [{0}, {1}] called with [{2}, {3}]", this.AppName, this.AppVersion, sender, e);
            }
            else
            {
                Logger.LogError("ApplicationThreadExceptionHandler for [{0}, {1}] called with [{2}]", this.AppName, this.AppVersion, sender);
            }
            CrashReporter.ApplicationThreadException(sender, e);
        }

        /// <inheritdoc />
        public void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                Logger.LogError(e.Exception, "DispatcherUnhandledExceptionHandler for [{0}, {1}] called with [{2}, {3}]", this.AppName, this.AppVersion, sender, e);
            }
            else
            {
                Logger.LogError("DispatcherUnhandledExceptionHandler for [{0}, {1}] called with [{2}]", this.AppName, this.AppVersion, sender);
            }
            CrashReporter.DispatcherUnhandledExceptionHandler(sender, e);

            // Leaving Handled false keeps the dispatcher treating the exception as unhandled after
            // it has been logged and reported.
            e.Handled = false;
        }

        /// <inheritdoc />
        public void UnhandledExceptionHandler(object sender, System.UnhandledExceptionEventArgs e)
        {
            if (e != null)
            {
                // ExceptionObject is typed as object and need not be an Exception, so only a real
                // Exception is attached to the entry; in both cases the args are still logged.
                if (e.ExceptionObject is Exception ex)
                {
                    Logger.LogError(ex, "UnhandledExceptionHandler for [{0}, {1}] called with [{2}, {3}]", this.AppName, this.AppVersion, sender, e);
                }
                else
                {
                    Logger.LogError("UnhandledExceptionHandler for [{0}, {1}] called with [{2}, {3}]", this.AppName, this.AppVersion, sender, e);
                }
            }
            else
            {
                Logger.LogError("UnhandledExceptionHandler for [{0}, {1}] called with [{2}]", this.AppName, this.AppVersion, sender);
            }
            // The args are forwarded unchanged, including when they are null.
            CrashReporter.AppDomainUnhandledExceptionHandler(sender, e);
        }
    }
}
