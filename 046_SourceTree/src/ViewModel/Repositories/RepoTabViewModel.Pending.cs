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

    }
}
