/*
 * Checks a network-deployed application for a newer version and installs it, exposing progress,
 * status, version and size properties for a dialog to bind to. The check runs
 * `CheckForDetailedUpdate` on a background task and feeds the result through
 * `ProcessCheckForUpdateResult`, then raises `CheckForUpdateCompleted`. The update command starts
 * `UpdateAsync`, whose progress and completion events update the same properties. Both operations
 * set `IsOperationInProgress`, which disables the update command until they finish. Cancel,
 * failure and success each set `DialogResult` only if it is still unset; success then calls the
 * application root's Restart.
 */
using System;
using System.ComponentModel;
using System.Deployment.Application;
using System.Threading.Tasks;
using System.Windows.Input;
using SourceTree.Localisation;
using SourceTree.Notifications;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel
{
    public class CheckForUpdatesViewModel : Notifier
    {
        private Version _availableVersion;
        private ICommand _cancelCommand;
        private Version _currentVersion;
        private bool? _dialogResult;
        private bool _immediateProcessing;
        private bool _isCheckInProgress;
        private bool _isOperationInProgress;
        private bool _isUpdateAvailable;
        /// <summary>
        /// True only between `BeginUpdate` and `AdUpdateCompleted`; `Cancel` reads it to decide
        /// whether a running download must be cancelled.
        /// </summary>
        private bool _isUpdateInProgress;
        private bool _isUpToDate;
        private long _percentComplete;
        private string _statusSummary;
        private ICommand _updateCommand;
        private string _updateSize;

        /// <summary>
        /// Outside a network deployment `CurrentVersion` stays null and no check starts even when
        /// immediate is true; a later call to `CheckForUpdate` then just reports no update.
        /// </summary>
        public CheckForUpdatesViewModel(INotificationsManager notificationsManager, bool immediate = true)
        {
            Require.ArgumentNotNull(() => notificationsManager, null);

            NotificationsManager = notificationsManager;
            _immediateProcessing = immediate;

            if (ApplicationDeployment.IsNetworkDeployed)
            {
                var cd = ApplicationDeployment.CurrentDeployment;
                CurrentVersion = cd.CurrentVersion;

                if (immediate)
                {
                    CheckForUpdate();
                }
            }
        }

        /// <summary>
        /// Every writer checks `HasValue` first, so the first outcome (cancel, failure or success)
        /// wins and later completions leave it unchanged.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value, "DialogResult"); }
        }

        public long PercentComplete
        {
            get { return _percentComplete; }
            set { SetProperty(ref _percentComplete, value); }
        }

        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set { SetProperty(ref _isUpdateAvailable, value); }
        }

        public bool IsUpToDate
        {
            get { return _isUpToDate; }
            set { SetProperty(ref _isUpToDate, value); }
        }

        public bool IsOperationInProgress
        {
            get { return _isOperationInProgress; }
            set { SetProperty(ref _isOperationInProgress, value); }
        }

        public Version CurrentVersion
        {
            get { return _currentVersion; }
            set { SetProperty(ref _currentVersion, value); }
        }

        public Version AvailableVersion
        {
            get { return _availableVersion; }
            set { SetProperty(ref _availableVersion, value); }
        }

        public string StatusSummary
        {
            get { return _statusSummary; }
            set { SetProperty(ref _statusSummary, value); }
        }

        public ICommand CancelCommand
        {
            // Created on first access and reused, so every binding sees the same command instance.
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(p => Cancel())); }
        }

        public string UpdateSize
        {
            get { return _updateSize; }
            set { SetProperty(ref _updateSize, value); }
        }

        public ICommand UpdateCommand
        {
            get {
                // `CanExecute` is re-evaluated when `CommandManager.InvalidateRequerySuggested`
                // runs, which is why the check and result handling call it after changing
                // `IsOperationInProgress`.
                return _updateCommand
                    ?? (_updateCommand = new RelayCommand(
                        p => BeginUpdate(),
                        p => CanExecuteUpdate()
                    ));
            }
        }

        public INotificationsManager NotificationsManager { get; }

        /// <summary>
        /// Being async void, callers cannot await it and learn of completion only through
        /// `CheckForUpdateCompleted`, which is raised on both branches.
        /// </summary>
        public async void CheckForUpdate()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                PercentComplete = 0;
                StatusSummary = Messages.CheckForUpdateInProgress;
                IsOperationInProgress = true;
                _isCheckInProgress = true;
                // Makes WPF re-query `CanExecuteUpdate`, so the update button turns off while the
                // check runs.
                CommandManager.InvalidateRequerySuggested();

                var ad = ApplicationDeployment.CurrentDeployment;

                // Any failure of the check is turned into null, and the exception is kept so it
                // can be reported as an error.
                Exception checkError = null;
                // Runs on a thread-pool thread so the UI stays responsive; false asks the check
                // not to persist its result.
                Func<UpdateCheckInfo> updateCheckFunc = () =>
                                                            {
                                                                try
                                                                {
                                                                    return ad.CheckForDetailedUpdate(false);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    checkError = ex;
                                                                    return null;
                                                                }
                                                            };

                var updateCheckTask = Task.Factory.StartNew(updateCheckFunc);

                await updateCheckTask;

                _isCheckInProgress = false;

                // A failed check yields null, which `ProcessCheckForUpdateResult` treats as up to
                // date; the error branch below then sets `IsUpToDate` back to false before showing
                // the dialog.
                ProcessCheckForUpdateResult(updateCheckTask.Result);

                if (checkError != null)
                {
                    IsUpToDate = false;
                    var message = string.Format(Messages.UpdateFailedMsg, checkError.FullExceptionMessage());
                    NotificationsManager.ShowErrorDialog(Messages.UpdateFailedTitle, message);
                }

                NotifyCheckForUpdateCompleted();
            }
            else
            {
                PercentComplete = 100;
                IsUpdateAvailable = false;
                NotifyCheckForUpdateCompleted();
            }
        }

        public event EventHandler<EventArgs> CheckForUpdateCompleted;

        private void NotifyCheckForUpdateCompleted()
        {
            var eh = CheckForUpdateCompleted;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        private void ProcessCheckForUpdateResult(UpdateCheckInfo e)
        {
            PercentComplete = 100;
            StatusSummary = Messages.CheckForUpdateDone;
            IsOperationInProgress = false;
            CommandManager.InvalidateRequerySuggested();

            // `UpdateSize` and `AvailableVersion` change only when an update exists, so values
            // from an earlier check remain otherwise.
            if (e != null)
            {
                IsUpdateAvailable = e.UpdateAvailable;
                IsUpToDate = !IsUpdateAvailable;

                if (IsUpdateAvailable)
                {
                    AvailableVersion = e.AvailableVersion;

                    // Divides by 1048576, the bytes in one MB, keeping at most one decimal:
                    // 5767168 bytes gives 5.5, shown as "5.5MB", and 3145728 bytes gives "3MB".
                    UpdateSize = string.Format("{0:0.#}MB", e.UpdateSizeBytes / 1048576.0);
                }
            }
            else
            {
                IsUpdateAvailable = false;
                IsUpToDate = true;
            }
        }

        private bool CanExecuteUpdate()
        {
            // Disables the update both while nothing newer is known and while a check or download
            // is still running.
            return IsUpdateAvailable && !IsOperationInProgress;
        }

        private void BeginUpdate()
        {
            PercentComplete = 0;

            StatusSummary = Messages.UpdateInProgress;

            IsOperationInProgress = true;

            _isUpdateInProgress = true;

            var ad = ApplicationDeployment.CurrentDeployment;
            // `UpdateAsync` returns at once; progress and the final outcome arrive only through
            // these two events.
            ad.UpdateCompleted += AdUpdateCompleted;
            ad.UpdateProgressChanged += AdUpdateProgressChanged;

            ad.UpdateAsync();
        }

        private void AdUpdateProgressChanged(object sender, DeploymentProgressChangedEventArgs e)
        {
            // `BytesTotal` can be zero before the size is known, and the guard avoids dividing by
            // it. For example, 3 of 4 bytes gives 0.75, stored as 75.
            if (e.BytesTotal > 0)
            {
                var percent = (double) e.BytesCompleted/e.BytesTotal;
                PercentComplete = (long)(percent*100);
            }
        }

        private void AdUpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            PercentComplete = 100;
            IsOperationInProgress = false;
            _isUpdateInProgress = false;

            // A cancelled download ends with a false result and no error dialog.
            if (e.Cancelled)
            {
                if (!DialogResult.HasValue)
                {
                    DialogResult = false;
                }

                return;
            }

            // A failed download shows the full exception message, sets a false result if none is
            // set, and skips the restart.
            if (e.Error != null)
            {
                var message = string.Format(Messages.UpdateFailedMsg, e.Error.FullExceptionMessage());
                NotificationsManager.ShowErrorDialog(Messages.UpdateFailedTitle, message);

                if (!DialogResult.HasValue)
                {
                    DialogResult = false;
                }

                return;
            }

            if (!DialogResult.HasValue)
            {
                DialogResult = true;
            }

            // Reached only when the download neither was cancelled nor failed.
            AppRoot.Current.Restart();
        }

        private void Cancel()
        {
            // During a check this only sets the result; the background check task keeps running.
            if (_isUpdateInProgress)
            {
                ApplicationDeployment.CurrentDeployment.UpdateAsyncCancel();
            }

            if (!DialogResult.HasValue)
            {
                DialogResult = false;
            }
        }
    }
}
