/*
 * Declares how process dialog view models are made: a factory interface that builds one from a
 * repository and three callbacks, and a manager interface whose overloads take subsets of those
 * inputs. The manager also has methods that start several repository processes quietly under one
 * summary string.
 */
using System;
using System.Collections.Generic;
using SourceTree.Model;
using SourceTree.ViewModel;
using ReactiveUI;
using SourceTree.Repositories;

namespace SourceTree.View.Process {
    public interface IProcessDialogViewFactory {
        /// <summary>
        /// Both Action callbacks take the dialog view model and an int, while the veto delegate
        /// type is nested in ProcessDialogViewModel.
        /// </summary>
        ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction, ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate, Action<AbstractDialogViewModel, int> processCompletionAction);
    }

    public interface IProcessDialogViewManager {

        /// <summary>
        /// These first two overloads take no repository.
        /// </summary>
        ProcessDialogViewModel GenerateViewModel(Action<AbstractDialogViewModel, int> completionAction);
        ProcessDialogViewModel GenerateViewModel(Action<AbstractDialogViewModel, int> completionAction, ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate);
        ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction);
        ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction, ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate);
        /// <summary>
        /// This overload takes every input the factory's GenerateViewModel takes, in the same
        /// order.
        /// </summary>
        ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction, ProcessDialogViewModel.VetoCloseDecisionDelegate vetoCloseDecisionDelegate, Action<AbstractDialogViewModel, int> processCompletionAction);
        /// <summary>
        /// Same as the previous overload but without a veto delegate. The two Action parameters
        /// share one type, so only their position tells them apart, and swapping them still
        /// compiles.
        /// </summary>
        ProcessDialogViewModel GenerateViewModel(Repository repository, Action<AbstractDialogViewModel, int> completionAction,Action<AbstractDialogViewModel, int> processCompletionAction);
        ProcessDialogViewModel GenerateViewModel(Repository _repo);
        /// <summary>
        /// Takes a caller-supplied list of dialog view models along with the processes to run, a
        /// summary string and two completion callbacks.
        /// </summary>
        void StartTasksQuietly(List<AbstractDialogViewModel> ProcessDialogs, Repository repository, IEnumerable<IRepoProcess> processes, string summary, Action<AbstractDialogViewModel, int> completionAction, Action<AbstractDialogViewModel, int> processCompletionAction);
        /// <summary>
        /// Same as the previous method but without the process completion callback.
        /// </summary>
        void StartTasksQuietly(List<AbstractDialogViewModel> ProcessDialogs, Repository repository, IEnumerable<IRepoProcess> processes, string summary, Action<AbstractDialogViewModel, int> completionAction);

    }
}
