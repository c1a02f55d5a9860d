/*
 * These are the repository tab's sidebar actions, each run on one named branch, tag, remote,
 * stash, submodule or subtree. Most confirm with a yes/no notification, then build processes from
 * Repo.Handler and pass them to BeginNewProcessDialog. Others push a dialog onto DialogContainer,
 * with a callback that pops it and refreshes the sidebar when it returns OK. A few call the
 * handler directly and then refresh the sidebar themselves. Text input goes through
 * PromptSidebarText, which only passes on trimmed, non-blank text. All refreshes use the lazily
 * created SidebarVM and are started without being awaited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Properties;
using SourceTree.Repositories;
using SourceTree.Shared;
using SourceTree.ViewModel.Git;
using SourceTree.ViewModel.Hg;

namespace SourceTree.ViewModel.Repositories
{
    /// <summary>
    /// The actions the sidebar starts on this tab, each on one branch, tag, remote, stash, submodule or
    /// subtree, and the sidebar's loading.
    /// </summary>
    public partial class RepoTabViewModel
    {
        /// <summary>
        /// Backing field for SidebarVM. It stays null until the property is first read, and the
        /// view model it holds is built with this tab as its owner.
        /// </summary>
        private SidebarViewModel _sidebarVM;

        /// <summary>
        /// Every refresh in this file goes through this property, so whichever path reads it first
        /// also creates the sidebar view model.
        /// </summary>
        public SidebarViewModel SidebarVM => _sidebarVM ?? (_sidebarVM = new SidebarViewModel(this));

        /// <summary>
        /// Adding a submodule is offered only when the repository has a handler to build the
        /// commands.
        /// </summary>
        public bool CanAddSubmodule => Repo.Handler != null;

        /// <summary>
        /// Activating the tab runs the same path as a refresh that keeps its contents, so a tab
        /// brought forward reloads its sidebar and summary flags.
        /// </summary>
        partial void OnActivated() => OnRefreshed(false);

        /// <summary>
        /// The repository's summary flags (clean, merge/rebase in progress, and the cached flow and LFS
        /// flags the menus test) are read again off the UI thread, where reading one runs the summary.
        /// </summary>
        partial void OnRefreshed(bool clearContents)
        {
            // The reload is started and the task discarded, so this method returns before the
            // sidebar items are replaced.
            _ = SidebarVM.Refresh();
            // The value returned here is thrown away. Returning IsUsingFlow only makes the pool
            // thread read that flag right after the others are forced.
            _ = Task.Run(() => { Repo.ForceCheckSummaryFlags(); return Repo.IsUsingFlow; });
        }

        /// <summary>
        /// The stash's data string is the navigation argument, so the stash view loads it itself.
        /// </summary>
        public void DisplayStash(string data) => NavigateToView(RepoViewMode.Stash, data);

        /// <summary>
        /// A plug-in's stash comes with the process that prints its diff.
        /// </summary>
        public void DisplayStash(string data, IRepoProcess diffProcess)
        {
            // Navigation gets null here, and the next line hands the data and diff process
            // straight to the stash view. Navigating first puts that view on show before it is
            // filled.
            NavigateToView(RepoViewMode.Stash, null);
            StashVM.DisplayStash(data, diffProcess);
        }

        /// <summary>
        /// Tags and bookmarks come through here too, so fullName is any ref the handler's update
        /// processes accept.
        /// </summary>
        public void CheckoutBranch(string fullName, string data) =>
            BeginNewProcessDialog(Repo.Handler.GetUpdateProcesses(Repo.Path, fullName, false), $"Checking out {fullName}", true, true);

        /// <summary>
        /// The suggested local name is the text after the first slash, so "origin/feature/x"
        /// suggests "feature/x". With no slash, IndexOf gives -1 and the whole name is kept.
        /// </summary>
        public void CheckoutRemoteBranch(string fullName) =>
            PromptSidebarText(Labels.CheckoutRemoteBranchTitle, fullName.Substring(fullName.IndexOf('/') + 1), localBranch =>
                BeginNewProcessDialog(Repo.Handler.GetCheckoutBranchProcesses(Repo.Path, fullName, localBranch, true), $"Checking out {fullName} as {localBranch}", true, true));

        public void CheckoutTag(string fullName) => CheckoutBranch(fullName, null);

        public void CheckoutBookmark(string fullName) => CheckoutBranch(fullName, null);

        /// <summary>
        /// The submodule's local path is joined to the repository root and normalised, so "C:\repo"
        /// with "libs\..\sub" becomes "C:\repo\sub" before it reaches the container.
        /// </summary>
        public void OpenSubmodule(SubmoduleRecord record) => Container.AddOrActivate(Path.GetFullPath(Path.Combine(Repo.Path, record.localPath)));

        /// <summary>
        /// The dialog gets SidebarDialogCompleted, so closing it pops it and refreshes the sidebar
        /// only on an OK result.
        /// </summary>
        public void EditSubtree(SubtreeLink data) =>
            PushSidebarDialog(new GitAddEditSubtreeDialogViewModel(Repo, SidebarDialogCompleted, data, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager,
                App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager,
                App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));

        public void DeleteRemote(string fullName)
        {
            // A "no" leaves the remote untouched.
            if (!ConfirmSidebarDelete(fullName))
                return;
            // Some handlers remove a remote through a process and others do it in-process. Only
            // the process path gets a dialog, so the in-process path refreshes the sidebar itself
            // below.
            if (Repo.Handler.IsRemoveRemoteDoneWithProcess())
            {
                BeginNewProcessDialog(Repo.Handler.GetRemoveRemoteProcess(Repo.Path, fullName), $"Removing remote {fullName}", false, true, true);
                return;
            }
            Repo.Handler.RemoveRemote(Repo.Path, fullName);
            _ = SidebarVM.Refresh();
        }

        public void DeleteRemoteBranch(string fullName)
        {
            // The handler takes a list of branch names; wrapping the single name reuses that
            // multi-branch delete.
            if (ConfirmSidebarDelete(fullName))
                BeginNewProcessDialog(Repo.Handler.GetDeleteRemoteBranchesProcesses(Repo.Path, new[] { fullName }, false), $"Deleting {fullName}", false, true, true, null);
        }

        public void DeleteSubtree(SubtreeLink data)
        {
            if (!ConfirmSidebarDelete(data.Prefix))
                return;
            // Subtree links are kept in the repository's saved config, so deleting one means
            // filtering by prefix and saving. Every link with that prefix is removed, not just the
            // first.
            Repo.SubtreeLinks = Repo.SubtreeLinks.Where(l => l.Prefix != data.Prefix).ToList();
            Repo.SaveConfig();
            // Nothing else reports the change, so the sidebar is reloaded here to drop the link.
            _ = SidebarVM.Refresh();
        }

        /// <summary>
        /// A branch with commits its remote lacks asks first; any other opens the pull request at once.
        /// </summary>
        public void CreatePullRequestNoPromptIfNotAhead(string fullName, string remote, string remoteBranch)
        {
            // The branch is looked up by friendly name. A missing branch or one without tracking
            // info gives null, null?.Ahead > 0 is false, and such branches open the request
            // without a prompt.
            var tracking = Repo.Handler.GetBranchesFull(Repo.Path).FirstOrDefault(b => b.FriendlyName == fullName)?.TrackingBranchInfo;
            if (tracking?.Ahead > 0)
                CreatePullRequest(fullName, remote, remoteBranch);
            else
                CreatePullRequestNoPrompt(remote, remoteBranch ?? fullName);
        }

        public void CreatePullRequest(string fullName, string remote, string remoteBranch)
        {
            // On "yes" the remote branch falls back to the local name when none is given, the same
            // as the no-prompt path.
            if (App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmPullRequestTitle, string.Format(Messages.ConfirmPullRequestMsg, fullName, remote)))
                CreatePullRequestNoPrompt(remote, remoteBranch ?? fullName);
        }

        public void DeleteSubmodule(string fullName)
        {
            // The remove processes run only after the generic delete confirmation.
            if (ConfirmSidebarDelete(fullName))
                BeginNewProcessDialog(Repo.Handler.GetRemoveSubmoduleProcesses(Repo.Path, fullName, false), $"Removing submodule {fullName}", true, true);
        }

        public void ChangeSubmoduleSource(SubmoduleRecord data) =>
            PromptSidebarText(Labels.SidebarChangeSourceURL, data.sourceOriginal, source =>
            {
                // The URL arrives trimmed and non-blank from PromptSidebarText. The handler
                // changes it directly with no process dialog, so the sidebar is refreshed by hand.
                Repo.Handler.ChangeSubmoduleSource(Repo.Path, data.localPath, source, data.repoType);
                _ = SidebarVM.Refresh();
            });

        /// <summary>
        /// Prefix, source and refspec all come from the stored link, so the pull targets the source
        /// the link was saved with.
        /// </summary>
        public void PullSubtree(SubtreeLink data) =>
            BeginNewProcessDialog(Repo.Handler.GetPullSubtreeProcess(Repo.Path, data.Prefix, data.SourcePathUrl, data.Refspec, false), $"Pulling subtree {data.Prefix}", true, true);

        /// <summary>
        /// Pushing uses the same stored link fields as pulling.
        /// </summary>
        public void PushSubtree(SubtreeLink data) =>
            BeginNewProcessDialog(Repo.Handler.GetPushSubtreeProcess(Repo.Path, data.Prefix, data.SourcePathUrl, data.Refspec, false), $"Pushing subtree {data.Prefix}", false, false);

        /// <summary>
        /// The notification is titled with the prefix and shows the source URL and the refspec on
        /// separate lines.
        /// </summary>
        public void SubtreeDetails(SubtreeLink data) =>
            App.NotificationsManager.ShowNotificationDialog(data.Prefix, $"{data.SourcePathUrl}\n{data.Refspec}");

        public void MergeSimplePrompt(string fullName, string data)
        {
            // The setting decides whether the merge commits at once; otherwise the enum's zero
            // value is passed. The single name is wrapped in a list for the multi-head merge call.
            if (App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmMergeTitle, string.Format(Messages.ConfirmMergeMsg, fullName)))
                BeginNewProcessDialog(Repo.Handler.GetMergeProcesses(Repo.Path, new List<string> { fullName },
                    Settings.Default.GitCommitMergedChangesImmediately ? MergeOptions.Commit : default(MergeOptions), 0), $"Merging {fullName}", true, true);
        }

        public void RebaseSimplePrompt(string fullName, string data)
        {
            // The current branch is rebased onto the named ref only after the user confirms.
            if (App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmRebaseTitle, string.Format(Messages.ConfirmRebaseMsg, fullName)))
                BeginNewProcessDialog(Repo.Handler.GetRebaseProcess(Repo.Path, fullName), $"Rebasing onto {fullName}", true, true);
        }

        /// <summary>
        /// The pull dialog opens with the remote preselected. PullRemote passes null for data.
        /// </summary>
        public void PullFromRemoteBranch(string remote, string data) =>
            PushSidebarDialog(new GitPullDialogViewModel(Repo, remote, data, SidebarDialogCompleted, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager,
                App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager,
                App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));

        /// <summary>
        /// PushRemote calls this with null branch names and only the remote set.
        /// </summary>
        public void PushBranch(string fullName, string remote, string remoteBranch) =>
            PushSidebarDialog(new GitPushDialogViewModel(Repo, remote, fullName, remoteBranch, SidebarDialogCompleted, Container, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager,
                App.TraceManager, App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager,
                App.DiffViewManager, App.ChangeSetViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));

        /// <summary>
        /// No remote branch stops tracking.
        /// </summary>
        public void SetTrackingBranch(string fullName, string remoteBranch) =>
            BeginNewProcessDialog(remoteBranch == null
                ? Repo.Handler.GetGeneralRepoProcess(new List<string> { "branch", "--unset-upstream", fullName }, Repo.Path)
                : Repo.Handler.GetSetTrackingBranchProcess(Repo.Path, fullName, remoteBranch), $"Tracking {remoteBranch ?? Labels.SidebarTrackNone}", false, true);

        /// <summary>
        /// The working copy's differences from the given commit, shown as the process's output.
        /// </summary>
        public void DiffAgainstCurrent(string data) =>
            BeginNewProcessDialog(Repo.Handler.GetFileDiffAgainstBaseProcess(Repo.Path, new List<string>(), data, default(DiffOptions), 3), $"Diff against {data}", false, false, false, null, true);

        /// <summary>
        /// The prompt starts with the current name. A cancelled or blank answer runs nothing, and
        /// the new name arrives trimmed.
        /// </summary>
        public void RenameBranch(string fullName) =>
            PromptSidebarText(Labels.RenameBranchTitle, fullName, newName =>
                BeginNewProcessDialog(Repo.Handler.GetRenameBranchProcess(Repo.Path, fullName, newName), $"Renaming {fullName} to {newName}", false, true));

        public void ResetHgNewBranch(string fullName)
        {
            // The reset process takes only the repository path; fullName appears only in the
            // message and the title.
            if (App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmResetHgNewBranchTitle, string.Format(Messages.ConfirmResetHgNewBranchMsg, fullName)))
                BeginNewProcessDialog(Repo.Handler.GetResetBranchProcess(Repo.Path), $"Resetting {fullName}", true, true);
        }

        /// <summary>
        /// Git deletes the branch, asking again to force it when it is not merged; Mercurial closes it.
        /// </summary>
        public void DeleteBranch(string fullName, string data)
        {
            if (!ConfirmSidebarDelete(fullName))
                return;
            // Every repository type other than Git takes the close path, which also gets the
            // sidebar data and the current revision.
            if (Repo.RepoType != RepoType.Git)
            {
                BeginNewProcessDialog(Repo.Handler.GetCloseBranchProcesses(Repo.Path, fullName, data, Repo.CurrentRevision), $"Closing {fullName}", true, true);
                return;
            }
            // The first attempt runs without force, and its return code reaches the callback
            // below.
            BeginNewProcessDialog(Repo.Handler.GetDeleteLocalBranchesProcess(Repo.Path, new List<string> { fullName }, false), $"Deleting {fullName}", false, true, false, code =>
            {
                // Any non-OK code leads to the second question, whatever the cause. A "yes" reruns
                // the same delete with force set; a "no" leaves the branch in place.
                if (code != AbstractDialogViewModel.ReturnCodeOk && App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmDeleteTitle, string.Format(Messages.ConfirmForceDeleteBranchMsg, fullName)))
                    BeginNewProcessDialog(Repo.Handler.GetDeleteLocalBranchesProcess(Repo.Path, new List<string> { fullName }, true), $"Deleting {fullName}", false, true);
            });
        }

        /// <summary>
        /// Tag details are fetched synchronously from the handler before the notification opens.
        /// </summary>
        public void TagDetails(string fullName) => App.NotificationsManager.ShowNotificationDialog(fullName, Repo.Handler.GetTagDetails(Repo.Path, fullName));

        /// <summary>
        /// Only this tag's name is passed as what to push to the chosen remote.
        /// </summary>
        public void PushTag(string fullName, string remote) =>
            BeginNewProcessDialog(Repo.Handler.GetPushProcess(Repo.Path, remote, fullName), $"Pushing {fullName} to {remote}", false, false, true);

        public void DeleteTag(string fullName)
        {
            // The tag is removed only after the generic delete confirmation.
            if (ConfirmSidebarDelete(fullName))
                BeginNewProcessDialog(Repo.Handler.GetRemoveTagProcess(Repo.Path, fullName), $"Deleting {fullName}", false, true);
        }

        /// <summary>
        /// Prune, all-tags and overwrite-local-tags are read from the global settings on each call,
        /// not from the tab.
        /// </summary>
        public void FetchRemote(string fullName, string branch = null) =>
            BeginNewProcessDialog(Repo.Handler.GetFetchProcesses(Repo.Path, fullName, branch, Settings.Default.GitFetchPrune, Settings.Default.GitFetchAllTags, Settings.Default.GitOverwriteLocalTags),
                $"Fetching from {fullName}", false, true, true, null);

        public void PullRemote(string fullName)
        {
            // Git reuses the pull dialog with only the remote set; other types open the Mercurial
            // pull dialog with the remote preselected.
            if (Repo.RepoType == RepoType.Git)
                PullFromRemoteBranch(fullName, null);
            else
                PushSidebarDialog(new HgPullDialogViewModel(Repo, SidebarDialogCompleted, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager,
                    App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager,
                    App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager) { SelectedRemote = fullName });
        }

        public void PushRemote(string fullName)
        {
            // Git reuses the push dialog with only the remote set; other types open the Mercurial
            // push dialog with the remote preselected.
            if (Repo.RepoType == RepoType.Git)
                PushBranch(null, fullName, null);
            else
                PushSidebarDialog(new HgPushDialogViewModel(Repo, SidebarDialogCompleted, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager,
                    App.Dispatcher, App.AccountManager, App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager,
                    App.DiffViewManager, App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager) { SelectedRemote = fullName });
        }

        public void ApplyStash(string name, string data)
        {
            // Only the wording changes between stash and shelf; the same apply process runs for
            // both repository types.
            var isGit = Repo.RepoType == RepoType.Git;
            if (App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(isGit ? Messages.ConfirmApplyStashTitle : Messages.ConfirmApplyShelfTitle,
                    string.Format(isGit ? Messages.ConfirmApplyStashMsg : Messages.ConfirmApplyShelfMsg, name)))
                BeginNewProcessDialog(Repo.Handler.GetApplyStashProcess(Repo.Path, data, false, StashApplyOptions.None), $"Applying {name}", true, false);
        }

        public void DeleteStash(string name, string data)
        {
            if (!App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmDeleteTitle,
                    string.Format(Repo.RepoType == RepoType.Git ? Messages.ConfirmDeleteStashMsg : Messages.ConfirmDeleteShelfMsg, name)))
                return;
            // The stash is deleted in-process with no process dialog, so the sidebar is refreshed
            // afterwards.
            Repo.Handler.DeleteStash(Repo.Path, data);
            _ = SidebarVM.Refresh();
        }

        /// <summary>
        /// Shared by every sidebar delete: one generic title, with the item's name put into the
        /// message.
        /// </summary>
        private bool ConfirmSidebarDelete(string name) =>
            App.NotificationsManager.ShowNotificationDialogWithYesConfirmation(Messages.ConfirmDeleteTitle, string.Format(Messages.ConfirmDeleteMsg, name));

        /// <summary>
        /// Dialogs stack on the tab's container. The callbacks below pop the top dialog, not this
        /// one by reference.
        /// </summary>
        private void PushSidebarDialog(AbstractDialogViewModel dialog) => DialogContainer.PushDialog(dialog);

        /// <summary>
        /// The pull, push and subtree dialogs run their own processes; the tab only takes them off and shows the result.
        /// </summary>
        private void SidebarDialogCompleted(AbstractDialogViewModel dialog, int returnCode)
        {
            // The dialog is popped before the result is checked, so a cancel also closes it; only
            // OK triggers a refresh.
            DialogContainer.PopDialog();
            if (returnCode == AbstractDialogViewModel.ReturnCodeOk)
                _ = SidebarVM.Refresh();
        }

        private void PromptSidebarText(string title, string text, Action<string> confirmed) =>
            PushSidebarDialog(new InputDialogViewModel(Repo, (dialog, returnCode) =>
                {
                    DialogContainer.PopDialog();
                    // The cast holds because this callback is only given to the
                    // InputDialogViewModel created here. The text is read even on cancel but used
                    // only on OK.
                    var value = ((InputDialogViewModel)dialog).TextValue;
                    // IsNullOrWhiteSpace also covers null. "  dev  " reaches the action as "dev",
                    // and "   " runs nothing.
                    if (returnCode == AbstractDialogViewModel.ReturnCodeOk && !string.IsNullOrWhiteSpace(value))
                        confirmed(value.Trim());
                }, title, text, null, App.CustomActionsManager, App.SchedulerManager, App.RepositoryManager, App.TraceManager, App.Dispatcher, App.AccountManager,
                App.FailureHandler, App.DvcsManager, App.RepositoryMonitorManager, App.FileListViewManager, App.FileListContainerViewManager, App.DiffViewManager,
                App.ConfigurationManager, App.ProcessDialogViewManager, App.ChangeSetViewManager, App.NotificationsManager));
    }
}
