/*
 * Runs a read-only Git benchmark on a repository in the background while showing its progress,
 * then lets the user save the result as a JSON file. The constructor starts the benchmark on the
 * thread pool right away, and progress reports update the bound Progress and CurrentOperation
 * properties. When the benchmark produces its result, the save prompt and file write run on the UI
 * thread. After that the subscription is disposed and the dialog finishes with the OK code. Cancel
 * disposes the same subscription and finishes with the cancel code.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Newtonsoft.Json;

using SourceTree.Accounts;
using SourceTree.Api.Benchmark;
using SourceTree.Api.Benchmark.Models;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Utils;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.ChangeSets;
using SourceTree.ViewModel.Utils;

using SourceTree.Configuration;
using SourceTree.Notifications;
using SourceTree.Utils;

using Settings = SourceTree.Properties.Settings;

namespace SourceTree.ViewModel.Git
{
    [TypeConverter(typeof(ViewModelToViewConverter<GitBenchmarkViewModel, SourceTree.View.Dialogs.GitBenchmarkDialog>))]
    public class GitBenchmarkViewModel : AbstractContainerBuildingDialogViewModel
    {
        private readonly Model.Repository _repo;
        private readonly Action<AbstractDialogViewModel, int> _completionAction;

        /// <summary>
        /// Subscription to the running benchmark. It is assigned only after Subscribe returns, and
        /// both Cancel and BenchmarkFinished dispose it to end the run.
        /// </summary>
        private IDisposable _benchmarkSub;

        private ICommand _cancelCommand;
        private string _currentOperation = "";
        private int _progress = 0;

        public GitBenchmarkViewModel
            (
            Model.Repository repo,
            Action<AbstractDialogViewModel, int> completionAction,

            ICustomActionsManager customActionsManager,
            ISchedulerManager schedulerManager,
            IRepositoryManager repositoryManager,
            ITraceManager traceManager,
            IDispatcher sourceTreeDispatcher,
            IAccountManager accountManager,
            IFailureHandler failureHandler,
            IDvcsManager dvcsManager,
            IRepositoryMonitorManager repositoryMonitorManager,
            IFileListViewManager fileListViewManager,
            IFileListContainerViewManager fileListContainerViewManager,
            IDiffViewManager diffViewManager,
            IConfigurationManager configurationManager,
            IProcessDialogViewManager processDialogViewManager,
            IChangeSetViewManager changeSetViewManager,
            INotificationsManager notificationsManager
            ) : base(repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changeSetViewManager, notificationsManager)
        {
            _repo = repo;
            _completionAction = completionAction;

            // Fire-and-forget, so the dialog is returned to its caller while the benchmark is
            // still running.
            Task.Run(StartBenchmark);
        }

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(p => Cancel()));

        public string CurrentOperation
        {
            get => _currentOperation;
            private set => SetProperty(ref _currentOperation, value);
        }

        public int Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public void Cancel()
        {
            // The null check covers a cancel that arrives before StartBenchmark has stored the
            // subscription.
            _benchmarkSub?.Dispose();
            Finish(ReturnCodeCancel);
        }

        private void StartBenchmark()
        {
            Api.Benchmark.GitBenchmark bm = new Api.Benchmark.GitBenchmark(_repo);

            // The Progress<T> is built inside the Task.Run callback, so it captures that thread's
            // synchronization context, not the UI's.
            var progress = new Progress<BenchmarkProgress>(p =>
            {
                Progress = p.Progress;
                CurrentOperation = p.Text;
            });

            // Each emitted result goes to BenchmarkFinished, which also ends the dialog.
            _benchmarkSub = bm.RunReadOnlyBenchmark(progress)
                              .Subscribe(result => BenchmarkFinished(result));
        }

        private void BenchmarkFinished(Api.Benchmark.Models.RepoReadBenchmarkResult result)
        {
            // Invoke blocks until the save prompt and any file write finish, so the dispose and
            // Finish below run only after saving is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string saveFile = WindowsOSHelper.BrowseToSaveFile("Save Benchmark File", path, ".json", "JSON files|*.json;", true);

                // If the user cancels the save prompt, nothing is written, but the dialog still
                // finishes with ReturnCodeOk.
                if (!string.IsNullOrEmpty(saveFile))
                {
                    result.SourceTreeVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    result.GitVersion = _repo.Handler.GetVersionNumber();
                    // A GitWhichOne setting of 0 is recorded as not the system Git, and any other
                    // value as the system Git.
                    result.IsSystemGit = Settings.Default.GitWhichOne != 0;

                    // File.CreateText overwrites a file that already exists at the chosen path.
                    using (StreamWriter fo = File.CreateText(saveFile))
                    {
                        JsonSerializer s = JsonSerializer.Create(new JsonSerializerSettings { Formatting = Formatting.Indented });
                        s.Serialize(fo, result);
                    }
                }
            });

            _benchmarkSub.Dispose();
            Finish(ReturnCodeOk);
        }
    }
}
