// Stand-in for BugSplat.CrashReporter, which is not served: each handler writes a report of the
// exception it is given (database, application, version, time, the exception with its stack) to
// %TEMP%\BugSplat\<database>\<application>. Nothing is sent: BugSplat's sender tool is not run.
using System;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace BugSplat
{
    public static class CrashReporter
    {
        private static string _database, _application, _version;

        public static void Init(string database, string application, string version, string senderPath)
        {
            _database = database;
            _application = application;
            _version = version;
        }

        public static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e) => Report(e?.Exception);

        public static void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e) => Report(e?.Exception);

        public static void AppDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e) => Report(e?.ExceptionObject);

        private static void Report(object exception)
        {
            var folder = Path.Combine(Path.GetTempPath(), "BugSplat", _database ?? "", _application ?? "");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, $"crash-{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.txt");
            File.WriteAllText(file, $"Database: {_database}{Environment.NewLine}Application: {_application}{Environment.NewLine}" +
                $"Version: {_version}{Environment.NewLine}Time: {DateTime.UtcNow:O}{Environment.NewLine}{Environment.NewLine}{exception}");
        }
    }
}
