/*
 * Backs a modal dialog that shows a title, a message, an editable text value and up to four
 * optional checkboxes, then closes with either ReturnCodeOk or ReturnCodeCancel. The constructor
 * seeds both Value and OriginalValue from the same default, so after closing the two can be
 * compared to see whether the text was edited. Two optional caller-supplied delegates shape
 * confirmation: one decides whether ConfirmCommand is enabled, and the other runs when confirming
 * and keeps the dialog open if it returns false. Both commands are created on first access and
 * then reused.
 */
using System;
using System.Windows.Input;
using SourceTree.View.Utils;
using SourceTree.Model;
using SourceTree.Accounts;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Utils;
using SourceTree.View.Dialogs;
using SourceTree.CustomActions;
using SourceTree.Diagnostics;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Localisation;
using SourceTree.View.Process;
using System.ComponentModel;
using SourceTree.View.FileLists;
using SourceTree.View.Diff;
using SourceTree.Dvcss;
using SourceTree.Configuration;
using SourceTree.View.Container;
using SourceTree.View.ChangeSets;
using SourceTree.Notifications;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Lets a binding turn this view model into a SimpleTextDialog view through
    /// ViewModelToViewConverter.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<SimpleTextDialogViewModel, SimpleTextDialog>))]
    internal class SimpleTextDialogViewModel : AbstractContainerBuildingDialogViewModel
    {
        /// <summary>
        /// Optional. When null, CanExecuteConfirm reports true, so confirming is always allowed.
        /// </summary>
        readonly Func<SimpleTextDialogViewModel, bool> _canConfirmFunc;
        /// <summary>
        /// Optional. When null, Confirm closes with ReturnCodeOk without any check. When set, a
        /// false result leaves the dialog open.
        /// </summary>
        readonly Func<SimpleTextDialogViewModel, bool> _confirmFunc;

        private ICommand _cancelCommand;
        private ICommand _confirmCommand;
        /// <summary>
        /// There are four checkbox groups, each with a visibility flag, a label and a checked
        /// state. The constructor takes none of them, so they start hidden, with a null label and
        /// unchecked, until a caller sets the properties.
        /// </summary>
        private bool _showCheckbox;
        private string _checkboxText;
        private bool _isCheckboxChecked;
        private bool _showCheckbox2;
        private string _checkbox2Text;
        private bool _isCheckbox2Checked;
        private bool _showCheckbox3;
        private string _checkbox3Text;
        private bool _isCheckbox3Checked;
        private bool _showCheckbox4;
        private string _checkbox4Text;
        private bool _isCheckbox4Checked;
        private string _message;
        private string _title;
        private string _value;

        public SimpleTextDialogViewModel(
            Repository repo,
            string title,
            string message,
            string defaultValue,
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
            IChangeSetViewManager changeSetViewmanager,
            INotificationsManager notificationsManager,
            Func<SimpleTextDialogViewModel, bool> canExecuteConfirmFunc = null,
            Func<SimpleTextDialogViewModel, bool> finalConfirmFunc = null)
            :base( repo, completionAction, customActionsManager, schedulerManager, repositoryManager, traceManager, sourceTreeDispatcher, accountManager, failureHandler, dvcsManager, repositoryMonitorManager, fileListViewManager, fileListContainerViewManager, diffViewManager, configurationManager, processDialogViewManager, changeSetViewmanager, notificationsManager)
        {
            _title = title;
            _message = message;
            _value = defaultValue;
            // OriginalValue has a private setter and is assigned only here, so it keeps the
            // default while Value follows the user's edits.
            OriginalValue = defaultValue;

            // The parameter names differ from the field names: finalConfirmFunc feeds _confirmFunc
            // and canExecuteConfirmFunc feeds _canConfirmFunc.
            _confirmFunc = finalConfirmFunc;
            _canConfirmFunc = canExecuteConfirmFunc;
        }

        public string Title
        {
            get
            {  return _title; }
            set
            { SetProperty( ref _title, value ); }
        }

        public string Message
        {
            get
            { return _message; }
            set
            { SetProperty( ref _message, value ); }
        }

        public bool ShowCheckbox
        {
            get { return _showCheckbox; }
            set { SetProperty(ref _showCheckbox, value); }
        }

        public string CheckboxText
        {
            get { return _checkboxText; }
            set { SetProperty(ref _checkboxText, value); }
        }

        public bool IsCheckboxChecked
        {
            get { return _isCheckboxChecked; }
            set { SetProperty(ref _isCheckboxChecked, value); }
        }

        public bool ShowCheckbox2
        {
            get { return _showCheckbox2; }
            set { SetProperty(ref _showCheckbox2, value); }
        }

        public string Checkbox2Text
        {
            get { return _checkbox2Text; }
            set { SetProperty(ref _checkbox2Text, value); }
        }

        public bool IsCheckbox2Checked
        {
            get { return _isCheckbox2Checked; }
            set { SetProperty(ref _isCheckbox2Checked, value); }
        }

        public bool ShowCheckbox3
        {
            get { return _showCheckbox3; }
            set { SetProperty(ref _showCheckbox3, value); }
        }

        public string Checkbox3Text
        {
            get { return _checkbox3Text; }
            set { SetProperty(ref _checkbox3Text, value); }
        }

        public bool IsCheckbox3Checked
        {
            get { return _isCheckbox3Checked; }
            set { SetProperty(ref _isCheckbox3Checked, value); }
        }

        public bool ShowCheckbox4
        {
            get { return _showCheckbox4; }
            set { SetProperty(ref _showCheckbox4, value); }
        }

        public string Checkbox4Text
        {
            get { return _checkbox4Text; }
            set { SetProperty(ref _checkbox4Text, value); }
        }

        public bool IsCheckbox4Checked
        {
            get { return _isCheckbox4Checked; }
            set { SetProperty(ref _isCheckbox4Checked, value); }
        }

        /// <summary>
        /// The editable text. It starts as defaultValue and is the value the confirm delegates see
        /// through the view model passed to them.
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            { SetProperty(ref _value, value); }
        }

        public string OriginalValue { get; private set; }

        public ICommand ConfirmCommand
        {
            get
            {
                // Built once and cached, so every binding shares one instance. CanExecuteConfirm
                // supplies its enabled state and Confirm its action.
                return _confirmCommand ?? ( _confirmCommand = new RelayCommand( p => Confirm(), p => CanExecuteConfirm() ) );
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? ( _cancelCommand = new RelayCommand( p => Cancel() ) );
            }
        }

        /// <summary>
        /// Passes this view model to the caller's predicate. For example, a predicate that tests
        /// whether Value is non-empty disables the command while the text box is blank.
        /// </summary>
        private bool CanExecuteConfirm()
        {
            if (_canConfirmFunc != null) return _canConfirmFunc(this);
            return true;
        }

        /// <summary>
        /// A veto only skips Finish. For example, if the delegate returns false for a duplicate
        /// name, the dialog stays open and Value is kept for further editing.
        /// </summary>
        private void Confirm()
        {
            if (_confirmFunc != null)
            {
                if (!_confirmFunc(this)) return;
            }
            Finish( ReturnCodeOk );
        }

        /// <summary>
        /// Cancelling bypasses both delegates and always closes with ReturnCodeCancel.
        /// </summary>
        private void Cancel()
        {
            Finish( ReturnCodeCancel );
        }
    }
}
