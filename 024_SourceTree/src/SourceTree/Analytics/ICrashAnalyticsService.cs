/*
 * UnhandledExceptionHandler has the UnhandledExceptionEventHandler signature, so it can be
 * attached to AppDomain.UnhandledException. Initialize takes values of the same types as the two
 * properties.
 */
using System;
using Atlassian.Utilities.Attributes;

namespace SourceTree.Analytics
{
    [ExperimentalApi]
    public interface ICrashAnalyticsService
    {
        void Initialize(string appName, Version appVersion);

        string AppName { get; }

        Version AppVersion { get; }

        void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e);
        event EventHandler ShutdownEventHandler;
    }
}
