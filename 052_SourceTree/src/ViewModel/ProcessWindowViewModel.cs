using System.Collections.Generic;
using System.ComponentModel;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.View.Process;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// A window of its own for processes run outside a repository tab (a clone, a custom action):
    /// DialogResult turns true when they succeed and false when the window is closed otherwise.
    /// </summary>
    public class ProcessWindowViewModel : ReactiveObject
    {
        private ProcessDialogViewModel _processDialog;
        private bool? _dialogResult;
        private string _title;

        public ProcessWindowViewModel(Repository repository, IProcessDialogViewManager processDialogViewManager)
        {
            Repository = repository;
            ProcessDialogViewManager = processDialogViewManager;
        }

        public Repository Repository { get; }

        public IProcessDialogViewManager ProcessDialogViewManager { get; }

        public string Title
        {
            get => _title;
            private set => this.RaiseAndSetIfChanged(ref _title, value);
        }

        public ProcessDialogViewModel ProcessDialog
        {
            get => _processDialog;
            private set => this.RaiseAndSetIfChanged(ref _processDialog, value);
        }

        public bool? DialogResult
        {
            get => _dialogResult;
            set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
        }

        /// <summary>
        /// Runs the processes; with showFullOutput the window stays open after a success too.
        /// </summary>
        public void BeginProcess(string summary, IEnumerable<IRepoProcess> processes, bool showFullOutput)
        {
            Title = summary;
            ProcessDialogViewModel.VetoCloseDecisionDelegate keepOpen = null;
            if (showFullOutput)
                keepOpen = (ProcessDialogViewModel mdl, out bool decision, out int returncode) =>
                {
                    decision = true;
                    returncode = AbstractDialogViewModel.ReturnCodeOk;
                    return mdl.LastProcess == null || mdl.LastProcess.Success;
                };
            ProcessDialog = ProcessDialogViewManager.GenerateViewModel(Repository, (dlg, returnCode) => DialogResult = returnCode == AbstractDialogViewModel.ReturnCodeOk, keepOpen);
            ProcessDialog.BeginProcess(processes, summary);
        }
    }
}
