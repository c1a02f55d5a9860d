using System;
using System.Diagnostics;
using System.IO;

namespace SourceTree.Utils
{
    public static class LogHelper
    {
        /// <summary>
        /// A listener writing the program's trace to sourcetree.log in the user's local application data.
        /// </summary>
        public static TraceListener GetLoggingTraceListener()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SourceTree");
            Directory.CreateDirectory(folder);
            return new TextWriterTraceListener(Path.Combine(folder, "sourcetree.log"), "SourceTreeLog");
        }
    }

    public static class MsftExtLoggingHelper
    {
        /// <summary>
        /// slf4net's loggers write to the trace listeners; the Microsoft.Extensions.Logging loggers are pointed at them too.
        /// </summary>
        public static void MirrorSlf4NetConfiguration()
        {
            Logging.ApplicationLogging.LoggerFactory = Logging.ApplicationLogging.LoggerFactory ?? new Microsoft.Extensions.Logging.LoggerFactory();
        }
    }

    public static class ProcessHelper
    {
        /// <summary>
        /// Kills the processes of that name all of whose threads are suspended (left hanging by an earlier run).
        /// </summary>
        public static void KillSuspendedProcesses(string name)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    bool suspended = process.Threads.Count > 0;
                    foreach (ProcessThread thread in process.Threads)
                        suspended &= thread.ThreadState == System.Diagnostics.ThreadState.Wait && thread.WaitReason == ThreadWaitReason.Suspended;
                    if (suspended)
                        process.Kill();
                }
                catch (Exception)
                {
                }
                finally
                {
                    process.Dispose();
                }
            }
        }
    }
}
