using System.ComponentModel.Composition;
using SourceTree.Repositories;
using SourceTree.View.Process;
using SourceTree.ViewModel;

namespace SourceTree.Utils
{
    /// <summary>
    /// Runs a process in a process window of its own and answers whether it succeeded (null when
    /// the window gave no answer).
    /// </summary>
    [Export(typeof(IProcessUiManager))]
    public class ProcessUiManager : IProcessUiManager
    {
        [ImportingConstructor]
        public ProcessUiManager(IProcessDialogViewManager processDialogViewManager)
        {
            ProcessDialogViewManager = processDialogViewManager;
        }

        public IProcessDialogViewManager ProcessDialogViewManager { get; }

        public bool? RunProcess(IRepoProcess process, string summaryText)
        {
            var vm = new ProcessWindowViewModel(null, ProcessDialogViewManager);
            var window = new ProcessWindow { DataContext = vm, Owner = GeneralHelper.GetCurrentWindow() };
            window.Loaded += (s, e) => vm.BeginProcess(summaryText, new[] { process }, false);
            return window.ShowDialog();
        }
    }
}
