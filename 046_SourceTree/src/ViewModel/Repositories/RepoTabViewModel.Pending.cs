using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Utils;

namespace SourceTree.ViewModel.Repositories
{
    // Scaffold while the tab is written: each block moves into its own partial file and leaves here.
    public partial class RepoTabViewModel
    {

        // ---- pending: core (22) ----
        public IRepoDialogContainer DialogContainer { get; set; }
        public ILogViewModel LogVM { get; set; }
        public RepoViewMode CurrentRepoView {get; set;}
        public bool OpenedFromClone { get; set; }
        public void NavigateToView(RepoViewMode atView, string viewData) => throw new NotImplementedException();
        public bool IsSameRepository(string repoPath) => throw new NotImplementedException();
        public Task<int> BeginNewProcessDialogAsync(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate) => throw new NotImplementedException();
        public Task<int> BeginNewProcessDialogAsync(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool forceFullOutput) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction, bool forceFullOutput) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction, bool forceFullOutput) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction) => throw new NotImplementedException();
        public void BeginNewProcessDialog(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate) => throw new NotImplementedException();
        public void SaveState() => throw new NotImplementedException();
        public void Activate() => throw new NotImplementedException();
        public void Deactivate() => throw new NotImplementedException();
        public void Refresh(bool clearContents) => throw new NotImplementedException();
        public void NotifyNoRemotes() => throw new NotImplementedException();
        public bool CheckRebaseBeforeAction() => throw new NotImplementedException();

        // ---- pending: wc (69) ----
        public void ShowCommitInLog(string theCommit, bool b, bool b1) => throw new NotImplementedException();
        public void ShowCommitInLog(string theCommit, bool b) => throw new NotImplementedException();
        public bool CanExecuteStage() => throw new NotImplementedException();
        public bool CanExecuteUnstage() => throw new NotImplementedException();
        public bool CanExecuteRemove() => throw new NotImplementedException();
        public void Stage() => throw new NotImplementedException();
        public void Unstage() => throw new NotImplementedException();
        public void Remove() => throw new NotImplementedException();
        public void AddRemove() => throw new NotImplementedException();
        public void LogSelected() => throw new NotImplementedException();
        public bool CanExecuteLogSelected() => throw new NotImplementedException();
        public bool CanExecuteBlameSelected() => throw new NotImplementedException();
        public bool CanExecuteOpenSelection() => throw new NotImplementedException();
        public bool CanExecuteOpenSelectionAtCommit() => throw new NotImplementedException();
        public void OpenSelectionAtCommit() => throw new NotImplementedException();
        public bool CanExecuteCopyPath() => throw new NotImplementedException();
        public bool CanExecuteExternalDiff() => throw new NotImplementedException();
        public bool CanExecuteExternalDiffOrMerge() => throw new NotImplementedException();
        public bool CanExecuteResetFileToCommit() => throw new NotImplementedException();
        public void ResetFileToCommit() => throw new NotImplementedException();
        public void BlameSelected() => throw new NotImplementedException();
        public void OpenSelection(bool recursive = true, bool isDoubleClick = false) => throw new NotImplementedException();
        public void CopyPath() => throw new NotImplementedException();
        public void ExternalDiff() => throw new NotImplementedException();
        public void ExternalDiffOrMerge() => throw new NotImplementedException();
        public bool CanExecuteToggleStaging() => throw new NotImplementedException();
        public void ToggleStaging(IFileStatusRecord fileStatusRecord) => throw new NotImplementedException();
        public void ToggleStaging(IEnumerable<IFileStatusRecord> fileStatusRecords) => throw new NotImplementedException();
        public bool CanExecuteDiscardSelected() => throw new NotImplementedException();
        public void DiscardSelected() => throw new NotImplementedException();
        public bool CanExecuteResolveAction() => throw new NotImplementedException();
        public void ResolveExtMerge() => throw new NotImplementedException();
        public void ResolveUsingTheirs() => throw new NotImplementedException();
        public bool CanExecuteResolveRestartUnresolveAction() => throw new NotImplementedException();
        public void ResolveRestartMerge() => throw new NotImplementedException();
        public void ResolveUsingMine() => throw new NotImplementedException();
        public void ResolveMarkResolved() => throw new NotImplementedException();
        public void ResolveMarkUnresolved() => throw new NotImplementedException();
        public bool CanExecuteAbortMerge() => throw new NotImplementedException();
        public void SelectBranch(string localBranch) => throw new NotImplementedException();
        public void Stage(IEnumerable<IFileStatusRecord> filesToStage) => throw new NotImplementedException();
        public Task<int> StageAsync(IEnumerable<IFileStatusRecord> files) => throw new NotImplementedException();
        public void Unstage(IEnumerable<IFileStatusRecord> filesToUnstage) => throw new NotImplementedException();
        public Task<int> UnstageAsync(IEnumerable<IFileStatusRecord> files) => throw new NotImplementedException();
        public void Commit() => throw new NotImplementedException();
        public void CommitAll() => throw new NotImplementedException();
        public void LogFile(string filepath) => throw new NotImplementedException();
        public bool CanExecuteCommitSelected() => throw new NotImplementedException();
        public void CommitSelected() => throw new NotImplementedException();
        public void Discard() => throw new NotImplementedException();
        public bool CanExecuteCreateStash() => throw new NotImplementedException();
        public void CreateStash() => throw new NotImplementedException();
        public void AbortMerge() => throw new NotImplementedException();
        public void Terminal() => throw new NotImplementedException();
        public void Ignore() => throw new NotImplementedException();
        public bool CanExecuteIgnore() => throw new NotImplementedException();
        public IEnumerable<string> SelectedCommits(bool b) => throw new NotImplementedException();
        public IEnumerable<string> SelectedFiles(bool b) => throw new NotImplementedException();
        public void StopTracking() => throw new NotImplementedException();
        public bool CanExecuteStopTracking() => throw new NotImplementedException();
        public void ApplyPatch() => throw new NotImplementedException();
        public void CreatePatch() => throw new NotImplementedException();
        public void ShowInExplorer() => throw new NotImplementedException();
        public void ShowRepoFolderInExplorer() => throw new NotImplementedException();
        public bool IsStagingViewEnabled() => throw new NotImplementedException();
        public void Archive() => throw new NotImplementedException();
        public bool CanExecuteArchiveSelected() => throw new NotImplementedException();
        public void ArchiveSelected() => throw new NotImplementedException();
        public bool CanExecuteDiscard() => throw new NotImplementedException();

        // ---- pending: repo (64) ----
        public void CreatePullRequestNoPrompt(string pushRemote, string s) => throw new NotImplementedException();
        public void CreatePullRequest() => throw new NotImplementedException();
        public bool CanExecuteTrackInGitLfs() => throw new NotImplementedException();
        public void TrackInGitLfs() => throw new NotImplementedException();
        public void TagSelected() => throw new NotImplementedException();
        public bool CanExecuteFetch() => throw new NotImplementedException();
        public void BranchSelected() => throw new NotImplementedException();
        public bool CanExecuteCheckoutSelected() => throw new NotImplementedException();
        public void CheckoutSelected() => throw new NotImplementedException();
        public void Checkout() => throw new NotImplementedException();
        public bool CanExecuteBranchSelected() => throw new NotImplementedException();
        public bool CanExecuteTagSelected() => throw new NotImplementedException();
        public void Fetch() => throw new NotImplementedException();
        public void Pull() => throw new NotImplementedException();
        public void Push() => throw new NotImplementedException();
        public void Branch() => throw new NotImplementedException();
        public void Merge() => throw new NotImplementedException();
        public void MergeSelected() => throw new NotImplementedException();
        public bool CanExecuteMergeSelected() => throw new NotImplementedException();
        public void RebaseSelected() => throw new NotImplementedException();
        public bool CanExecuteRebaseSelected() => throw new NotImplementedException();
        public void Tag() => throw new NotImplementedException();
        public void AbortRebase() => throw new NotImplementedException();
        public void ContinueRebase() => throw new NotImplementedException();
        public bool CanExecuteContinueAbortRebase() => throw new NotImplementedException();
        public bool CanExecuteResetToCommit() => throw new NotImplementedException();
        public void ResetToCommit() => throw new NotImplementedException();
        public void ContinueGraft() => throw new NotImplementedException();
        public void AbortGraft() => throw new NotImplementedException();
        public bool CanExecuteContinueAbortGraft() => throw new NotImplementedException();
        public void ReverseCommit() => throw new NotImplementedException();
        public void CherryPick() => throw new NotImplementedException();
        public void FlowNextAction() => throw new NotImplementedException();
        public void FlowInitialise() => throw new NotImplementedException();
        public bool CanExecuteFlowInitialise() => throw new NotImplementedException();
        public bool CanExecuteFlowStartFinish() => throw new NotImplementedException();
        public void FlowStartFeature() => throw new NotImplementedException();
        public void FlowFinishFeature() => throw new NotImplementedException();
        public void FlowStartRelease() => throw new NotImplementedException();
        public void FlowFinishRelease() => throw new NotImplementedException();
        public void FlowStartHotfix() => throw new NotImplementedException();
        public void FlowFinishHotfix() => throw new NotImplementedException();
        public bool CanExecuteGitLfsInit() => throw new NotImplementedException();
        public void GitLfsInit() => throw new NotImplementedException();
        public void GitLfsFetch() => throw new NotImplementedException();
        public bool CanExecuteGitLfsOperation() => throw new NotImplementedException();
        public void GitLfsPull() => throw new NotImplementedException();
        public void GitLfsCheckout() => throw new NotImplementedException();
        public void GitLfsPrune() => throw new NotImplementedException();
        public void AddSubmodule() => throw new NotImplementedException();
        public void AddLinkSubtree() => throw new NotImplementedException();
        public void InteractiveRebase() => throw new NotImplementedException();
        public void InteractiveRebaseFromCommit() => throw new NotImplementedException();
        public void RepoSettings() => throw new NotImplementedException();
        public void RepoDetails() => throw new NotImplementedException();
        public bool CanExecuteCherryPick() => throw new NotImplementedException();
        public bool CanExecuteReverseCommit() => throw new NotImplementedException();
        public void GitLfsEditTracking() => throw new NotImplementedException();
        public void BenchmarkRepo() => throw new NotImplementedException();
        public string TabTitle { get; set; }
        public string RepositoryTooltip { get; set; }
        public string TabIcon => throw new NotImplementedException();
        public void Dispose() => throw new NotImplementedException();
        public bool Equals(string other) => throw new NotImplementedException();

    }
}
