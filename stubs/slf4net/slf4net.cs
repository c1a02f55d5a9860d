// Stand-in for the slf4net logging facade, which is not served: a logger per type that writes
// formatted lines to the trace listeners, with only the members the program calls.
using System;
using System.Diagnostics;

namespace slf4net
{
    public interface ILogger
    {
        string Name { get; }
        void Debug(string format, params object[] args);
        void Debug(Exception exception, string format, params object[] args);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Warn(Exception exception, string format, params object[] args);
        void Error(string format, params object[] args);
        void Error(Exception exception, string format, params object[] args);
    }

    public static class LoggerFactory
    {
        public static ILogger GetLogger(Type type) => new TraceLogger(type.FullName);

        public static ILogger GetLogger(string name) => new TraceLogger(name);

        private sealed class TraceLogger : ILogger
        {
            public TraceLogger(string name) { Name = name; }

            public string Name { get; }

            public void Debug(string format, params object[] args) => Write("DEBUG", null, format, args);
            public void Debug(Exception exception, string format, params object[] args) => Write("DEBUG", exception, format, args);
            public void Info(string format, params object[] args) => Write("INFO", null, format, args);
            public void Warn(string format, params object[] args) => Write("WARN", null, format, args);
            public void Warn(Exception exception, string format, params object[] args) => Write("WARN", exception, format, args);
            public void Error(string format, params object[] args) => Write("ERROR", null, format, args);
            public void Error(Exception exception, string format, params object[] args) => Write("ERROR", exception, format, args);

            private void Write(string level, Exception exception, string format, object[] args)
            {
                var message = args == null || args.Length == 0 ? format : string.Format(format, args);
                Trace.WriteLine($"{level} {Name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
            }
        }
    }
}
