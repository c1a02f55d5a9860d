/*
 * Downloads one URL to a destination file with WebClient, shows percentage and kilobyte progress,
 * and can then unpack the file with 7z into an extract location. It closes by setting
 * DialogResult. Download first looks for a file with the same name in the installation's extras
 * directory and, if one is there, fetches it through a file URL instead. WebClient events may
 * arrive off the UI thread, so the progress and completion handlers re-post themselves through
 * Dispatcher before touching bound properties. A failure whose message contains 407 asks for new
 * proxy credentials and restarts Download. Any other failure shows an error and ends with false,
 * while extraction ends with its own success value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.Utils;
using SourceTree.Web;

namespace SourceTree.ViewModel
{
    internal class DownloadWindowViewModel : Notifier
    {
        private bool? _dialogResult;
        private string _title;
        private string _message;
        private string _progressDetails;
        private double _progressValue;
        private ICommand _cancelCommand;
        private string _url;
        private string _destFile;
        private string _extractLocation;
        /// <summary>
        /// Replaced on every download attempt; Cancel and the completion handler always act on the
        /// current instance.
        /// </summary>
        private WebClient _webClient;
        /// <summary>
        /// Set only once extraction starts; Cancel terminates it if it is still running.
        /// </summary>
        private IRepoProcess _extractFileProcess;

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        public string ProgressDetails
        {
            get { return _progressDetails; }
            set { SetProperty(ref _progressDetails, value); }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(p => Cancel())); }
        }

        public IInteractionsManager InteractionsManager { get; private set; }
        public IWebManager WebManager { get; private set; }
        public IDispatcher Dispatcher { get; private set; }
        public IRepoProcessFactory RepoProcessFactory { get; }
        public INotificationsManager NotificationsManager { get; }

        /// <summary>
        /// With startImmediately false the caller must call Download itself, and must do so before
        /// CancelCommand runs, since Cancel uses the WebClient that Download creates.
        /// </summary>
        public DownloadWindowViewModel(IInteractionsManager interactionsManager, IWebManager webManager, IDispatcher dispatcher, IRepoProcessFactory repoProcessFactory,
            INotificationsManager notificationsManager, string url, string dest, bool startImmediately = true, string extractLocation = null)
        {
            Require.ArgumentNotNull(() => interactionsManager);
            InteractionsManager = interactionsManager;

            Require.ArgumentNotNull(() => webManager);
            WebManager = webManager;

            Require.ArgumentNotNull(() => dispatcher);
            Dispatcher = dispatcher;

            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;

            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;

            Title = Messages.DownloadingTitle;
            Message = string.Format(Messages.DownloadingMsg, url);

            _url = url;
            _destFile = dest;
            _extractLocation = extractLocation;

            if (startImmediately)
                Download();
        }

        /// <summary>
        /// Also re-entered from the completion handler after new proxy credentials are supplied, so
        /// a retry again prefers the bundled copy.
        /// </summary>
        public void Download()
        {
            if (DownloadFromBundle()) return;

            DownloadFromWeb(_url);
        }

        private bool DownloadFromBundle()
        {
            // Only the last path segment counts: a URL whose path ends in /dl/tool.zip looks for
            // tool.zip directly in the extras directory. A malformed _url makes the Uri
            // constructor throw.
            var uri = new Uri(_url);
            var fileName = Path.GetFileName(uri.LocalPath);
            var bundlePath = Path.Combine(InstallationHelper.ExtrasDirectory, fileName);
            if (!FileHelper.FileExists(bundlePath))
                return false;

            var urlTemplate = @"file://{0}";
            // The bundled file goes through the same WebClient path as a network download, so
            // progress, completion and extraction behave the same.
            var newUrl = string.Format(urlTemplate, bundlePath);
            DownloadFromWeb(newUrl);

            return true;
        }

        private void DownloadFromWeb(string url)
        {
            _webClient = new WebClient();
            _webClient.Proxy = WebManager.GetCustomProxy();
            // Handlers are attached before the download starts, so no progress or completion event
            // is missed.
            _webClient.DownloadProgressChanged += ClientOnDownloadProgressChanged;
            _webClient.DownloadFileCompleted += ClientOnDownloadFileCompleted;
            _webClient.DownloadFileAsync(new Uri(url), _destFile);
        }

        private void Cancel()
        {
            // Handlers are detached before CancelAsync, so the completion event raised by the
            // cancellation does not reach the error or extract path.
            _webClient.DownloadProgressChanged -= ClientOnDownloadProgressChanged;
            _webClient.DownloadFileCompleted -= ClientOnDownloadFileCompleted;
            _webClient.CancelAsync();
            _webClient.Dispose();
            if (_extractFileProcess != null && _extractFileProcess.isRunning())
                _extractFileProcess.Terminate(false);
            DialogResult = false;
        }

        /// <summary>
        /// Async void because it is an event handler; when called off the UI thread it re-posts
        /// itself through Dispatcher and returns, doing the real work only on the dispatcher
        /// thread.
        /// </summary>
        private async void ClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.InvokeAsync(new Action(() => ClientOnDownloadFileCompleted(sender, asyncCompletedEventArgs)));
                return;
            }
            // Detached so that a retry, which builds a new client, leaves no handlers on this one.
            _webClient.DownloadProgressChanged -= ClientOnDownloadProgressChanged;
            _webClient.DownloadFileCompleted -= ClientOnDownloadFileCompleted;

            if (asyncCompletedEventArgs.Error != null)
            {
                // Proxy authentication failures are recognised only by the text 407 in the error
                // message.
                if (asyncCompletedEventArgs.Error.Message.Contains("407"))
                {
                    if (_webClient.Proxy != null)
                    {
                        // The fixed URI is used only to ask the proxy which server it would use,
                        // so that the Basic credentials stored for that server can be looked up.
                        var oldcred = _webClient.Proxy.Credentials == null ? null : _webClient.Proxy.Credentials.GetCredential(_webClient.Proxy.GetProxy(new Uri("http://www.google.com")), "Basic");
                        if (oldcred != null)
                            WebManager.MarkProxyCredentialsInvalid(oldcred);

                        var newcred = WebManager.GetProxyCredentials(true);
                        // A null result means no new credentials were given, and the failure falls
                        // through to the error report below.
                        if (newcred != null)
                        {
                            _webClient.Proxy.Credentials = newcred;
                            // Restarts from the beginning through Download, which creates a fresh
                            // WebClient for the new attempt.
                            Download();
                            return;
                        }
                    }
                }

                ReportDownloadError(_destFile, DebugTools.FullExceptionMessage(asyncCompletedEventArgs.Error));
                _webClient.Dispose();
                DialogResult = false;
                return;
            }

            if (_extractLocation != null)
            {
                // Awaiting keeps the dialog open during extraction; DialogResult becomes the
                // extraction's success value.
                DialogResult = await Extract();
            }
            else
            {
                DialogResult = true;
            }
        }

        private Task<bool> Extract()
        {
            return Extract(_destFile, _extractLocation);
        }

        private Task<bool> Extract(string source, string target)
        {
            Message = Messages.ExtractingFile;

            // Runs 7z with x (extract with full paths), -o for the output folder and -y to answer
            // yes to every prompt, such as overwrite questions.
            _extractFileProcess = RepoProcessFactory.CreateRepoProcess(
                cmd: FileHelper.CombinePath(InstallationHelper.ToolsDirectory, "7z.exe"),
                workingDir: FileHelper.GetDirectoryName(source),
                args: new List<string> {"x", $"-o{target}", "-y", source},
                customEnvironment: new StringDictionary(),
                callerContext: "Extract"
                );
            _extractFileProcess.OutputReceived += ExtractOnOutputReceived;

            // The process runs synchronously on a pool thread, and the TaskCompletionSource turns
            // its end into a task that Extract's caller can await.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            Task.Run((() =>
                {
                    _extractFileProcess.Run(ProcessPriorityClass.Normal);
                    // A run that Cancel terminated is not logged as a failure, but its Success
                    // value still becomes the result.
                    if (!_extractFileProcess.Success && !_extractFileProcess.WasTerminated)
                    {
                        Logger.LogDebug("Unable to extract {0}: {1}", source, $"Source={source}{Environment.NewLine}Target={target}{Environment.NewLine}{_extractFileProcess.Output}{Environment.NewLine}{_extractFileProcess.ErrorOutput}{Environment.NewLine}{_extractFileProcess.ExitCode}");
                    }
                    tcs.SetResult(_extractFileProcess.Success);
                }));

            return tcs.Task;
        }

        private void ReportDownloadError(string file, string msg)
        {
            // Marshals to the dispatcher thread because it shows a dialog; the message texts are
            // the extract-failure ones, filled with the destination file path.
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.InvokeAsync(new Action(() => ReportDownloadError(file, msg)));
                return;
            }

            var details = msg;
            NotificationsManager.ShowErrorDialog(Messages.ExtractFileFailedTitle, string.Format(Messages.ExtractFileFailedMsg, file), details);
            Logger.LogDebug("Unable to extract {0}: {1}", file, msg);
        }

        private void ExtractOnOutputReceived(object sender, EventArgs e)
        {
            // Output from senders that are not a RepoProcess is ignored.
            var process = sender as RepoProcess;
            if (process != null)
            {
                // Only the newest output line is shown, posted to the UI thread because output
                // arrives on the process's thread.
                var line = process.Output.LastLine(ignoreNewline: false);
                Dispatcher.InvokeAsync(new Action(() => UpdateProgressText(line)));
            }
        }

        private void UpdateProgressText(string txt)
        {
            this.ProgressDetails = txt;
        }

        private void ClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (Thread.CurrentThread != Dispatcher.Thread)
            {
                Dispatcher.InvokeAsync(new Action(() => ClientOnDownloadProgressChanged(sender, e)));
                return;
            }
            ProgressValue = e.ProgressPercentage;
            // Integer division truncates: 1,536,000 bytes received of 3,072,000 reads "1500 / 3000
            // KB".
            ProgressDetails = string.Format("{0} / {1} KB", e.BytesReceived / 1024, e.TotalBytesToReceive / 1024);
        }

        static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DownloadWindowViewModel));
    }
}
