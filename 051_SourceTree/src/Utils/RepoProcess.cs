/*
 * Wraps one external command. The constructor keeps the non-null arguments, the files and a copy
 * of the extra environment. Launch builds redirected start info, applies the environment and
 * starts the process, then reads stdout (into memory or a destination file) and stderr on worker
 * tasks. A background task waits for both readers and the exit, records the exit code, may call
 * AuthenticationFailedAction, and then Complete disposes the temp files and raises Completed. An
 * invalid or skipped process completes at once without starting, and RepoProcessFactory announces
 * every process it builds through ProcessCreatedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;

namespace SourceTree.Utils
{
	/// <summary>
	/// Runs one external command on System.Diagnostics.Process, collecting its output and error text.
	/// </summary>
	public class RepoProcess : IRepoProcess
	{
		/// <summary>
		/// Checked against the error output only when the exit code is non-zero and
		/// AuthenticationFailedAction is set; matching ignores case.
		/// </summary>
		private static readonly Regex AuthenticationFailedPattern = new Regex(@"Authentication failed|Invalid username or password|could not read Username", RegexOptions.IgnoreCase);

		private readonly string _cmd;
		private readonly string _workingDir;
		private readonly List<string> _args;
		private readonly string _destFilename;
		private readonly string _invalidMessage;
		private readonly StringBuilder _output = new StringBuilder();
		private readonly StringBuilder _error = new StringBuilder();
		/// <summary>
		/// Guards both builders and the two read marks, because the readers append from worker
		/// threads while Output, NewOutput and the others read.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Counts the chars of _output that NewOutput has already returned; _errorRead does the
		/// same for _error.
		/// </summary>
		private int _outputRead;
		private int _errorRead;
		private Process _process;
		private Task _running;

		public RepoProcess(IDispatcher dispatcher, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager,
			string cmd, string workingDir, List<string> args, StringDictionary customEnvironment, bool suppressUserPrompts,
			IEnumerable<string> files = null, string destFilename = null)
		{
			Dispatcher = dispatcher;
			SshKeyManager = sshKeyManager;
			NotificationsManager = notificationsManager;
			_cmd = cmd;
			_workingDir = workingDir;
			// Null arguments are dropped here, so Quote never receives null.
			_args = args?.Where(a => a != null).ToList() ?? new List<string>();
			Files = files?.ToList() ?? new List<string>();
			_destFilename = destFilename;
			SuppressUserPrompts = suppressUserPrompts;
			// Copied into a new dictionary, so later changes to the caller's customEnvironment do
			// not reach this process.
			EnvironmentCustomisations = new StringDictionary();
			if (customEnvironment != null)
			{
				foreach (string key in customEnvironment.Keys)
					EnvironmentCustomisations[key] = customEnvironment[key];
			}
		}

		/// <summary>
		/// A non-null _invalidMessage (empty for a null message) marks the process as invalid.
		/// Launch then completes it at once, with that message as error output and exit code -1.
		/// </summary>
		private RepoProcess(string errorMsg)
		{
			_invalidMessage = errorMsg ?? string.Empty;
			_args = new List<string>();
			Files = new List<string>();
			EnvironmentCustomisations = new StringDictionary();
		}

		public static RepoProcess Invalid(string errorMsg) => new RepoProcess(errorMsg);

		public IDispatcher Dispatcher { get; }
		public ISshKeyManager SshKeyManager { get; }
		public INotificationsManager NotificationsManager { get; }

		public event EventHandler Completed;
		public event EventHandler OutputReceived;
		public event EventHandler ErrorOutputReceived;

		public bool ReturnProgressiveOutput { get; set; }
		public bool CreateNoWindow { get; set; } = true;
		public DateTime? StartTime { get; private set; }
		/// <summary>
		/// Stays -1 until the process exits; a failed start or an invalid process also leaves -1.
		/// </summary>
		public int ExitCode { get; private set; } = -1;
		public bool WasTerminated { get; private set; }
		public bool Finished { get; private set; }
		/// <summary>
		/// True only after Complete, with no Terminate call and exit code 0. A run skipped by
		/// PreRunSkipFunc counts as a success, with exit code 0.
		/// </summary>
		public bool Success => Finished && !WasTerminated && ExitCode == 0;
		public List<TempFile> TempFiles { get; set; }
		public IEnumerable<string> Files { get; }
		public string RemoteInfo { get; set; }
		public StringDictionary EnvironmentCustomisations { get; set; }
		public Action<string, string> AuthenticationFailedAction { get; set; }
		public bool SuppressUserPrompts { get; set; }
		public bool AppendPipedOutput { get; set; }
		public Encoding EncodingToUse { get; set; } = new UTF8Encoding(false);
		public Func<bool> PreRunSkipFunc { get; set; }
		public Func<string, string> OutputSanitizer { get; set; }
		public Func<string, string> ErrorOutputSanitizer { get; set; }

		public string Output
		{
			get
			{
				string text;
				lock (_lock) text = _output.ToString();
				// The sanitizer runs on each read, over all the output so far; the stored text is
				// left unchanged.
				return OutputSanitizer != null ? OutputSanitizer(text) : text;
			}
		}

		public string ErrorOutput
		{
			get
			{
				string text;
				lock (_lock) text = _error.ToString();
				return ErrorOutputSanitizer != null ? ErrorOutputSanitizer(text) : text;
			}
		}

		/// <summary>
		/// Empty for an invalid process; otherwise the command, arguments and files, each quoted as
		/// Launch quotes them.
		/// </summary>
		public string DisplayCommand => _invalidMessage != null ? string.Empty : string.Join(" ", new[] { _cmd }.Concat(_args).Concat(Files).Select(Quote));

		public void ConfigureSshAskpass(string askpasspath, string username, string hostname, string uri)
		{
			// RemoteInfo is set even when prompts are suppressed or no askpass path is given; in
			// those cases no variables are added.
			RemoteInfo = uri;
			if (string.IsNullOrEmpty(askpasspath) || SuppressUserPrompts)
				return;
			EnvironmentCustomisations["GIT_ASKPASS"] = askpasspath;
			EnvironmentCustomisations["SSH_ASKPASS"] = askpasspath;
			EnvironmentCustomisations["AUTH_USERNAME"] = username ?? string.Empty;
			EnvironmentCustomisations["AUTH_HOSTNAME"] = hostname ?? string.Empty;
			EnvironmentCustomisations["AUTH_URL"] = uri ?? string.Empty;
		}

		public bool Run(ProcessPriorityClass ProcessPriorityClass = ProcessPriorityClass.Normal)
		{
			Launch(ProcessPriorityClass);
			// Blocks until both readers and the exit are done. After a failed or skipped launch no
			// task was made, and the result is already final.
			_running?.Wait();
			return Success;
		}

		public IRepoProcess RunThis()
		{
			Run();
			return this;
		}

		public void Launch() => Launch(ProcessPriorityClass.Normal);

		private void Launch(ProcessPriorityClass priority)
		{
			if (_invalidMessage != null || (PreRunSkipFunc != null && PreRunSkipFunc()))
			{
				// For a skipped run _invalidMessage is null, and appending null adds nothing.
				lock (_lock) _error.Append(_invalidMessage);
				ExitCode = _invalidMessage != null ? -1 : 0;
				Complete();
				return;
			}

			// When output goes to a file, no stdout encoding is set, because CopyOutputToFile
			// copies the raw bytes.
			var psi = new ProcessStartInfo(_cmd)
			{
				WorkingDirectory = _workingDir ?? string.Empty,
				Arguments = string.Join(" ", _args.Concat(Files).Select(Quote)),
				UseShellExecute = false,
				CreateNoWindow = CreateNoWindow,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = true,
				StandardOutputEncoding = _destFilename == null ? EncodingToUse : null,
				StandardErrorEncoding = EncodingToUse,
			};
			// Works on a copy, so SshKeyManager.SetEnvironment and the prompt settings leave
			// EnvironmentCustomisations unchanged; the prompt settings come last and override
			// earlier values.
			var env = new StringDictionary();
			foreach (string key in EnvironmentCustomisations.Keys)
				env[key] = EnvironmentCustomisations[key];
			SshKeyManager?.SetEnvironment(env);
			if (SuppressUserPrompts)
			{
				// Turns off git's terminal prompt and Git Credential Manager's interactive
				// prompts.
				env["GIT_TERMINAL_PROMPT"] = "0";
				env["GCM_INTERACTIVE"] = "never";
			}
			foreach (string key in env.Keys)
				SetEnvironment(psi, key, env[key]);

			try
			{
				_process = new Process { StartInfo = psi };
				_process.Start();
				StartTime = DateTime.Now;
				// A failure to set the priority is ignored, and the run continues at the default
				// priority.
				try { _process.PriorityClass = priority; } catch (Exception) { }
				// Closing stdin at once means a command that reads input sees end of input instead
				// of waiting.
				_process.StandardInput.Close();
			}
			catch (Exception e)
			{
				// A failed start, such as a command that cannot be found, becomes error text with
				// exit code -1 and completes without a background task.
				lock (_lock) _error.Append($"Unable to start [{_cmd}]: {e.Message}");
				ExitCode = -1;
				Complete();
				return;
			}

			// Both streams are read concurrently, because reading one after the other could stall
			// once the process fills the other pipe.
			Task readOut = _destFilename != null ? Task.Run(CopyOutputToFile) : Task.Run(() => Pump(_process.StandardOutput, _output, false));
			Task readErr = Task.Run(() => Pump(_process.StandardError, _error, true));
			_running = Task.Run(() =>
			{
				// The readers finish at end of stream. WaitForExit then makes sure the exit code
				// is available.
				Task.WaitAll(readOut, readErr);
				_process.WaitForExit();
				ExitCode = _process.ExitCode;
				// ErrorOutput here already goes through ErrorOutputSanitizer when one is set.
				if (ExitCode != 0 && AuthenticationFailedAction != null && AuthenticationFailedPattern.IsMatch(ErrorOutput))
					AuthenticationFailedAction(_workingDir, RemoteInfo);
				Complete();
			});
		}

		/// <summary>
		/// Environment names are case-insensitive on Windows, but StringDictionary lower-cases its keys: where no
		/// variable of that name exists yet, the upper-case spelling is set beside the given one.
		/// </summary>
		private static void SetEnvironment(ProcessStartInfo psi, string key, string value)
		{
			// Reuses an existing variable whose name matches ignoring case, so setting PATH
			// updates an inherited Path instead of adding a second entry.
			var existing = psi.Environment.Keys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
			if (existing != null)
			{
				psi.Environment[existing] = value;
				return;
			}
			psi.Environment[key] = value;
			// Names are case-sensitive off Windows, so a lower-cased key such as git_askpass from
			// the StringDictionary is also set as GIT_ASKPASS.
			if (!OperatingSystem.IsWindows())
				psi.Environment[key.ToUpperInvariant()] = value;
		}

		private void Pump(StreamReader reader, StringBuilder target, bool isError)
		{
			var buffer = new char[4096];
			int read;
			// Reads up to 4096 chars at a time until Read returns 0 at end of stream.
			while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
			{
				lock (_lock) target.Append(buffer, 0, read);
				// The events only say that new text arrived; listeners fetch it with NewOutput or
				// NewErrorOutput. They are raised on the reader's worker thread, outside the lock.
				if (ReturnProgressiveOutput)
					(isError ? ErrorOutputReceived : OutputReceived)?.Invoke(this, EventArgs.Empty);
			}
		}

		private void CopyOutputToFile()
		{
			// AppendPipedOutput adds to an existing file; otherwise the file is created or
			// overwritten.
			using (var file = new FileStream(_destFilename, AppendPipedOutput ? FileMode.Append : FileMode.Create, FileAccess.Write))
			{
				_process.StandardOutput.BaseStream.CopyTo(file);
			}
		}

		private void Complete()
		{
			// Finished is set before the temp files are disposed and Completed is raised, so
			// handlers already see a final Success.
			Finished = true;
			if (TempFiles != null)
			{
				foreach (var tempFile in TempFiles)
					tempFile.Dispose();
			}
			Completed?.Invoke(this, EventArgs.Empty);
		}

		public void Terminate(bool forceKill)
		{
			// Does nothing before a start or after completion.
			if (!isRunning())
				return;
			// Set before killing, so Success stays false even if the exit code turns out to be 0.
			WasTerminated = true;
			try
			{
				// Tries a graceful close first. Kill(true) also ends child processes and is used
				// when forced or when no main window takes the close. Errors, such as the process
				// exiting in the meantime, are ignored.
				if (forceKill || !_process.CloseMainWindow())
					_process.Kill(true);
			}
			catch (Exception)
			{
			}
		}

		public bool isRunning() => _process != null && !Finished;

		public string NewOutput()
		{
			lock (_lock)
			{
				// Returns the text appended since the last call and moves the mark; for example,
				// with a mark of 10 and 25 chars held, it returns chars 10 to 24.
				var text = _output.ToString(_outputRead, _output.Length - _outputRead);
				_outputRead = _output.Length;
				return text;
			}
		}

		public string NewErrorOutput()
		{
			lock (_lock)
			{
				var text = _error.ToString(_errorRead, _error.Length - _errorRead);
				_errorRead = _error.Length;
				return text;
			}
		}

		/// <summary>
		/// Arguments are joined into one command line as Windows parses it: an argument with spaces is quoted
		/// unless it already carries its own quotes.
		/// </summary>
		private static string Quote(string arg)
		{
			// An empty argument becomes a pair of quotes, so it still counts as an argument.
			if (arg.Length == 0)
				return "\"\"";
			// An argument that already holds a quote, or has no whitespace, passes unchanged; for
			// example, --author="A B" stays as it is.
			if (arg.Contains('"') || !arg.Any(char.IsWhiteSpace))
				return arg;
			// Trailing backslashes are doubled so the closing quote is not escaped: C:\My Dir\ has
			// one, giving "C:\My Dir\\".
			var trailing = arg.Length - arg.TrimEnd('\\').Length;
			return "\"" + arg + new string('\\', trailing) + "\"";
		}

		public override string ToString() => DisplayCommand;
	}

	/// <summary>
	/// Builds RepoProcess instances with user prompts not suppressed and raises
	/// ProcessCreatedEvent, with the caller's member name, before returning each one.
	/// </summary>
	[Export(typeof(IRepoProcessFactory))]
	public class RepoProcessFactory : IRepoProcessFactory
	{
		[ImportingConstructor]
		public RepoProcessFactory(IDispatcher dispatcher, ISshKeyManager sshKeyManager, INotificationsManager notificationsManager)
		{
			Dispatcher = dispatcher;
			SshKeyManager = sshKeyManager;
			NotificationsManager = notificationsManager;
		}

		public IDispatcher Dispatcher { get; }
		public ISshKeyManager SshKeyManager { get; }
		public INotificationsManager NotificationsManager { get; }

		public event EventHandler<RepoProcessCreatedEventArgs> ProcessCreatedEvent;

		/// <summary>
		/// The shorter overloads pass null files and/or a null environment; CallerMemberName fills
		/// callerContext with the calling method's name.
		/// </summary>
		public IRepoProcess CreateRepoProcess(string cmd, string workingDir, List<string> args, [CallerMemberName] string callerContext = null)
			=> CreateRepoProcess(cmd, workingDir, args, null, null, callerContext);

		public IRepoProcess CreateRepoProcess(string cmd, string workingDir, List<string> args, StringDictionary customEnvironment, [CallerMemberName] string callerContext = null)
			=> CreateRepoProcess(cmd, workingDir, args, null, customEnvironment, callerContext);

		public IRepoProcess CreateRepoProcess(string cmd, string workingDir, List<string> args, IEnumerable<string> files, StringDictionary customEnvironment, [CallerMemberName] string callerContext = null)
			=> Created(new RepoProcess(Dispatcher, SshKeyManager, NotificationsManager, cmd, workingDir, args, customEnvironment, false, files), callerContext);

		public IRepoProcess CreateFileOutputRepoProcess(string cmd, string workingDir, List<string> args, StringDictionary customEnvironment, string destfilename, [CallerMemberName] string callerContext = null)
			=> Created(new RepoProcess(Dispatcher, SshKeyManager, NotificationsManager, cmd, workingDir, args, customEnvironment, false, null, destfilename), callerContext);

		/// <summary>
		/// The context here is always the name CreateInvalidProcess.
		/// </summary>
		public IRepoProcess CreateInvalidProcess(string errorMsg) => Created(RepoProcess.Invalid(errorMsg), nameof(CreateInvalidProcess));

		private IRepoProcess Created(IRepoProcess process, string callerContext)
		{
			// Raised synchronously, before the caller gets the process, so a handler sees it
			// before it is launched.
			ProcessCreatedEvent?.Invoke(this, new RepoProcessCreatedEventArgs(process, callerContext));
			return process;
		}

		public void Dispose()
		{
		}
	}
}
