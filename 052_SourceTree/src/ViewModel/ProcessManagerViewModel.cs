/*
 * Keeps a newest-first list of the processes the repository process factory reports, with one
 * entry per creation event, and lets the user open the selected one's command and output in an
 * editor. The constructor subscribes to the factory's creation event and Dispose unsubscribes, so
 * an instance that is not disposed stays subscribed to the factory. Each entry listens for its
 * process's completion to refresh the state text shown for it. Whether the open command is
 * available follows SelectedProcess.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using ReactiveUI;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Lists the processes the program has started (as the process factory announces them); the
    /// output of the selected one can be opened in a text editor.
    /// </summary>
    public class ProcessManagerViewModel : ReactiveObject, IDisposable
    {
        private readonly IRepoProcessFactory _processFactory;
        private readonly IDispatcher _dispatcher;
        private ProcessEntry _selectedProcess;

        public ProcessManagerViewModel(IRepoProcessFactory processFactory, IDispatcher dispatcher)
        {
            _processFactory = processFactory;
            _dispatcher = dispatcher;
            // A null factory is accepted; the list then receives no entries from creation events.
            if (_processFactory != null)
                _processFactory.ProcessCreatedEvent += OnProcessCreated;
            // The observable emits true only while an entry is selected, so the command is
            // disabled with nothing selected; OpenOutput still returns early for an entry whose
            // process is null.
            ViewLogOutput = ReactiveCommand.Create(OpenOutput, this.WhenAnyValue(vm => vm.SelectedProcess).Select(p => p != null));
        }

        public ObservableCollection<ProcessEntry> Processes { get; } = new ObservableCollection<ProcessEntry>();

        public ProcessEntry SelectedProcess
        {
            get => _selectedProcess;
            set => this.RaiseAndSetIfChanged(ref _selectedProcess, value);
        }

        public ReactiveCommand<Unit, Unit> ViewLogOutput { get; }

        public void Dispose()
        {
            if (_processFactory != null)
                _processFactory.ProcessCreatedEvent -= OnProcessCreated;
        }

        private void OnProcessCreated(object sender, RepoProcessCreatedEventArgs e)
        {
            var entry = new ProcessEntry(e.RepoProcess, e.CallerContext);
            // With a dispatcher the insert runs through its Invoke; without one it runs on
            // whatever thread raised the creation event.
            if (_dispatcher != null)
                _dispatcher.Invoke(() => Processes.Insert(0, entry));
            else
                Processes.Insert(0, entry);
        }

        private void OpenOutput()
        {
            var process = SelectedProcess?.Process;
            if (process == null)
                return;
            // The "N" format writes the GUID as 32 hex digits without hyphens, so each call writes
            // a new file in the temp folder rather than overwriting an earlier one.
            var file = Path.Combine(Path.GetTempPath(), $"sourcetree-process-{Guid.NewGuid():N}.log");
            // The file holds the display command, then the standard output, then the error output,
            // separated by line breaks.
            File.WriteAllText(file, $"{process.DisplayCommand}{Environment.NewLine}{process.Output}{Environment.NewLine}{process.ErrorOutput}");
            WindowsOSHelper.EditFile(file);
        }

        public class ProcessEntry : ReactiveObject
        {
            public ProcessEntry(IRepoProcess process, string callerContext)
            {
                Process = process;
                CallerContext = callerContext;
                // Started records when the entry was built, which is when the creation event was
                // handled, not a time read from the process.
                Started = DateTime.Now;
                if (process != null)
                    process.Completed += (s, e) => this.RaisePropertyChanged(nameof(State));
            }

            public IRepoProcess Process { get; }
            public string CallerContext { get; }
            public DateTime Started { get; }
            public string Command => Process?.DisplayCommand;
            /// <summary>
            /// A null process gives an empty string, an unfinished one "Running", a successful one
            /// "Succeeded", and a failed one its exit code, for example exit code 128 gives "Failed
            /// (128)".
            /// </summary>
            public string State => Process == null ? string.Empty : !Process.Finished ? "Running" : Process.Success ? "Succeeded" : $"Failed ({Process.ExitCode})";
        }
    }
}
