/*
 * Drives an onboarding step that lets the user pick version-control tools, downloads each chosen
 * tool and its missing extensions through the download manager, extracts each archive with an
 * external process, and then applies optional line-ending and global-ignore settings. Progress,
 * failure and success events from the download manager feed handlers that move entries between the
 * active and failed maps, advance a shared percentage and update the status text. Each queued
 * archive counts as two tasks, download and extraction. That percentage, together with
 * InstallToolRequirement and the running flag, decides NextButtonEnabled. Finish either starts the
 * installs, offers a retry when they are incomplete, or configures the tools and completes the
 * stage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Configuration;
using SourceTree.Download;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model.Dvcss;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.UI.Model;
using SourceTree.UI.View.Welcome;
using SourceTree.Utils;
using SourceTree.ViewModel.Utils;
using SourceTree.Web;
using WeeGems.Require;

namespace SourceTree.UI.ViewModel.Welcome
{
    [Export(typeof (IStage))]
    [TypeConverter(typeof (ViewModelToViewConverter<InstallToolsStageViewModel, InstallToolsStagePanel>))]
    public class InstallToolsStageViewModel : AbstractStage
    {
        /// <summary>
        /// Installs still in progress, keyed by the Guid that QueueDownload returned. Download
        /// events look up their installable by that key, and an entry is removed once its download
        /// fails or its extraction finishes.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IInstallable> activeInstalls = new ConcurrentDictionary<Guid, IInstallable>();
        /// <summary>
        /// Installs whose download or extraction failed. If this map is not empty when the last
        /// active install ends, FinishSuccessfulDownloadAsync resets progress instead of reporting
        /// completion.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IInstallable> failedInstalls = new ConcurrentDictionary<Guid, IInstallable>();
        /// <summary>
        /// Backs PercentInstalled. It grows with streamed download progress and with each completed
        /// task, and is set back to 0 on error.
        /// </summary>
        private double _percentDownloaded;
        /// <summary>
        /// Set by StartInstallations and cleared by ResetInstallProgressOnError, so Finish starts
        /// the installs again only when none were started or after a failure.
        /// </summary>
        private bool _didStartInstall = false;

        private ObservableAsPropertyHelper<bool>
            _nextButtonEnabled,
            _installSuccessful;

        private string _statusText;
        private bool configureLineEndings = true;
        private bool _configureGlobalIgnore = false;
        private bool _inInstallationProgress;
        /// <summary>
        /// Source of the install choices, with one item per DVCS whose RepoType is not None.
        /// InstallOptions is its bound read-only view.
        /// </summary>
        internal SourceList<DVCSInstallItem> _installOptions = new SourceList<DVCSInstallItem> ();
        private ObservableAsPropertyHelper<bool> _installToolRequirement;


        [ImportingConstructor]
        public InstallToolsStageViewModel (INotificationsManager notificationsManager, IConfigurationManager configurationManager, IDownloadManager downloadManager,
                                           IDvcsManager dvcsManager, IDispatcher dispatcher, IWebManager webManager, IRepoProcessFactory repoProcessFactory)
            : base (notificationsManager, configurationManager)
        {
            Require.ArgumentNotNull (() => downloadManager);
            Require.ArgumentNotNull (() => dvcsManager);
            Require.ArgumentNotNull (() => dispatcher);
            Require.ArgumentNotNull (() => webManager);
            Require.ArgumentNotNull (() => repoProcessFactory);

            DownloadManager = downloadManager;
            DvcsManager = dvcsManager;
            Dispatcher = dispatcher;
            WebManager = webManager;
            RepoProcessFactory = repoProcessFactory;

            StatusText = Messages.DownloadingTitle;

            // Each download manager event is wrapped as an observable, and the handler is attached
            // when it is subscribed below.
            var downloadPercentageChangedEvent = Observable
                .FromEventPattern<EventHandler<DownloadChangedEventArgs>, DownloadChangedEventArgs> (
                    h => DownloadManager.DownloadPercentageChangedEvent += h,
                    h => DownloadManager.DownloadPercentageChangedEvent -= h);

            var downloadFailedEvent = Observable
                .FromEventPattern<EventHandler<DownloadChangedEventArgs>, DownloadChangedEventArgs> (
                    h => DownloadManager.DownloadFailedEvent += h,
                    h => DownloadManager.DownloadFailedEvent -= h);

            var downloadSuccessEvent = Observable
                .FromEventPattern<EventHandler<DownloadChangedEventArgs>, DownloadChangedEventArgs> (
                    h => DownloadManager.DownloadSucceededEvent += h,
                    h => DownloadManager.DownloadSucceededEvent -= h);

            downloadPercentageChangedEvent
                .Select (ep => ep.EventArgs.Key)
                .Subscribe (downloadKey => UpdateDownloadPercent (downloadKey));

            downloadFailedEvent
                .Select (ep => ep.EventArgs)
                .Subscribe (faildArgs => ReportDownloadFailed (faildArgs.Key, faildArgs.Message));

            // The success handler is async, so Subscribe does not wait for it.
            // ConfigureAwait(true) resumes on the captured context, so property changes after
            // extraction happen there.
            downloadSuccessEvent
                .Select (ep => ep.EventArgs.Key)
                .Subscribe (async downloadKey => {
                    await this.FinishSuccessfulDownloadAsync (downloadKey).ConfigureAwait (true);
                });

            _installOptions.AddRange (DvcsManager.Dvcses.Where (d => d.RepoType != SourceTree.Model.RepoType.None)
                .Select (d => new DVCSInstallItem (d)));

            // Bind keeps installOptions in step with _installOptions, and the empty Subscribe is
            // what makes the binding run.
            _installOptions.Connect ()
                .Bind (out var installOptions)
                .Subscribe ();


            InstallOptions = installOptions;

            // True when any tool is installed, picked for install, or cannot be downloaded.
            // AutoRefresh re-runs the check whenever an item's ShouldInstall or IsInstalled
            // changes, not only when the list changes.
            _installToolRequirement =
                _installOptions.Connect ()
                    .AutoRefresh (vm => vm.ShouldInstall)
                    .AutoRefresh (vm => vm.IsInstalled)
                    .Select (_ => InstallOptions.Any (item => item.IsInstalled || item.ShouldInstall || !item.DownloadIsEnabled))
                    .ToProperty (this, nameof (InstallToolRequirement));

            // Next is allowed once the requirement holds and either no install is running or
            // progress has reached 100. For example, with the requirement true and an install
            // running, 75 percent gives false and 100 percent gives true.
            _nextButtonEnabled =
                this.WhenAnyValue(
                        vm => vm.InstallToolRequirement, vm => vm.InInstallationProgress, vm => vm.PercentInstalled,
                        (installRequirement, isInstalling, installProgress) => installRequirement && ( !isInstalling || installProgress >= 100 ))
                    .ToProperty (this, nameof (NextButtonEnabled));

            // Success means full progress with Next enabled, so this stays false below 100 percent
            // even when Next is allowed because nothing is installing.
            _installSuccessful =
                this.WhenAnyValue (vm => vm.PercentInstalled, vm => vm.NextButtonEnabled)
                    .Select (installAndNextEnabled => installAndNextEnabled.Item1 >= 100 && installAndNextEnabled.Item2)
                    .ToProperty (this, vm => vm.InstallSuccessful);
        }

        /// <summary>
        /// Two per queued archive, one for the download and one for the extraction.
        /// PerTaskPercentage divides 100 by this count.
        /// </summary>
        public int InstallationTaskCount { get; private set; }
        public int InstallationTaskCompletedCount { get; private set; }
        public double PercentInstalled
        {
            get => _percentDownloaded;
            set => this.RaiseAndSetIfChanged (ref _percentDownloaded, value);
        }

        public ConcurrentDictionary<Guid, IInstallable> ActiveInstalls => activeInstalls;
        public ConcurrentDictionary<Guid, IInstallable> FailedInstalls => failedInstalls;

        public override bool NextButtonEnabled => _nextButtonEnabled.Value;

        public bool InstallSuccessful => _installSuccessful.Value;

        public string StatusText
        {
            get => _statusText;
            set => this.RaiseAndSetIfChanged (ref _statusText, value);
        }

        public bool ConfigureLineEndings
        {
            get => configureLineEndings;
            set => this.RaiseAndSetIfChanged (ref configureLineEndings, value);
        }

        public bool ConfigureGlobalIgnoreOption
        {
            get => _configureGlobalIgnore;
            set => this.RaiseAndSetIfChanged (ref _configureGlobalIgnore, value);
        }

        public bool InInstallationProgress
        {
            get => _inInstallationProgress;
            private set => this.RaiseAndSetIfChanged (ref _inInstallationProgress, value);
        }

        public bool InstallToolRequirement => _installToolRequirement.Value;

        public ReadOnlyObservableCollection<DVCSInstallItem> InstallOptions { get; }
        public override int OrderIndex => 5000;
        public override string Title => Labels.OnboardingInstallToolsStageTitle;

        /// <summary>
        /// With no install started and any tool picked, this starts the installs. Otherwise, when
        /// nothing is installed yet but archives remain active, it lists their paths and asks
        /// whether to retry. In every other case it configures the tools and completes
        /// successfully.
        /// </summary>
        public override void Finish()
        {
            if ( !_didStartInstall && InstallOptions.Any (d => d.ShouldInstall) )
            {
                StartInstallations();
            }
            else if ( !InstallOptions.Any (d => d.IsInstalled) && activeInstalls.Count != 0 )
            {
                var strBuilder = new StringBuilder();

                foreach (var nextItem in activeInstalls)
                {
                    strBuilder.AppendLine (nextItem.Value.PortableArchivePath);
                }

                // Only the Retry button yields a true value. Any other result completes the stage
                // as unsuccessful.
                var retryInstalls = NotificationsManager.ShowErrorDialog<bool> (Messages.ExtractFileFailedTitle,
                    String.Format (Messages.ExtractFileFailedMsg, strBuilder, "One or more of your downloads or extractions isn't complete or failed." +
                                                                               "You cannot continue without these packages." +
                                                                               "Would you like to retry these operations?"),
                    new Tuple<string, Func<bool>> (Labels.Retry, () => true));

                if ( retryInstalls.IsSome && retryInstalls.Value )
                {
                    StartInstallations();
                }
                else
                {
                    Complete (false);
                }
            }
            else
            {
                _ConfigureVCS();
                Complete (true);
            }
        }

        /// <summary>
        /// Applies the chosen settings to each available DVCS that has a handler, logging and
        /// skipping any without one. The configuration is saved once, after the loop.
        /// </summary>
        private void _ConfigureVCS()
        {
            foreach (IDvcs dvcs in DvcsManager.Dvcses)
            {
                if ( !dvcs.IsAvailable )
                {
                    continue;
                }

                var handler = dvcs.GetHandler();

                if ( handler == null )
                {
                    Logger.LogError ("Handler unavailable for DVCS [{0}]", dvcs.Name);

                    continue;
                }

                if ( ConfigureLineEndings )
                {
                    handler.SetupLineEndingHandling ("true");
                }

                // The default global ignore is set only when the handler reports no ignore file,
                // so an existing one is kept.
                if ( ConfigureGlobalIgnoreOption && string.IsNullOrWhiteSpace (handler.GetGlobalIgnoreFile()) )
                {
                    handler.ConfigureDefaultGlobalIgnore();
                }
            }
            ConfigurationManager.SaveSettings();
        }

        /// <summary>
        /// Resets both maps, the flags and the counters before queuing, so a retry starts counting
        /// from zero.
        /// </summary>
        private void StartInstallations()
        {
            failedInstalls.Clear();
            activeInstalls.Clear();
            _didStartInstall = true;
            InInstallationProgress = true;
            InstallationTaskCount = 0;
            InstallationTaskCompletedCount = 0;

            foreach (var install in InstallOptions.Where (d => d.ShouldInstall))
            {
                var dvcs = install.Dvcs;
                // The Guid returned here is the key that later progress, failure and success
                // events carry.
                Guid key = DownloadManager.QueueDownload (dvcs.GetDownloadUrl(), dvcs.PortableArchivePath);
                activeInstalls.TryAdd (key, dvcs);
                // Adds two tasks, download then extraction. For example, one tool with one missing
                // extension gives 4 tasks of 25 percent each.
                InstallationTaskCount += 2;

                if ( dvcs.DvcsExtensions != null )
                {
                    foreach (IDvcsExtension extension in dvcs.DvcsExtensions)
                    {
                        // Extensions already installed for this DVCS are not queued and add no
                        // tasks.
                        if ( extension.IsInstalled (dvcs) )
                        {
                            continue;
                        }

                        var extensionKey = DownloadManager.QueueDownload (extension.GetDownloadUrl(), extension.PortableArchivePath);
                        extension.SetParent (dvcs);
                        activeInstalls.TryAdd (extensionKey, extension);
                        InstallationTaskCount += 2;
                    }
                }
            }

            // With nothing queued, no download event will arrive. Progress therefore jumps to 100
            // here, which lets NextButtonEnabled turn true even though InInstallationProgress is
            // set.
            if ( ActiveInstalls.Count == 0 )
            {
                PercentInstalled = 100;
            }
        }

        /// <summary>
        /// Runs when a download succeeds. It counts the download task, extracts the archive, counts
        /// the extraction task whether or not it worked, marks the installable done and removes it
        /// from activeInstalls.
        /// </summary>
        private async Task FinishSuccessfulDownloadAsync (Guid downloadGuid)
        {
            // Events that arrive after a reset, or before any install started, are ignored.
            if ( !InInstallationProgress )
            {
                return;
            }

            if ( !activeInstalls.TryGetValue (downloadGuid, out var targetInstallable) )
            {
                Logger.LogError ("Unable to get active install [{0}]", downloadGuid);
                return;
            }
            StatusText = string.Format (Messages.OnboardingToolDownloadCompleted, targetInstallable.Name);
            TaskCompleted();

            StatusText = string.Format (Messages.OnboardingToolExtractionRunning, targetInstallable.Name);
            var result = await Extract (targetInstallable.PortableArchivePath, targetInstallable.InstallationPath).ConfigureAwait(true);

            if (result)
            {
                StatusText = string.Format (Messages.OnboardingToolExtractionCompleted, targetInstallable.Name);
            }
            else
            {
                StatusText = string.Format (Messages.OnboardingToolExtractionFailed, targetInstallable.Name);
                failedInstalls.TryAdd (downloadGuid, targetInstallable);
            }
            TaskCompleted();

            targetInstallable.CompleteInstallation (false);

            if ( !activeInstalls.TryRemove (downloadGuid, out var removedDvcs) )
            {
                Logger.LogError ("Unable to remove active install [{0}]", downloadGuid);
            }

            // When the last active install ends with no failures, the stage is marked complete. If
            // any install failed, progress is reset so Finish can start again.
            if ( activeInstalls.Count == 0 && failedInstalls.IsEmpty )
            {
                PercentInstalled = 100;
                InInstallationProgress = false;
                StatusText = Messages.OnboardingToolInstallationCompleted;
            }
            else if ( activeInstalls.Count == 0 )
            {
                ResetInstallProgressOnError();
            }
        }

        /// <summary>
        /// Adds one completed task and sets progress to 100 once all tasks are done. Otherwise it
        /// adds one task's share only while progress is below that share times the completed count.
        /// With 4 tasks and progress at 20, the first completion gives 45; at 25 or more, it adds
        /// nothing.
        /// </summary>
        private void TaskCompleted()
        {
            InstallationTaskCompletedCount += 1;

            if ( InstallationTaskCompletedCount >= InstallationTaskCount )
            {
                PercentInstalled = 100;
                return;
            }

            if ( PercentInstalled < ( PerTaskPercentage() * InstallationTaskCompletedCount ) )
            {
                PercentInstalled += PerTaskPercentage();
            }
        }

        /// <summary>
        /// Uses floating division, so 3 tasks give about 33.33 percent each.
        /// </summary>
        private double PerTaskPercentage() { return 100.0 / InstallationTaskCount; }

        /// <summary>
        /// Converts a download's change since its last recorded percent into a share of one task.
        /// With 4 tasks (25 each), moving from 0 to 3 percent gives 0.75 and is skipped. Because
        /// the recorded value stays at 0, reaching 4 percent gives 1.0, which is added and
        /// recorded.
        /// </summary>
        private void UpdateDownloadPercent (Guid downloadKey)
        {
            var download = DownloadManager.GetActiveDownload (downloadKey);
            var percentageDifference = download.PercentageDownloaded - download.PreviousPercentageDownloaded;
            var download_percentage = ( (double) percentageDifference / 100.0 ) * PerTaskPercentage();

            if ( download_percentage < 1 )
            {
                return;
            }
            // The new percent is recorded only after a step worth at least one point, so small
            // changes keep accumulating instead of being dropped.
            download.PreviousPercentageDownloaded = download.PercentageDownloaded;
            PercentInstalled += download_percentage;
            StatusText = string.Format (Messages.OnboardingToolDownloading,
                activeInstalls[downloadKey].Name, download.PercentageDownloaded);
        }

        /// <summary>
        /// Moves the failed download from the active map to the failed map and shows an error. A
        /// key that is no longer active is only logged, with no dialog.
        /// </summary>
        private void ReportDownloadFailed (Guid downloadKey, string message)
        {
            if ( activeInstalls.TryRemove (downloadKey, out var d) )
            {
                failedInstalls.TryAdd (downloadKey, d);
            }
            else
            {
                Logger.LogError ("Unable to remove active install [{0}]", downloadKey);
                return;
            }
            string newMessage = message;

            // The message shown is cut to its first 200 characters. A null or empty message passes
            // through unchanged.
            if ( !String.IsNullOrEmpty (newMessage) && newMessage.Length > 200 )
            {
                newMessage = newMessage.Substring (0, 200);
            }

            NotificationsManager.ShowErrorDialog (Messages.OnboardingToolInstallationFailed,
                string.Format (Messages.OnboardingToolDownloadFailed, d.Name, d.GetDownloadUrl(), newMessage));
            Logger.LogDebug ("Unable to extract {0}", d.GetDownloadUrl(), message);

            // Progress is reset only once no install remains active.
            if ( activeInstalls.Count == 0 )
            {
                ResetInstallProgressOnError();
            }
        }

        /// <summary>
        /// Starts extraction on a separate task and returns that task without waiting for it.
        /// </summary>
        private Task<bool> Extract (string source, string destination)
        {
            var binPath = FileHelper.CombinePath (InstallationHelper.ToolsDirectory, "7z.exe");
            var args = new List<string>();
            // x extracts with folder structure, -o sets the output folder to the installation
            // path, and -y answers yes to every prompt so the run does not wait for input.
            args.Add ("x");
            args.Add (String.Format ("-o{0}", destination));
            args.Add ("-y");
            args.Add (source);

            // The working directory is the parent of the destination, and an empty
            // StringDictionary is passed.
            var process = RepoProcessFactory.CreateRepoProcess (binPath, FileHelper.GetDirectoryName (destination), args,
                new StringDictionary(), "Extract");

            var extractProcess = Task.Factory.StartNew<bool> (() => {
                process.Run (ProcessPriorityClass.Normal);

                // Failures are reported from inside the task, and ReportExtractionError moves
                // itself onto the dispatcher thread.
                if ( !process.Success )
                {
                    ReportExtractionError (source, process.Output);
                }
                return process.Success;
            });

            return extractProcess;
        }

        /// <summary>
        /// When called off the dispatcher thread, this queues the same call on the dispatcher and
        /// returns. The reset and the dialog below therefore always run on that thread.
        /// </summary>
        private void ReportExtractionError (string extractLocation, string message)
        {
            if ( Thread.CurrentThread != Dispatcher.Thread )
            {
                Dispatcher.InvokeAsync (() => ReportExtractionError (extractLocation, message));
                return;
            }

            ResetInstallProgressOnError();
            string new_message = message;

            // Keeps at most the first 200 characters of the process output for the dialog.
            if ( new_message.Length > 200 )
            {
                new_message = new_message.Substring (0, 200);
            }

            NotificationsManager.ShowErrorDialog (Messages.OnboardingToolInstallationFailed,
                string.Format (Messages.OnboardingToolExtractionFailed, extractLocation, new_message));

            Logger.LogDebug ("Unable to extract {0}", extractLocation, message);

            if ( activeInstalls.Count == 0 )
            {
                ResetInstallProgressOnError();
            }
        }

        /// <summary>
        /// Clears the started flag so the next Finish starts again, stops the running state, and
        /// zeroes the task count and progress. The completed count is zeroed by StartInstallations.
        /// </summary>
        private void ResetInstallProgressOnError()
        {
            _didStartInstall = false;
            InInstallationProgress = false;
            InstallationTaskCount = 0;
            PercentInstalled = 0;
        }

        /// <summary>
        /// Marks the stage busy and initialises every install option in parallel, running at most
        /// one per processor at a time. The returned task ends when all InitAsync calls have
        /// finished.
        /// </summary>
        public override Task Activated()
        {
            InProgress = true;

            return Parallel.ForEachAsync (_installOptions.Items, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, async (dvcs, ct) => await dvcs.InitAsync());
        }

        public IDownloadManager DownloadManager { get; }
        public IDvcsManager DvcsManager { get; }
        public IDispatcher Dispatcher { get; }
        public IWebManager WebManager { get; }
        public IRepoProcessFactory RepoProcessFactory { get; }

        private static readonly ILogger Logger = ApplicationLogging.GetLogger (typeof (InstallToolsStageViewModel));
    }
}
