/*
 * Backs a dialog that shows a title and an editable text value and ends with an OK or cancel
 * result. The constructor passes every service to the base dialog class, then seeds the title, the
 * starting text and an opaque data object. The view binds to these properties and to the two
 * commands, and each command ends the dialog through the base class's Finish with its own return
 * code.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using MvvmValidation;
using SourceTree.Accounts;
using SourceTree.Configuration;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View;
using SourceTree.View.ChangeSets;
using SourceTree.View.Container;
using SourceTree.View.Diff;
using SourceTree.View.Dialogs;
using SourceTree.View.FileLists;
using SourceTree.View.Process;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;
using IDispatcher = SourceTree.Scheduler.IDispatcher;

namespace SourceTree.ViewModel {
    /// <summary>
    /// Ties this view model type to the InputDialog view type through ViewModelToViewConverter.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<InputDialogViewModel, InputDialog>))]
    public class InputDialogViewModel : AbstractContainerBuildingDialogViewModel {
        private ICommand _cancelCommand;
        /// <summary>
        /// Caller-supplied object that this class stores and exposes but never reads itself; it is
        /// carried through unchanged for whoever reads Data later.
        /// </summary>
        private object _data;
        private ICommand _okCommand;
        private string _textValue;
        private string _title;

        public InputDialogViewModel(
            Repository repo,
            Action<AbstractDialogViewModel, int> completionAction,
            string title,
            string text,
            object data,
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
            IChangeSetViewManager changesetViewManager,
            INotificationsManager notificationsManager) :
            base(
                repo,
                completionAction,
                customActionsManager,
                schedulerManager,
                repositoryManager,
                traceManager,
                sourceTreeDispatcher,
                accountManager,
                failureHandler,
                dvcsManager,
                repositoryMonitorManager,
                fileListViewManager,
                fileListContainerViewManager,
                diffViewManager,
                configurationManager,
                processDialogViewManager,
                changesetViewManager,
                notificationsManager) {
            // The values go through the property setters rather than the fields, so each one
            // passes through SetProperty with its property name.
            DialogTitle = title;
            TextValue = text;
            Data = data;
        }

        public ICommand OkCommand {
            // Built on the first read and cached in the field, so later reads return the same
            // command instance; the command parameter is ignored.
            get { return _okCommand ?? (_okCommand = new RelayCommand(p => Confirm())); }
        }

        public ICommand CancelCommand {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(p => Cancel())); }
        }

        public object Data {
            get => _data;
            private set => SetProperty(ref _data, value, "Data");
        }

        public string DialogTitle {
            get => _title;
            private set => SetProperty(ref _title, value, "DialogTitle");
        }

        /// <summary>
        /// This is the only publicly settable property, so the view can write the edited text back
        /// here; the title and data setters are private.
        /// </summary>
        public string TextValue {
            get => _textValue;
            set => SetProperty(ref _textValue, value, "TextValue");
        }

        /// <summary>
        /// Ends the dialog with ReturnCodeOk; Cancel mirrors this with ReturnCodeCancel.
        /// </summary>
        private void Confirm() {
            Finish(ReturnCodeOk);
        }

        private void Cancel() {
            Finish(ReturnCodeCancel);
        }
    }
}
