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

        // ---- pending: side (36) ----
        public void DisplayStash(string data) => throw new NotImplementedException();
        public void DisplayStash(string data, IRepoProcess diffProcess) => throw new NotImplementedException();
        public void CheckoutBranch(string fullName, string data) => throw new NotImplementedException();
        public void CheckoutRemoteBranch(string fullName) => throw new NotImplementedException();
        public void CheckoutTag(string fullName) => throw new NotImplementedException();
        public void CheckoutBookmark(string fullName) => throw new NotImplementedException();
        public void OpenSubmodule(SubmoduleRecord record) => throw new NotImplementedException();
        public void EditSubtree(SubtreeLink data) => throw new NotImplementedException();
        public void DeleteRemote(string fullName) => throw new NotImplementedException();
        public void DeleteRemoteBranch(string fullName) => throw new NotImplementedException();
        public void DeleteSubtree(SubtreeLink data) => throw new NotImplementedException();
        public void CreatePullRequestNoPromptIfNotAhead(string fullName, string remote, string remoteBranch) => throw new NotImplementedException();
        public void CreatePullRequest(string fullName, string remote, string remoteBranch) => throw new NotImplementedException();
        public void DeleteSubmodule(string fullName) => throw new NotImplementedException();
        public void ChangeSubmoduleSource(SubmoduleRecord data) => throw new NotImplementedException();
        public void PullSubtree(SubtreeLink data) => throw new NotImplementedException();
        public void MergeSimplePrompt(string fullName, string data) => throw new NotImplementedException();
        public void RebaseSimplePrompt(string fullName, string data) => throw new NotImplementedException();
        public void PullFromRemoteBranch(string remote, string data) => throw new NotImplementedException();
        public void PushBranch(string fullName, string remote, string remoteBranch) => throw new NotImplementedException();
        public void SetTrackingBranch(string fullName, string remoteBranch) => throw new NotImplementedException();
        public void DiffAgainstCurrent(string data) => throw new NotImplementedException();
        public void RenameBranch(string fullName) => throw new NotImplementedException();
        public void ResetHgNewBranch(string fullName) => throw new NotImplementedException();
        public void DeleteBranch(string fullName, string data) => throw new NotImplementedException();
        public void TagDetails(string fullName) => throw new NotImplementedException();
        public void PushTag(string fullName, string remote) => throw new NotImplementedException();
        public void DeleteTag(string fullName) => throw new NotImplementedException();
        public void FetchRemote(string fullName, string branch = null) => throw new NotImplementedException();
        public void PullRemote(string fullName) => throw new NotImplementedException();
        public void PushRemote(string fullName) => throw new NotImplementedException();
        public void ApplyStash(string name, string data) => throw new NotImplementedException();
        public void DeleteStash(string name, string data) => throw new NotImplementedException();
        public void PushSubtree(SubtreeLink data) => throw new NotImplementedException();
        public void SubtreeDetails(SubtreeLink data) => throw new NotImplementedException();
        public bool CanAddSubmodule => throw new NotImplementedException();
    }
}
