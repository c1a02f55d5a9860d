namespace SourceTree.Analytics.Crash.BugSplat
{
    using System;
    using System.ComponentModel.Composition;
    using System.Reflection;
    using System.Windows;
    using SourceTree.Analytics;
    using SourceTree.Configuration;

    /// <summary>
    /// At startup, initialises the crash analytics service with the program's name and version and
    /// attaches its handlers to the application domain's and the dispatcher's unhandled exceptions.
    /// </summary>
    [Export(typeof(IPreFlightCheck))]
    public class CrashReportingPreFlightCheck : IPreFlightCheck
    {
        private readonly IWindowsCrashAnalyticsService _crashAnalyticsService;

        [ImportingConstructor]
        public CrashReportingPreFlightCheck(IWindowsCrashAnalyticsService crashAnalyticsService)
        {
            _crashAnalyticsService = crashAnalyticsService ?? throw new ArgumentNullException(nameof(crashAnalyticsService));
        }

        public bool Run()
        {
            var app = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            _crashAnalyticsService.Initialize(app.Name, app.Version);
            AppDomain.CurrentDomain.UnhandledException += _crashAnalyticsService.UnhandledExceptionHandler;
            if (Application.Current != null)
                Application.Current.DispatcherUnhandledException += _crashAnalyticsService.DispatcherUnhandledExceptionHandler;
            return true;
        }
    }
}
