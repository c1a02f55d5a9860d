/*
 * Finishes a flow feature, release or hotfix branch. `InitAsync` loads the candidate branches for
 * the mode and preselects the current one; for releases and hotfixes it also defaults the tag
 * message to the branch name. Options come from this panel and from the embedded preview panel,
 * which is refreshed whenever `Name` changes. On confirm, `Confirm` turns those options into flag
 * sets and gets the finish processes from the flow handler. It then suppresses repository updates
 * while a pushed process dialog runs them, and closes the flow dialog only if that process dialog
 * returns OK.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.View.Flow;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel.Flow
{
    /// <summary>
    /// Finishes a feature, release or hotfix branch: merges it back with the chosen options and, for
    /// releases and hotfixes, tags it with the given message.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<FlowFinishPanelViewModel, FlowFinishPanel>))]
    public class FlowFinishPanelViewModel : FlowChildPanelViewModel
    {
        private readonly Repository _repo;
        private readonly FlowMode _mode;
        private string _name;
        private string _message;
        private bool _pushAfter;
        private bool _forceDelete;

        public FlowFinishPanelViewModel(Repository repo, FlowMode mode, FlowContainerDialogViewModel container)
            : base(container)
        {
            _repo = repo;
            _mode = mode;
            // Deleting the merged branch is on by default; turning it off later becomes the
            // KeepBranch flag in `Confirm`.
            PreviewVM = new FlowPreviewPanelViewModel(repo) { DeleteMergedBranch = true };
            CancelCommand = ReactiveCommand.Create(() => Container.Finish(ReturnCodeCancel));
            // Confirm is enabled only while `Name` holds a non-blank value.
            ConfirmCommand = ReactiveCommand.Create(Confirm, this.WhenAnyValue(vm => vm.Name, n => !string.IsNullOrWhiteSpace(n)));
            // Each change of `Name` refreshes the preview for this mode, including the change made
            // by `InitAsync`.
            this.WhenAnyValue(vm => vm.Name).Subscribe(n => PreviewVM.Refresh(_mode, n));
        }

        public ObservableCollection<string> BranchList { get; } = new ObservableCollection<string>();

        public FlowPreviewPanelViewModel PreviewVM { get; }

        /// <summary>
        /// Releases and hotfixes are tagged; features are not, so `Message` matters only when this
        /// is true.
        /// </summary>
        public bool IsTagged => _mode != FlowMode.FinishFeature;

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        /// <summary>
        /// The tag message of a release or hotfix.
        /// </summary>
        public string Message
        {
            get => _message;
            set => this.RaiseAndSetIfChanged(ref _message, value);
        }

        public bool PushAfter
        {
            get => _pushAfter;
            set => this.RaiseAndSetIfChanged(ref _pushAfter, value);
        }

        public bool ForceDelete
        {
            get => _forceDelete;
            set => this.RaiseAndSetIfChanged(ref _forceDelete, value);
        }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

        public override string GetHeadingText()
        {
            switch (_mode)
            {
                case FlowMode.FinishFeature: return "Finish Feature";
                case FlowMode.FinishRelease: return "Finish Release";
                case FlowMode.FinishHotfix: return "Finish Hotfix";
            }
            // Reached for any mode that is not a finish mode; such a panel is not built by the
            // container's `CreatePanel`.
            throw new ArgumentOutOfRangeException();
        }

        public override async Task InitAsync()
        {
            // Assumes the handler supports flow, as the choose panel does; otherwise the cast
            // throws.
            var flow = (IFlowSupport)_repo.Handler;
            string current = null;
            var names = await Task.Run(() =>
            {
                switch (_mode)
                {
                    // `current` is assigned inside the worker lambda and read only after the
                    // await, once the lambda has finished.
                    case FlowMode.FinishFeature: return flow.GetFlowFeatureList(_repo.Path, out current)?.ToList();
                    case FlowMode.FinishRelease: return flow.GetFlowReleaseList(_repo.Path, out current)?.ToList();
                    // Any mode other than feature or release is treated as a hotfix here.
                    default: return flow.GetFlowHotfixList(_repo.Path, out current)?.ToList();
                }
            });
            BranchList.Clear();
            // A null list from the handler leaves `BranchList` empty instead of throwing.
            foreach (var n in names ?? new List<string>())
                BranchList.Add(n);
            // Prefers the branch the handler reports as current, otherwise the first listed; with
            // no branches `Name` stays null and confirm stays disabled.
            Name = current ?? BranchList.FirstOrDefault();
            // Fills the tag message only if the user has not already typed one, so re-running init
            // does not overwrite it.
            if (IsTagged && string.IsNullOrEmpty(Message))
                Message = Name;
        }

        private void Confirm()
        {
            var flow = (IFlowSupport)_repo.Handler;
            IEnumerable<IRepoProcess> processes;
            if (_mode == FlowMode.FinishFeature)
            {
                // Flag sets start empty and gain one bit per option; for example rebase on with
                // deletion off gives Rebase | KeepBranch.
                FlowFeatureFinishOptions options = 0;
                if (PreviewVM.Rebase)
                    options |= FlowFeatureFinishOptions.Rebase;
                // The preview's "delete" choice is inverted into a "keep" flag.
                if (!PreviewVM.DeleteMergedBranch)
                    options |= FlowFeatureFinishOptions.KeepBranch;
                if (ForceDelete)
                    options |= FlowFeatureFinishOptions.ForceDeleteBranch;
                processes = flow.GetFlowFeatureFinishProcesses(_repo.Path, Name, options);
            }
            else
            {
                FlowFinishOptions options = 0;
                if (PushAfter)
                    options |= FlowFinishOptions.PushAfter;
                if (!PreviewVM.DeleteMergedBranch)
                    options |= FlowFinishOptions.KeepBranch;
                // Tag suppression applies only to releases and hotfixes; features have no tag
                // option.
                if (PreviewVM.DoNotTag)
                    options |= FlowFinishOptions.DoNotTag;
                processes = _mode == FlowMode.FinishRelease
                    ? flow.GetFlowReleaseFinishProcesses(_repo.Path, Name, Message, options)
                    : flow.GetFlowHotfixFinishProcesses(_repo.Path, Name, Message, options);
            }

            // Repository updates stay suppressed for the whole run and are turned back on in the
            // completion callback, whatever the result.
            _repo.SuppressUpdates = true;
            var vm = ProcessDialogViewManager.GenerateViewModel(_repo, (dlg, returnCode) =>
            {
                _repo.SuppressUpdates = false;
                // The process dialog is always popped; on a non-OK result the flow dialog stays
                // open on this panel so the user can adjust and retry.
                Container.DialogContainer.PopDialog();
                if (returnCode == ReturnCodeOk)
                    Container.Finish(returnCode);
            });
            // The process dialog is pushed before it starts, so its progress is visible while the
            // processes run.
            Container.DialogContainer.PushDialog(vm);
            vm.BeginProcess(processes, GetHeadingText());
        }
    }
}
