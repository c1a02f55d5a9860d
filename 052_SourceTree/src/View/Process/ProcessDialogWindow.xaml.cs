/*
 * Creates the dialog view models that run repository processes, with one factory and one manager
 * both exported through MEF. The factory pairs each new ProcessDialogViewModel with the dispatcher
 * it was given at construction. The manager imports every exported factory and hands all work to
 * the first one. Each GenerateViewModel overload fills its missing arguments with null and calls
 * the four-argument version. StartTasksQuietly builds a dialog, adds it to the caller's list and
 * starts the given processes on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.ViewModel;

namespace SourceTree.View.Process
{
    [Export(typeof(IProcessDialogViewFactory))]
    public class ProcessDialogViewFactory : IProcessDialogViewFactory
    {
        [ImportingConstructor]
        public ProcessDialogViewFactory(IDispatcher dispatcher)
        {
            Require.ArgumentNotNull(() => dispatcher);

            // The stored dispatcher is passed to every view model this factory creates, so all of
            // them share it.
            Dispatcher = dispatcher;
        }

        public IDispatcher Dispatcher { get; }

        public ProcessDialogViewModel GenerateViewModel(Repository repository,
                                                        Action<AbstractDialogViewModel, int> completionAction,
                                                        ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate,
                                                        Action<AbstractDialogViewModel, int> processCompletionAction)
        {
            return new ProcessDialogViewModel(repository, Dispatcher, completionAction, vetoCloseDecisionDelegate, processCompletionAction);
        }
    }

    [Export(typeof(IProcessDialogViewManager))]
    public class ProcessDialogViewManager : IProcessDialogViewManager
    {
        /// <summary>
        /// One static logger serves every manager instance; it is used only when no factory is
        /// available.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(ProcessDialogViewManager));

        /// <summary>
        /// ImportMany supplies every exported IProcessDialogViewFactory, including the factory
        /// above, and the sequence may be empty.
        /// </summary>
        [ImportingConstructor]
        public ProcessDialogViewManager([ImportMany(typeof(IProcessDialogViewFactory))]
                                        IEnumerable<IProcessDialogViewFactory> processViewFactories)
        {
            ProcessViewFactories = processViewFactories;
        }

        public IEnumerable<IProcessDialogViewFactory> ProcessViewFactories { get; }

        /// <summary>
        /// Passes a null repository, so the dialog is not tied to any repository.
        /// </summary>
        public ProcessDialogViewModel GenerateViewModel(Action<AbstractDialogViewModel, int> completionAction)
        {
            return GenerateViewModel(null, completionAction);
        }

        public ProcessDialogViewModel GenerateViewModel(Action<AbstractDialogViewModel, int> completionAction, ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate)
        {
            return GenerateViewModel(null, completionAction, vetoCloseDecisionDelegate);
        }

        public ProcessDialogViewModel GenerateViewModel(Repository repository)
        {
            return GenerateViewModel(repository, null);
        }

        public void StartTasksQuietly(List<AbstractDialogViewModel> ProcessDialogs, Repository repository, IEnumerable<IRepoProcess> processes, string summary, Action<AbstractDialogViewModel, int> completionAction, Action<AbstractDialogViewModel, int> processCompletionAction)
        {
            // A null or empty process list returns early: no dialog is created, nothing is added
            // to the caller's list and no callback can fire.
            if (processes == null || !processes.Any()) return;

            var dialog = GenerateViewModel(repository, completionAction, processCompletionAction);

            // The dialog goes into the caller's list before its processes begin, so the caller
            // already tracks it while they run.
            ProcessDialogs.Add(dialog);
            dialog.BeginProcess(processes, summary);
        }

        public void StartTasksQuietly(List<AbstractDialogViewModel> ProcessDialogs, Repository repository, IEnumerable<IRepoProcess> processes, string summary, Action<AbstractDialogViewModel, int> completionAction)
        {
            // The same action is passed twice, so it serves as both the dialog completion callback
            // and the process completion callback.
            StartTasksQuietly(ProcessDialogs, repository, processes, summary, completionAction, completionAction);
        }

        /// <summary>
        /// Both the veto delegate and the process completion action are null, so the dialog gets
        /// only a completion callback.
        /// </summary>
        public ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction)
        {
            return GenerateViewModel(repository, completionAction, null, null);
        }

        public ProcessDialogViewModel GenerateViewModel(Repository repository,
                                                        Action<AbstractDialogViewModel, int> completionAction,
                                                        ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate)
        {
            return GenerateViewModel(repository, completionAction, vetoCloseDecisionDelegate, null);
        }

        public ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction, Action<AbstractDialogViewModel, int> processCompletionAction)
        {
            return GenerateViewModel(repository, completionAction, null, processCompletionAction);
        }

        /// <summary>
        /// All other overloads end here. The view model is built by whichever factory
        /// GetProcessViewFactory returns.
        /// </summary>
        public ProcessDialogViewModel GenerateViewModel(Repository repository,
                                                        Action<AbstractDialogViewModel, int> completionAction,
                                                        ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate,
                                                        Action<AbstractDialogViewModel, int> processCompletionAction)
        {
            var processViewFactory = GetProcessViewFactory();
            if (processViewFactory == null)
            {
                // When no factory was imported, the error is logged and null is returned, so
                // callers receive no view model.
                Logger.LogError("Unable to find IProcessDialogViewFactory to generateViewModel from");
                return null;
            }

            return processViewFactory.GenerateViewModel(repository, completionAction, vetoCloseDecisionDelegate, processCompletionAction);
        }

        public IProcessDialogViewFactory GetProcessViewFactory()
        {
            // FirstOrDefault picks the first factory in the MEF import order and returns null when
            // none was imported.
            return ProcessViewFactories.FirstOrDefault();
        }
    }
}
