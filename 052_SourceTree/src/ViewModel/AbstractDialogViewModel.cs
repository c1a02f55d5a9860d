/*
 * Base view model for dialogs: it records that a dialog finished and with which code, then calls
 * the completion action given at construction. Its virtual members return empty or false defaults
 * that subclasses override, and SetProperty and OnPropertyChanged route change notices through
 * ReactiveUI.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// Base of every dialog shown on a repository's dialog stack. Finish hands the return code to the
    /// completion action the dialog was built with.
    /// </summary>
    public abstract class AbstractDialogViewModel : ReactiveObject, IInitAsync
    {
        /// <summary>
        /// Zero means success, and the negative codes mean cancel or one of the failure kinds
        /// below.
        /// </summary>
        public const int ReturnCodeOk = 0;
        public const int ReturnCodeCancel = -1;
        public const int ReturnCodeConflicts = -2;
        public const int ReturnCodeMergeConflicts = -3;
        public const int ReturnCodeSvnRebaseUncommitted = -4;

        private readonly Action<AbstractDialogViewModel, int> _completionAction;

        protected AbstractDialogViewModel(Action<AbstractDialogViewModel, int> completionAction = null)
        {
            _completionAction = completionAction;
        }

        public IRepoDialogContainer DialogContainer { get; set; }

        public bool IsFinished { get; private set; }

        public int ReturnCode { get; private set; }

        /// <summary>
        /// IsFinished and ReturnCode are set before the callback runs, so the action sees them; a
        /// second call overwrites the code and calls the action again.
        /// </summary>
        public virtual void Finish(int returnCode)
        {
            IsFinished = true;
            ReturnCode = returnCode;
            _completionAction?.Invoke(this, returnCode);
        }

        public virtual Task InitAsync() => Task.CompletedTask;

        public virtual void Refresh(bool clearContents)
        {
        }

        public virtual IEnumerable<string> SelectedFiles(bool recursive) => new List<string>();

        public virtual IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive) => new List<FileStatusRecord>();

        public virtual bool SelectionIsStagingArea() => false;

        public virtual bool IsStagingViewEnabled() => false;

        public virtual void ExternalDiff()
        {
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false and raise no notice; otherwise RaiseAndSetIfChanged stores
            // the value and raises PropertyChanged, and true tells the caller that the value
            // changed.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            this.RaiseAndSetIfChanged(ref field, value, propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }
    }
}
