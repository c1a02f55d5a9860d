/*
 * Lists the flow actions that fit the repository and opens the panel for the one the user
 * confirms. `InitAsync` asks the repository's flow handler, on a worker thread, whether flow is
 * set up and which feature, release or hotfix is current. It then fills `Modes` and preselects the
 * first entry. Confirm passes `SelectedMode` to the container, which swaps in the matching panel,
 * and cancel closes the dialog.
 */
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
    /// Offers the flow actions that fit the repository's state: initialising it, or starting a branch
    /// and finishing the one checked out.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(ViewModelToViewConverter<FlowChoosePanelViewModel, FlowChoosePanel>))]
    public class FlowChoosePanelViewModel : FlowChildPanelViewModel
    {
        private readonly Repository _repo;
        private FlowMode _selectedMode;

        public FlowChoosePanelViewModel(Repository repo, FlowContainerDialogViewModel container)
            : base(container)
        {
            _repo = repo;
            // Cancel ends the whole flow dialog, not just this panel.
            CancelCommand = ReactiveCommand.Create(() => Container.Finish(ReturnCodeCancel));
            // The container replaces this panel with the one for the chosen mode and runs that
            // panel's `InitAsync`.
            ConfirmCommand = ReactiveCommand.CreateFromTask(() => Container.ShowPanel(SelectedMode));
        }

        public ObservableCollection<FlowMode> Modes { get; } = new ObservableCollection<FlowMode>();

        public FlowMode SelectedMode
        {
            get => _selectedMode;
            set => this.RaiseAndSetIfChanged(ref _selectedMode, value);
        }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }

        public override string GetHeadingText() => _repo.RepoType == RepoType.Git ? "Git Flow" : "Hg Flow";

        public override async Task InitAsync()
        {
            // The cast assumes the repository's handler supports flow; a handler that does not
            // would throw `InvalidCastException` here.
            var flow = (IFlowSupport)_repo.Handler;
            var path = _repo.Path;
            var modes = await Task.Run(() =>
            {
                // When flow is not yet enabled, initialising is the only action offered.
                if (!flow.IsFlowEnabled(path))
                    return new[] { FlowMode.Init };
                // Each finish action is inserted at the front, so later inserts come first: with a
                // current feature and a current hotfix the list reads FinishHotfix, FinishFeature,
                // StartFeature, StartRelease, StartHotfix.
                var list = new[] { FlowMode.StartFeature, FlowMode.StartRelease, FlowMode.StartHotfix }.ToList();
                if (!string.IsNullOrEmpty(flow.GetFlowCurrentFeatureName(path)))
                    list.Insert(0, FlowMode.FinishFeature);
                if (!string.IsNullOrEmpty(flow.GetFlowCurrentReleaseName(path)))
                    list.Insert(0, FlowMode.FinishRelease);
                if (!string.IsNullOrEmpty(flow.GetFlowCurrentHotfixName(path)))
                    list.Insert(0, FlowMode.FinishHotfix);
                return list.ToArray();
            });
            // The collection is filled only after the worker task returns, which keeps the bound
            // list on the calling thread.
            Modes.Clear();
            foreach (var m in modes)
                Modes.Add(m);
            // `Modes` is never empty here, since either Init or the three start actions are always
            // present, so `First` cannot throw.
            SelectedMode = Modes.First();
        }
    }
}
