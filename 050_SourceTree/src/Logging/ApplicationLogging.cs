/*
 * Builds one shared logger factory whose only provider turns each log call into a line on
 * System.Diagnostics.Trace. GetLogger and CreateLogger both name the logger after a type, and
 * every message is written with its level and that name.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace SourceTree.Logging
{
    /// <summary>
    /// One logger factory for the application; loggers write to the trace listeners, where the log
    /// writer picks them up.
    /// </summary>
    public static class ApplicationLogging
    {
        /// <summary>
        /// Debug is the factory's minimum level, so Trace-level calls are filtered out before they
        /// reach TraceLogger. The property can be replaced; loggers made from the earlier factory
        /// keep using that one.
        /// </summary>
        public static ILoggerFactory LoggerFactory { get; set; } =
            Microsoft.Extensions.Logging.LoggerFactory.Create(builder => builder.SetMinimumLevel(LogLevel.Debug).AddProvider(new TraceLoggerProvider()));

        public static ILogger GetLogger(Type type) => LoggerFactory.CreateLogger(type);

        public static ILogger<T> CreateLogger<T>() => LoggerFactory.CreateLogger<T>();

        private sealed class TraceLoggerProvider : ILoggerProvider
        {
            public ILogger CreateLogger(string categoryName) => new TraceLogger(categoryName);

            public void Dispose()
            {
            }
        }

        private sealed class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            /// <summary>
            /// Returns null, which a using statement accepts, so any scope data is dropped.
            /// </summary>
            public IDisposable BeginScope<TState>(TState state) => null;

            /// <summary>
            /// Every level except None passes here; the real filtering is done by the factory's
            /// minimum level.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Example: a Warning in category Foo with message "x" becomes "WARNING Foo: x".
                // When an exception is given, a new line and the exception's ToString text follow.
                Trace.WriteLine($"{logLevel.ToString().ToUpperInvariant()} {_name}: {formatter(state, exception)}{(exception == null ? "" : Environment.NewLine + exception)}");
            }
        }
    }
}
