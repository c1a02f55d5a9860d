/*
 * Contract for an external command run for a repository: callers set environment customisations,
 * encoding, sanitizers and prompt suppression, then start it with Run, RunThis or Launch. Progress
 * arrives through OutputReceived, ErrorOutputReceived and Completed, while Output, ErrorOutput,
 * ExitCode, Success, Finished and WasTerminated expose the outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Text;

using SourceTree.Api.Utils;

namespace SourceTree.Repositories
{
    [ExperimentalApi]
    public interface IRepoProcess
    {
        event EventHandler Completed;

        event EventHandler OutputReceived;

        event EventHandler ErrorOutputReceived;

        bool ReturnProgressiveOutput { get; set; }

        /// <summary>
        /// Run takes a priority, Normal unless given, and returns bool; RunThis instead returns an
        /// IRepoProcess, so its result can be used directly.
        /// </summary>
        bool Run(ProcessPriorityClass ProcessPriorityClass = ProcessPriorityClass.Normal);

        IRepoProcess RunThis();

        bool Success { get; }

        int ExitCode { get; }

        string ErrorOutput { get; }

        string Output { get; }

        bool WasTerminated { get; }

        bool Finished { get; }

        List<Shared.TempFile> TempFiles { get; set; }

        IEnumerable<string> Files { get; }

        string RemoteInfo { get; set; }

        void ConfigureSshAskpass(string askpasspath, string username, string hostname, string uri);

        StringDictionary EnvironmentCustomisations { get; set; }

        Action<string, string> AuthenticationFailedAction { get; set; }

        bool SuppressUserPrompts { get; set; }

        bool AppendPipedOutput { get; set; }

        void Terminate(bool forceKill);

        string DisplayCommand { get; }

        void Launch();

        Encoding EncodingToUse { get; set; }

        bool isRunning();

        string NewOutput();

        string NewErrorOutput();

        Func<bool> PreRunSkipFunc { get; set; }

        /// <summary>
        /// Both sanitizers map one string to another, giving callers a hook of that shape for
        /// standard and error output.
        /// </summary>
        Func<string, string> OutputSanitizer { get; set; }

        Func<string, string> ErrorOutputSanitizer { get; set; }
    }
}
