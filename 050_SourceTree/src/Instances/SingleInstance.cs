/*
 * Keeps one primary process per mutex name. The constructor takes a named mutex, and the process
 * that creates it becomes the first instance and starts a named-pipe server. Any later process
 * calls CallFirstInstance to send its arguments, one per line, to that server. The server reads
 * each connection to its end, raises the lines through SingleInstanceCalled, then starts a fresh
 * server for the next caller. Dispose releases the mutex and closes the pipe only in the first
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;

namespace SourceTree.Instances
{
    public class SingleInstance : IInstance
    {
        /// <summary>
        /// Default mutex name and the fixed pipe name. Id returns it even when another name is
        /// given to the constructor.
        /// </summary>
        private const string ApplicationGuid = "SourceTree_{34C68F3E-F159-462E-9B59-F9A23A0F405A}";
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(SingleInstance));
        /// <summary>
        /// Holds the pending wait from BeginWaitForConnection.
        /// </summary>
        private IAsyncResult _asyncResult;
        private bool _disposed;
        private Mutex _mutex;
        private NamedPipeServerStream _pipeStream;

        public SingleInstance()
            : this(ApplicationGuid)
        {
        }

        public SingleInstance(string applicationGuid)
        {
            bool first;
            Logger.LogDebug("Create Mutex for name [{0}]", applicationGuid);
            // initiallyOwned is true, so the creating thread owns the mutex at once; first is
            // false when the name already exists.
            _mutex = new Mutex(true, applicationGuid, out first);
            IsFirstInstance = first;

            if (IsFirstInstance)
            {
                Logger.LogDebug("Created Mutex. Starting Server");
                StartServer();
            }
        }

        #region SingleInstanceCalled event

        public event EventHandler<IInstanceCallEventArgs> SingleInstanceCalled;

        #endregion SingleInstanceCalled event

        #region IInstance Members

        public string Id
        {
            get { return ApplicationGuid; }
        }

        public bool IsFirstInstance { get; set; }

        /// <summary>
        /// Returns true only in a later instance whose connect (within 5000 ms) and writes succeed.
        /// Being the first instance, a timeout or any other exception gives false. An argument
        /// containing a newline arrives as several entries.
        /// </summary>
        public bool CallFirstInstance(IEnumerable<string> args)
        {
            if (!IsFirstInstance)
            {
                try
                {
                    using (var cl = new NamedPipeClientStream(".", ApplicationGuid, PipeDirection.Out))
                    {
                        using (var sw = new StreamWriter(cl))
                        {
                            // Leaving the using blocks flushes the writer and closes the client,
                            // which ends the server's read loop.
                            cl.Connect(5000);
                            foreach (var arg in args)
                            {
                                sw.WriteLine(arg);
                            }
                        }
                    }

                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        #endregion IInstance Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void StartServer()
        {
            try
            {
                // One server instance in message mode, opened asynchronously so that waiting for a
                // client does not block the caller.
                // Message mode exists only on Windows; elsewhere the pipe carries a byte stream.
                _pipeStream = new NamedPipeServerStream(ApplicationGuid, PipeDirection.In, 1,
                    OperatingSystem.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                // The callback runs on a thread-pool thread, so SingleInstanceCalled handlers run
                // there too.
                _asyncResult = _pipeStream.BeginWaitForConnection(PipeConnectionReceived, null);
                Logger.LogDebug("SingleInstance waiting for connection: iar is {0}", _asyncResult == null ? "null" : "not null");
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Error starting first instance pipe server");
            }
        }

        private void PipeConnectionReceived(IAsyncResult iar)
        {
            Logger.LogDebug("SingleInstance pipe connection received");
            try
            {
                _pipeStream.EndWaitForConnection(iar);
                // Disposing the reader also disposes _pipeStream, so each connection uses up one
                // server stream and StartServer must create the next.
                using (var sr = new StreamReader(_pipeStream))
                {
                    var args = new List<string>();
                    while (_pipeStream.IsConnected)
                    {
                        var line = sr.ReadLine();
                        // The null read at end of stream is added before the break below, so
                        // handlers may receive a trailing null entry.
                        args.Add(line);

                        // Elsewhere than Windows the pipe still reads as connected after the client
                        // closes, so the end of the stream ends the read.
                        if (line == null && !OperatingSystem.IsWindows())
                            break;
                    }

                    // The event is raised only after the whole connection has been read.
                    SingleInstanceCalled?.Invoke(this, new SingleInstanceCallEventArgs(args));
                }
            }
            catch (Exception)
            {
            }

            // Runs even after a failed read, since the one allowed server stream is gone and later
            // callers need a new one.
            StartServer();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Only the first instance releases the mutex and closes the pipe; in other
                // instances these are left as they are.
                if (_mutex != null && IsFirstInstance)
                {
                    try
                    {
                        _mutex.ReleaseMutex();
                    }
                    catch (Exception e)
                    {
                        //Swallow exception
                        Logger.LogError(e, "Unable to release mutex. Swallowing error to avoid loop");
                    }

                    _mutex = null;

                    if (_pipeStream != null)
                    {
                        _pipeStream.Dispose();
                    }
                }

                // After the first call, later calls do nothing.
                _disposed = true;
            }
        }

        ~SingleInstance()
        {
            Dispose(false);
        }
    }
}
