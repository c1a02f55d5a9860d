/*
 * Forwards a file path given as the first argument to a listening process over a named pipe, whose
 * name comes from the "guid" environment variable, then turns that process's reply into the exit
 * code. The path decides whether a "start" or a "continue" command is sent, and each of the two
 * lines is written as ASCII text ending in a newline. A reply starting with "cancel" or "abort"
 * yields 1, any other reply or none yields 0, missing input yields -1 and any exception yields 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Diagnostics;
using System.Text;

namespace stree_gri {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.IO.Pipes;
    using System.Security.Principal;
    using System.Diagnostics;

    public class Program {

        /// <summary>
        /// Cancel and abort are matched as prefixes of the reply; start and continue are sent as
        /// the first line.
        /// </summary>
        public const string SourceTreeGriCommandCancel = "cancel";
        public const string SourceTreeGriCommandAbort = "abort";
        public const string SourceTreeGriCommandContinue = "continue";
        public const string SourceTreeGriCommandStart = "start";
        public const string SourceTreeGriCommandDone = "done";

        public static int Main() {

            string[] cmdArgs = System.Environment.GetCommandLineArgs();

            string guid = System.Environment.GetEnvironmentVariable("guid");

            Debug.WriteLine("GUID: {0}", guid);

            for (int i = 0; i < cmdArgs.Length; i++) {
                Debug.WriteLine("ARG[{0}]: {1}", i, cmdArgs[i]);
            }

            // Index 0 holds the program itself, so without a path argument, or without a pipe
            // name, nothing is sent and -1 is returned.
            if (cmdArgs.Length < 2) {
                return -1;
            }

            if (string.IsNullOrEmpty(guid)) {
                return -1;
            }

            string ptarg1 = cmdArgs[1];
            string[] args;

            ptarg1 = System.IO.Path.GetFullPath(ptarg1);
            if (!System.IO.Path.IsPathRooted(ptarg1)) {
                ptarg1 = Path.Combine(System.IO.Directory.GetCurrentDirectory(), ptarg1);
            }

            if (!System.IO.File.Exists(ptarg1) || ptarg1.EndsWith("COMMIT_EDITMSG")) {
                args = new string[] { SourceTreeGriCommandContinue, ptarg1 };
            } else if (ptarg1.EndsWith("git-rebase-todo")) {
                args = new string[] { SourceTreeGriCommandStart, ptarg1 };
            } else {
                args = new string[] { SourceTreeGriCommandContinue, ptarg1 };
            }

            for (int i = 0; i < args.Length; i++) {
                Debug.WriteLine("REBASE ARG[{0}]: {1}", i, args[i]);
            }

            try {
                using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", guid, PipeDirection.InOut)) {

                    // Waits up to 10000 ms for the server; a timeout throws and ends in the catch,
                    // which returns 1.
                    pipeStream.Connect(10000);

                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                    foreach (string arg in args) {
                        byte[] pipebuffer = encoding.GetBytes(arg + "\n");

                        pipeStream.Write(pipebuffer, 0, pipebuffer.Length);
                    }
                    Debug.WriteLine("Written data to SourceTree");

                    pipeStream.Write(new byte[1024], 0, 0);
                    pipeStream.Flush();

                    var buffer = new byte[1024];

                    List<string> lines = new List<string>();

                    // Reads until the server closes its end and Read returns 0; each chunk read
                    // becomes one entry in lines.
                    while (pipeStream.Read(buffer, 0, 1024) != 0) {
                        string recd = encoding.GetString(buffer);

                        Debug.WriteLine("Input received from SourceTree: {0}", recd);

                        lines.Add(recd);
                    }
                    pipeStream.Close();

                    // Only the first chunk received decides the exit code.
                    if (lines.Count > 0) {
                        string result = lines[0];

                        if (result.StartsWith(SourceTreeGriCommandCancel) || result.StartsWith(SourceTreeGriCommandAbort)) {
                            Debug.WriteLine("Returned 1");
                            return 1;
                        }

                        Debug.WriteLine("Returned 0");
                        return 0;
                    }
                }

                return 0;

            }
            catch (Exception ex) {
                // Any failure, such as a connect timeout, logs the arguments and returns 1, the
                // same code as a cancel.
                Debug.WriteLine("GRI EXCEPTION: {0}", ex.Message);

                for (int i = 0; i < args.Length; i++) {
                    Debug.WriteLine("ARG[{0}]: {1}", i, args[i]);
                }

                return 1;
            }
        }
    }
}
