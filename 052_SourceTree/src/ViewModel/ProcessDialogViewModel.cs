/*
 * Runs a batch of repository processes in order on a worker thread and gathers their command lines
 * and output into one text. BeginProcess resets the counters and starts RunAll, which stops at the
 * first failure or cancel and then calls Completed through the dispatcher. Completed settles the
 * return code and lets the veto delegate override both whether the dialog stays open and the code.
 * It then hands the result to the process completion action, or finishes itself. Cancel sets a
 * flag that is checked before and after each process, and terminates the running process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Runs a list of processes one after another and shows their output. The first failure stops the
    /// run. On success the dialog finishes by itself unless the veto delegate keeps it open; after a
    /// failure it stays until closed. With a process completion action, that action hears the result
    /// and the dialog only finishes when it is closed.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<ProcessDialogViewModel, View.Dialogs.ProcessDialog>))]
    public class ProcessDialogViewModel : AbstractDialogViewModel
    {
        /// <summary>
        /// Returns true to override the default outcome; decision then says whether to keep the
        /// dialog open, and returncode replaces the result.
        /// </summary>
        public delegate bool VetoCloseDecisionDelegate(ProcessDialogViewModel mdl, out bool decision, out int returncode);

        private readonly IDispatcher _dispatcher;
        private readonly VetoCloseDecisionDelegate _vetoCloseDecision;
        private readonly Action<AbstractDialogViewModel, int> _processCompletionAction;
        private readonly StringBuilder _output = new StringBuilder();
        private string _summary;
        private bool _running;
        private bool _overallSuccess = true;
        private int _progressPercent;
        private int _successfulProcessCount;
        /// <summary>
        /// Number of non-null processes in the current batch; progress shows only when there is
        /// more than one.
        /// </summary>
        private int _processCount;
        /// <summary>
        /// Code passed to Finish when the user closes the dialog after a run.
        /// </summary>
        private int _returnCode;
        private IRepoProcess _lastProcess;
        private bool _cancelled;

        public ProcessDialogViewModel(Repository repository, IDispatcher dispatcher, Action<AbstractDialogViewModel, int> completionAction,
            VetoCloseDecisionDelegate vetoCloseDecisionDelegate, Action<AbstractDialogViewModel, int> processCompletionAction)
            : base(completionAction)
        {
            Repository = repository;
            _dispatcher = dispatcher;
            _vetoCloseDecision = vetoCloseDecisionDelegate;
            _processCompletionAction = processCompletionAction;
            // Close is available only after the run ends, and Cancel only during it.
            CloseCommand = new RelayCommand(p => Finish(_returnCode), p => !Running);
            CancelCommand = new RelayCommand(p => Cancel(), p => Running);
        }

        public Repository Repository { get; }

        public string Summary
        {
            get => _summary;
            private set => SetProperty(ref _summary, value);
        }

        public string Output => _output.ToString();

        public bool Running
        {
            get => _running;
            private set => SetProperty(ref _running, value);
        }

        public bool OverallSuccess
        {
            get => _overallSuccess;
            private set => SetProperty(ref _overallSuccess, value);
        }

        public int ProgressPercent
        {
            get => _progressPercent;
            private set => SetProperty(ref _progressPercent, value);
        }

        public bool ShowProgress => _processCount > 1;

        public int SuccessfulProcessCount
        {
            get => _successfulProcessCount;
            private set => SetProperty(ref _successfulProcessCount, value);
        }

        public IRepoProcess LastProcess
        {
            get => _lastProcess;
            private set => SetProperty(ref _lastProcess, value);
        }

        public ICommand CloseCommand { get; }

        public ICommand CancelCommand { get; }

        public void BeginProcess(IRepoProcess process, string summary)
        {
            // A null process becomes an empty batch, which completes at once with ReturnCodeOk.
            BeginProcess(process == null ? new List<IRepoProcess>() : new List<IRepoProcess> { process }, summary);
        }

        public void BeginProcess(IEnumerable<IRepoProcess> processes, string summary)
        {
            // Null entries are dropped before counting, so progress uses only the processes that
            // will run.
            var list = (processes ?? Enumerable.Empty<IRepoProcess>()).Where(p => p != null).ToList();
            Summary = summary;
            _processCount = list.Count;
            OnPropertyChanged(nameof(ShowProgress));
            SuccessfulProcessCount = 0;
            ProgressPercent = 0;
            OverallSuccess = true;
            Running = true;
            // The batch runs on a worker thread and this method returns at once.
            Task.Run(() => RunAll(list));
        }

        private void RunAll(List<IRepoProcess> processes)
        {
            int returnCode = ReturnCodeOk;
            foreach (var process in processes)
            {
                // A cancel between processes stops before the next one starts.
                if (_cancelled)
                {
                    returnCode = ReturnCodeCancel;
                    break;
                }

                LastProcess = process;
                Append(process.DisplayCommand);
                bool ok;
                try
                {
                    // An exception counts as a failure, and its message goes to the output.
                    ok = process.Run(ProcessPriorityClass.Normal);
                }
                catch (Exception ex)
                {
                    Append(ex.Message);
                    ok = false;
                }

                Append(process.Output);
                Append(process.ErrorOutput);
                if (!ok || _cancelled)
                {
                    // A failure reporting exit code 0 is returned as 1; a cancel seen after the
                    // process returns ReturnCodeCancel instead of the exit code.
                    returnCode = _cancelled ? ReturnCodeCancel : (process.ExitCode != 0 ? process.ExitCode : 1);
                    break;
                }

                SuccessfulProcessCount++;
                // Integer percent of the whole batch; for example, 2 of 3 done gives 200 / 3 = 66.
                ProgressPercent = SuccessfulProcessCount * 100 / processes.Count;
            }

            // Completion runs through the dispatcher when one was given, and directly otherwise.
            Invoke(() => Completed(returnCode));
        }

        private void Completed(int returnCode)
        {
            // By default, only an OK result lets the dialog finish by itself.
            bool keepOpen = returnCode != ReturnCodeOk;
            if (_vetoCloseDecision != null && _vetoCloseDecision(this, out bool decision, out int vetoCode))
            {
                keepOpen = decision;
                returnCode = vetoCode;
            }

            _returnCode = returnCode;
            // A cancel still counts as overall success, so only failures show as failed.
            OverallSuccess = returnCode == ReturnCodeOk || returnCode == ReturnCodeCancel;
            Running = false;
            // The requery enables Close and disables Cancel now that Running is false.
            CommandManager.InvalidateRequerySuggested();

            // With a process completion action the dialog does not finish itself; the action gets
            // the code, and Finish waits for Close.
            if (_processCompletionAction != null)
                _processCompletionAction(this, returnCode);
            else if (!keepOpen)
                Finish(returnCode);
        }

        private void Cancel()
        {
            _cancelled = true;
            var process = LastProcess;
            // Only a process still running is terminated; the worker then sees _cancelled after
            // Run returns.
            if (process != null && !process.Finished)
                process.Terminate(false);
        }

        private void Append(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            // Appends come from the worker thread, and the lock makes them run one at a time.
            lock (_output)
            {
                // Trailing whitespace and line ends are trimmed, then one line end is added.
                _output.AppendLine(text.TrimEnd());
            }
            OnPropertyChanged(nameof(Output));
        }

        private void Invoke(Action action)
        {
            if (_dispatcher != null)
                _dispatcher.Invoke(action);
            else
                action();
        }
    }
}
