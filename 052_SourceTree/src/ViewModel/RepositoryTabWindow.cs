/*
 * Defines the contracts for a repository tab's view model. IRepoTabBaseViewModel is the command
 * surface, mostly actions with a same-stem CanExecute check, covering staging, conflict
 * resolution, branches, tags, rebases, stashes, flow, large-file operations, submodules and
 * subtrees. IRepoTabViewModel adds the repository model, log view model, current view, activation,
 * refresh and the process-dialog overloads. ISideBarRoot describes a sidebar section,
 * IStashViewModel the stash view, and the struct and enums carry sidebar data, ignore choices and
 * log ordering.
 */
using System;
using System.Collections.Generic;
using System.Interfaces;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Atlassian.Utilities;
using Atlassian.Utilities.Attributes;

using ReactiveUI;

using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.Utils;
using SourceTree.View.Utils;
using SourceTree.ViewModel;
using SourceTree.ViewModel.FileLists;
using SourceTree.ViewModel.Flow;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.UrlActions;
using SourceTree.ViewModel.Utils;

namespace SourceTree.ViewModel {
	// An interface to ensure we expose the required behavior
	public interface IRepoTabBaseViewModel {
		/// <summary>
		/// Settable, so the dialog container can be replaced after the tab object is constructed.
		/// </summary>
		IRepoDialogContainer DialogContainer { get; set; }

		void ShowCommitInLog(string theCommit, bool b, bool b1);

		void ShowCommitInLog(string theCommit, bool b);
		void CreatePullRequestNoPrompt(string pushRemote, string s);
		void CreatePullRequest();

		/// <summary>
		/// The bool CanExecute members line up by name with the action members, such as
		/// CanExecuteStage with Stage, matching the can-execute and execute pair of a WPF ICommand.
		/// </summary>
		bool CanExecuteStage();
		bool CanExecuteUnstage();
		bool CanExecuteRemove();
		void Stage();
		void Unstage();
		void Remove();
		void AddRemove();
		void LogSelected();

		bool CanExecuteLogSelected();
		bool CanExecuteBlameSelected();
		bool CanExecuteOpenSelection();
		bool CanExecuteOpenSelectionAtCommit();
		void OpenSelectionAtCommit();
		bool CanExecuteCopyPath();
		bool CanExecuteExternalDiff();
		bool CanExecuteExternalDiffOrMerge();
		bool CanExecuteResetFileToCommit();
		void ResetFileToCommit();
		void BlameSelected();
		void OpenSelection(bool recursive = true, bool isDoubleClick = false);
		void CopyPath();
		void ExternalDiff();
		void ExternalDiffOrMerge();
		bool CanExecuteTrackInGitLfs();
		void TrackInGitLfs();
		bool CanExecuteToggleStaging();
		/// <summary>
		/// Overloaded for a single record or for a sequence of records.
		/// </summary>
		void ToggleStaging(IFileStatusRecord fileStatusRecord);
		void ToggleStaging(IEnumerable<IFileStatusRecord> fileStatusRecords);
		bool CanExecuteDiscardSelected();
		void DiscardSelected();
		bool CanExecuteResolveAction();
		void ResolveExtMerge();
		void ResolveUsingTheirs();
		bool CanExecuteResolveRestartUnresolveAction();
		void ResolveRestartMerge();
		void ResolveUsingMine();
		void ResolveMarkResolved();
		void ResolveMarkUnresolved();
		bool CanExecuteAbortMerge();

		void SelectBranch(string localBranch);
		/// <summary>
		/// Stage and Unstage come in a void form that cannot be awaited and an awaitable
		/// Task&lt;int&gt; form; only the async form hands a result back to the caller.
		/// </summary>
		void Stage(IEnumerable<IFileStatusRecord> filesToStage);

		Task<int> StageAsync(IEnumerable<IFileStatusRecord> files);

		void Unstage(IEnumerable<IFileStatusRecord> filesToUnstage);
		Task<int> UnstageAsync(IEnumerable<IFileStatusRecord> files);
		void TagSelected();

		void Commit();

		void CommitAll();

		void LogFile(string filepath);

		bool CanExecuteFetch();
		bool CanExecuteCommitSelected();
		void CommitSelected();
		void BranchSelected();
		bool CanExecuteCheckoutSelected();
		void CheckoutSelected();
		void Checkout();

		bool CanExecuteBranchSelected();

		bool CanExecuteTagSelected();

		void Discard();

		bool CanExecuteCreateStash();
		void CreateStash();

		void Fetch();

		void Pull();

		void Push();

		void Branch();

		void Merge();

		void MergeSelected();

		void AbortMerge();

		bool CanExecuteMergeSelected();

		void RebaseSelected();

		bool CanExecuteRebaseSelected();

		void Tag();

		void Terminal();

		void AbortRebase();

		void ContinueRebase();

		bool CanExecuteContinueAbortRebase();

		bool CanExecuteResetToCommit();
		void ResetToCommit();

		void Ignore();

		bool CanExecuteIgnore();

		void ContinueGraft();

		void AbortGraft();
		bool CanExecuteContinueAbortGraft();
		IEnumerable<string> SelectedCommits(bool b);
		IEnumerable<string> SelectedFiles(bool b);

		void ReverseCommit();

		void CherryPick();

		void StopTracking();
		bool CanExecuteStopTracking();
		void ApplyPatch();
		void CreatePatch();
		void ShowInExplorer();

		void ShowRepoFolderInExplorer();

		void FlowNextAction();

		void FlowInitialise();

		bool CanExecuteFlowInitialise();

		bool CanExecuteFlowStartFinish();
		void FlowStartFeature();
		void FlowFinishFeature();
		void FlowStartRelease();
		void FlowFinishRelease();
		void FlowStartHotfix();
		void FlowFinishHotfix();
		bool CanExecuteGitLfsInit();
		void GitLfsInit();
		bool IsStagingViewEnabled();
		void GitLfsFetch();
		bool CanExecuteGitLfsOperation();
		void GitLfsPull();
		void GitLfsCheckout();
		void GitLfsPrune();

		void AddSubmodule();

		void AddLinkSubtree();
		void Archive();
		bool CanExecuteArchiveSelected();

		void ArchiveSelected();

		void InteractiveRebase();
		void InteractiveRebaseFromCommit();

		bool CanExecuteDiscard();

		void RepoSettings();
		void RepoDetails();

		bool CanExecuteCherryPick();

		bool CanExecuteReverseCommit();
		void GitLfsEditTracking();

		/// <summary>
		/// The second overload also takes the process to use for producing the diff.
		/// </summary>
		void DisplayStash(string data);

		void DisplayStash(string data, IRepoProcess diffProcess);

		void BenchmarkRepo();

		void CheckoutBranch(string fullName, string data);

		void CheckoutRemoteBranch(string fullName);

		void CheckoutTag(string fullName);

		void CheckoutBookmark(string fullName);

		void OpenSubmodule(SubmoduleRecord record);

		void EditSubtree(SubtreeLink data);

		void DeleteRemote(string fullName);

		void DeleteRemoteBranch(string fullName);

		void DeleteSubtree(SubtreeLink data);

		void CreatePullRequestNoPromptIfNotAhead(string fullName, string remote, string remoteBranch);

		void CreatePullRequest(string fullName, string remote, string remoteBranch);

		void DeleteSubmodule(string fullName);

		void ChangeSubmoduleSource(SubmoduleRecord data);

		void PullSubtree(SubtreeLink data);

		void MergeSimplePrompt(string fullName, string data);

		void RebaseSimplePrompt(string fullName, string data);

		void PullFromRemoteBranch(string remote, string data);

		void PushBranch(string fullName, string remote, string remoteBranch);

		void SetTrackingBranch(string fullName, string remoteBranch);

		void DiffAgainstCurrent(string data);

		void RenameBranch(string fullName);

		void ResetHgNewBranch(string fullName);

		void DeleteBranch(string fullName, string data);

		void TagDetails(string fullName);

		void PushTag(string fullName, string remote);

		void DeleteTag(string fullName);

		void FetchRemote(string fullName, string branch = null);

		void PullRemote(string fullName);

		void PushRemote(string fullName);

		void ApplyStash(string name, string data);

		void DeleteStash(string name, string data);
		void PushSubtree(SubtreeLink data);
		void SubtreeDetails(SubtreeLink data);
		/// <summary>
		/// Unlike the method-style checks above, this one is a property, so bindings can read it
		/// directly.
		/// </summary>
		bool CanAddSubmodule { get; }
	}

	/// <summary>
	/// Extends IEquatable&lt;string&gt;, so a tab can be compared with a plain string through
	/// Equals(string), and IDisposable, so whoever removes a tab has to dispose it.
	/// </summary>
	public interface IRepoTabViewModel : IRepoTabBaseViewModel, IBaseTabViewModel, IDisposable, IEquatable<string> {
		Repository Repo {get;} // Model
		ILogViewModel LogVM { get; set; }
		RepoViewMode CurrentRepoView {get; set;} // tab's current view
		bool OpenedFromClone { get; set; }

		/// <summary>
		/// Takes the same view mode and view data pair that AddOrActivate and OpenRepoInTab accept
		/// on the tab container.
		/// </summary>
		void NavigateToView(RepoViewMode atView, string viewData);

		bool IsSameRepository(string repoPath);

		/// <summary>
		/// The Task&lt;int&gt; overloads return the result to the awaiting caller, while the void
		/// overloads below instead accept an Action&lt;int&gt; postAction.
		/// </summary>
		Task<int> BeginNewProcessDialogAsync(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate);

		Task<int> BeginNewProcessDialogAsync(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool forceFullOutput);

		/// <summary>
		/// The single-process void overloads step down by dropping trailing parameters:
		/// forceFullOutput, then postAction, then refreshRemotes; the sequence overloads have no
		/// form that keeps refreshRemotes without postAction.
		/// </summary>
		void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction, bool forceFullOutput);

		void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction);

		void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes);

		void BeginNewProcessDialog(IRepoProcess process, string summaryText, bool wcWillUpdate, bool logWillUpdate);

		void BeginNewProcessDialog(IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction, bool forceFullOutput);

		void BeginNewProcessDialog(IEnumerable<IRepoProcess> procs, string summaryText, bool wcWillUpdate, bool logWillUpdate, bool refreshRemotes, Action<int> postAction);

		void BeginNewProcessDialog(IEnumerable<IRepoProcess> processes, string summaryText, bool wcWillUpdate, bool logWillUpdate);

		void SaveState();

		void Activate();

		void Deactivate();

		void Refresh(bool clearContents);

		void NotifyNoRemotes();

		bool CheckRebaseBeforeAction();
	}

	// An interface to ensure we expose the required behavior
	[ExperimentalApi]
	public interface ISideBarRoot {
		/// <summary>
		/// SubType is a string tag for the section; nodes are produced asynchronously per
		/// repository, a WPF ContextMenu is supplied per node, and Selected receives both the
		/// selected node and the current tab.
		/// </summary>
		string SubType { get; }
		Task<IEnumerable<TreeViewNode>> GetTreeViewNodesTask(Repository repository);
		ContextMenu GetContextMenu(SidebarNode sidebarNode);
		void Selected(SidebarNode sidebarNode, IRepoTabBaseViewModel currentTab);
	}

	/// <summary>
	/// Adds IFileItemSelected and holds two diff view models, DiffVM and SelectedDiffVM, alongside
	/// activation, refresh and selection queries shaped like those on the repository tab.
	/// </summary>
	public interface IStashViewModel : IFileItemSelected {
		void Activate();
		void Deactivate();
		void Refresh(bool clearContents);
		void ExternalDiff();
		void DisplayStash(string stashName);
		void DisplayStash(string name, IRepoProcess diffProcess);
		IDiffViewModel DiffVM { get; }
		IDiffViewModel SelectedDiffVM { get; }
		IEnumerable<string> SelectedFiles(bool recursive);
		IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive);
		Repository Repository { get; }
	}

	/// <summary>
	/// A mutable struct with public fields: it is copied on assignment, so setting a field on a
	/// copy leaves the original unchanged, and default(SidebarFetchData) has every field null.
	/// </summary>
	public struct SidebarFetchData {
		public IEnumerable<TreeViewNode> SidebarNodes;
		public Dictionary<string, string> Remotes;
		public List<string> RemoteBranches;
		public IEnumerable<TreeViewNode> Submodules;
	}

	/// <summary>
	/// As with each enum here, the first member has value 0 and is what an unassigned field holds:
	/// Local, Exact and DateOrder respectively.
	/// </summary>
	public enum IgnoreScope {
		Local,
		Global
	}

	public enum IgnoreMode {
		Exact,
		Extension,
		BelowFolder,
		Custom
	}

	public enum LogOrder {
		DateOrder,
		AncestorOrder
	}
}
