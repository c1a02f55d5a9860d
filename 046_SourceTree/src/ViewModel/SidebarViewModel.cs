/*
 * Builds and holds the sidebar tree for one repository tab, and routes the sidebar's clicks and
 * menu commands to that tab or to plug-in roots. Refresh reads the labels, branches, remotes,
 * stashes, subtrees and submodules on a worker thread through Fetch, then rebuilds SidebarNodes
 * while keeping each heading's expanded state. Every menu command acts on ContextMenuNode and is
 * disabled while it is null, so the view has to set that node before a command runs. Stash
 * commands and clicks on plug-in entries go to a matching plug-in root first and fall back to the
 * tab's own action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Model.Dvcss;
using SourceTree.Shared;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The repository sidebar: branches, tags, remotes, stashes, submodules, subtrees and the plug-ins'
    /// roots, with the commands its context menus start on the current tab.
    /// </summary>
    public class SidebarViewModel : ReactiveObject
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(SidebarViewModel));
        private Dictionary<string, string> _remotes = new Dictionary<string, string>();
        private List<string> _remoteBranches = new List<string>();
        private SidebarNode _contextMenuNode;
        /// <summary>
        /// Incremented on each Refresh, so that a load can tell whether a newer load has started
        /// since it began.
        /// </summary>
        private int _loadVersion;

        public SidebarViewModel(IRepoTabViewModel tab)
        {
            Tab = tab;
            // Each command reads ContextMenuNode when it runs, not when it is built.
            SidebarCheckoutCommand = NodeCommand(Checkout);
            SidebarMergeCommand = NodeCommand(n => Tab.MergeSimplePrompt(n.FullName, n.Data));
            SidebarRebaseCommand = NodeCommand(n => Tab.RebaseSimplePrompt(n.FullName, n.Data));
            // The tracked commands are enabled only when the node's BranchInfo carries tracking
            // information.
            SidebarFetchBranchCommand = TrackedCommand((n, t) => Tab.FetchRemote(t.Remote, t.Branch));
            SidebarPullTrackedBranchCommand = TrackedCommand((n, t) => Tab.PullFromRemoteBranch(t.Remote, t.Branch));
            SidebarPushTrackedBranchCommand = TrackedCommand((n, t) => Tab.PushBranch(n.FullName, t.Remote, t.Branch));
            // The parameter is the chosen remote. The tracked branch name is passed only when that
            // remote is the tracked one, and null is passed otherwise.
            SidebarPushBranchToRemoteCommand = NodeCommand((n, p) => Tab.PushBranch(n.FullName, (string)p, Tracking(n)?.Remote == (string)p ? Tracking(n)?.Branch : null));
            SidebarTrackBranchCommand = NodeCommand((n, p) => Tab.SetTrackingBranch(n.FullName, (string)p));
            SidebarDiffAgainstCurrentCommand = NodeCommand(n => Tab.DiffAgainstCurrent(n.Data));
            SidebarRenameBranchCommand = NodeCommand(n => Tab.RenameBranch(n.FullName));
            SidebarDeleteBranchCommand = NodeCommand(DeleteBranch);
            // Nodes with no tracking information pass null for both the remote and the branch.
            SidebarCreatePullRequestFromLocalBranchCommand = NodeCommand(n => Tab.CreatePullRequestNoPromptIfNotAhead(n.FullName, Tracking(n)?.Remote, Tracking(n)?.Branch));
            SidebarTagDetailsCommand = NodeCommand(n => Tab.TagDetails(n.FullName));
            SidebarPushTagToRemoteCommand = NodeCommand((n, p) => Tab.PushTag(n.FullName, (string)p));
            SidebarDeleteTagCommand = NodeCommand(n => Tab.DeleteTag(n.FullName));
            SidebarFetchRemoteCommand = NodeCommand(n => Tab.FetchRemote(n.FullName));
            SidebarPullRemoteCommand = NodeCommand(n => Tab.PullRemote(n.FullName));
            SidebarPushRemoteCommand = NodeCommand(n => Tab.PushRemote(n.FullName));
            SidebarDeleteRemoteCommand = NodeCommand(n => Tab.DeleteRemote(n.FullName));
            // Fetch stores the remote name in CustomData and the branch name without the remote
            // prefix in Name.
            SidebarPullRemoteBranchCommand = NodeCommand(n => Tab.PullFromRemoteBranch((string)n.CustomData, n.Name));
            SidebarDeleteRemoteBranchCommand = NodeCommand(n => Tab.DeleteRemoteBranch(n.FullName));
            SidebarCreatePullRequestFromRemoteBranchCommand = NodeCommand(n => Tab.CreatePullRequest(n.FullName, (string)n.CustomData, n.Name));
            SidebarApplyStashCommand = NodeCommand(ApplyStash);
            // A plug-in's own delete-stash item, when there is one, runs in place of the built-in
            // delete.
            SidebarDeleteStashCommand = NodeCommand(n => { if (!RunExtensionMenuItem(n, "deletestash")) Tab.DeleteStash(n.Name, n.Data); });
            SidebarOpenSubmoduleCommand = NodeCommand(n => Tab.OpenSubmodule((SubmoduleRecord)n.CustomData));
            SidebarDeleteSubmoduleCommand = NodeCommand(n => Tab.DeleteSubmodule(n.FullName));
            SidebarChangeSubmoduleSourceCommand = NodeCommand(n => Tab.ChangeSubmoduleSource((SubmoduleRecord)n.CustomData));
            SidebarPullSubtreeCommand = NodeCommand(n => Tab.PullSubtree((SubtreeLink)n.CustomData));
            SidebarPushSubtreeCommand = NodeCommand(n => Tab.PushSubtree((SubtreeLink)n.CustomData));
            SidebarSubtreeDetailsCommand = NodeCommand(n => Tab.SubtreeDetails((SubtreeLink)n.CustomData));
            SidebarEditSubtreeCommand = NodeCommand(n => Tab.EditSubtree((SubtreeLink)n.CustomData));
            SidebarDeleteSubtreeCommand = NodeCommand(n => Tab.DeleteSubtree((SubtreeLink)n.CustomData));
        }

        public IRepoTabViewModel Tab { get; }

        public Repository Repo => Tab.Repo;

        /// <summary>
        /// The DVCS is looked up again on each access, based on the repository's type.
        /// </summary>
        public IDvcs Dvcs => AppRoot.Current.DvcsManager.GetDvcs(Repo.RepoType);

        /// <summary>
        /// Gives an empty sequence when no plug-in roots are registered.
        /// </summary>
        public IEnumerable<ISideBarRoot> ExtenstionSideBarRoots => AppRoot.Current.SideBarRoots ?? Enumerable.Empty<ISideBarRoot>();

        /// <summary>
        /// The tree's top-level headings; each holds its entries as children.
        /// </summary>
        public ObservableCollection<TreeViewNode> SidebarNodes { get; } = new ObservableCollection<TreeViewNode>();

        /// <summary>
        /// Remote names and their URLs.
        /// </summary>
        public Dictionary<string, string> Remotes
        {
            get => _remotes;
            private set => this.RaiseAndSetIfChanged(ref _remotes, value);
        }

        public List<string> RemoteBranches
        {
            get => _remoteBranches;
            private set => this.RaiseAndSetIfChanged(ref _remoteBranches, value);
        }

        /// <summary>
        /// The node the open context menu was built for; the commands act on it.
        /// </summary>
        public SidebarNode ContextMenuNode
        {
            get => _contextMenuNode;
            set => this.RaiseAndSetIfChanged(ref _contextMenuNode, value);
        }

        public bool CanAddSubmodule => Tab.CanAddSubmodule;

        public bool AddLinkSubtreeMenuVisible => Repo.RepoType == RepoType.Git;

        public ICommand SidebarCheckoutCommand { get; }
        public ICommand SidebarMergeCommand { get; }
        public ICommand SidebarRebaseCommand { get; }
        public ICommand SidebarFetchBranchCommand { get; }
        public ICommand SidebarPullTrackedBranchCommand { get; }
        public ICommand SidebarPushTrackedBranchCommand { get; }
        public ICommand SidebarPushBranchToRemoteCommand { get; }
        public ICommand SidebarTrackBranchCommand { get; }
        public ICommand SidebarDiffAgainstCurrentCommand { get; }
        public ICommand SidebarRenameBranchCommand { get; }
        public ICommand SidebarDeleteBranchCommand { get; }
        public ICommand SidebarCreatePullRequestFromLocalBranchCommand { get; }
        public ICommand SidebarTagDetailsCommand { get; }
        public ICommand SidebarPushTagToRemoteCommand { get; }
        public ICommand SidebarDeleteTagCommand { get; }
        public ICommand SidebarFetchRemoteCommand { get; }
        public ICommand SidebarPullRemoteCommand { get; }
        public ICommand SidebarPushRemoteCommand { get; }
        public ICommand SidebarDeleteRemoteCommand { get; }
        public ICommand SidebarPullRemoteBranchCommand { get; }
        public ICommand SidebarDeleteRemoteBranchCommand { get; }
        public ICommand SidebarCreatePullRequestFromRemoteBranchCommand { get; }
        public ICommand SidebarApplyStashCommand { get; }
        public ICommand SidebarDeleteStashCommand { get; }
        public ICommand SidebarOpenSubmoduleCommand { get; }
        public ICommand SidebarDeleteSubmoduleCommand { get; }
        public ICommand SidebarChangeSubmoduleSourceCommand { get; }
        public ICommand SidebarPullSubtreeCommand { get; }
        public ICommand SidebarPushSubtreeCommand { get; }
        public ICommand SidebarSubtreeDetailsCommand { get; }
        public ICommand SidebarEditSubtreeCommand { get; }
        public ICommand SidebarDeleteSubtreeCommand { get; }

        /// <summary>
        /// A click shows the entry: the working copy, a stash, or the commit a branch or tag points at.
        /// </summary>
        public void NotifyClicked(SidebarNode node)
        {
            // A plug-in root whose SubType matches the node takes the click in place of the
            // built-in handling.
            var root = ExtensionRoot(node);
            if (root != null)
            {
                root.Selected(node, Tab);
                return;
            }
            // Remote, submodule, subtree and heading nodes do nothing on a single click.
            switch (node.Type)
            {
                case SidebarNodeType.FileStatus:
                    Tab.NavigateToView(RepoViewMode.FileStatus, null);
                    break;
                case SidebarNodeType.Stash:
                    Tab.DisplayStash(node.Data);
                    break;
                case SidebarNodeType.Branch:
                case SidebarNodeType.Bookmark:
                case SidebarNodeType.Tag:
                case SidebarNodeType.RemoteBranch:
                    Tab.ShowCommitInLog(node.Data, true);
                    break;
            }
        }

        /// <summary>
        /// A double click checks out a branch, tag or bookmark, opens a submodule and applies a stash.
        /// </summary>
        public void NotifyDoubleClicked(SidebarNode node)
        {
            switch (node.Type)
            {
                case SidebarNodeType.Submodule:
                    Tab.OpenSubmodule((SubmoduleRecord)node.CustomData);
                    break;
                case SidebarNodeType.Stash:
                    ApplyStash(node);
                    break;
                // Checkout acts only on branches, remote branches, tags and bookmarks, so other
                // types do nothing here. Plug-in roots are not consulted on a double click.
                default:
                    Checkout(node);
                    break;
            }
        }

        /// <summary>
        /// Reads the repository's entries off the UI thread and then shows them, the plug-ins' roots last.
        /// A load that a later one overtook is dropped.
        /// </summary>
        public async Task Refresh()
        {
            // For example, loads started as 1 and then 2 both run, but when load 1 finishes and
            // _loadVersion is already 2, it returns without touching the tree.
            var version = ++_loadVersion;
            try
            {
                // Fetch runs on the thread pool, while the awaits return to the caller's context
                // before the tree is changed.
                var data = await Task.Run(() => Fetch());
                var extensionNodes = new List<TreeViewNode>();
                // Plug-in roots are queried one after another. Their nodes follow the submodules
                // heading.
                foreach (var root in ExtenstionSideBarRoots)
                    extensionNodes.AddRange(await root.GetTreeViewNodesTask(Repo));
                if (version != _loadVersion)
                    return;
                // A node's identity is its sidebar type and its name. For a node that is not a
                // SidebarNode the type part is empty.
                string Key(TreeViewNode n) => (n as SidebarNode)?.Type + "/" + n.Name;
                // The expansion states are captured before Clear. When several nodes share a key,
                // the first one's state is kept.
                var expanded = SidebarNodes.SelectMany(n => n.Flatten()).GroupBy(Key).ToDictionary(g => g.Key, g => g.First().IsExpanded);
                SidebarNodes.Clear();
                foreach (var node in data.SidebarNodes.Concat(data.Submodules).Concat(extensionNodes))
                {
                    // A node that was seen before keeps its state. A new heading starts expanded
                    // only if it has children, and new inner nodes start collapsed.
                    foreach (var n in node.Flatten().Reverse().Where(n => n == node || n.HasChildren))
                        n.IsExpanded = expanded.TryGetValue(Key(n), out var wasExpanded) ? wasExpanded : n == node && node.HasChildren;
                    SidebarNodes.Add(node);
                }
                // Remotes and RemoteBranches are replaced only after the tree has been rebuilt,
                // and only by a load that was not overtaken.
                Remotes = data.Remotes;
                RemoteBranches = data.RemoteBranches;
            }
            catch (Exception e)
            {
                // A failure is logged and not rethrown. Remotes and RemoteBranches then keep their
                // earlier values.
                Logger.LogError(e, "Unable to load the sidebar of {0}", Repo.Path);
            }
        }

        private SidebarFetchData Fetch()
        {
            var handler = Repo.Handler;
            var path = Repo.Path;
            var isGit = Repo.RepoType == RepoType.Git;
            // Every label is indexed by its type and name, so that tags and remote branches can be
            // resolved to a commit SHA.
            var commits = handler.GetLabelsByRevision(path, false, false).SelectMany(p => p.Value).ToLookup(l => (l.Type, l.Label), l => l.CommitSHA);
            var branches = handler.GetBranchesFull(path).ToList();
            var remotes = handler.GetRemoteRepositories(path);
            // Only Git lists remote branches. Under other types each remote is shown without
            // children.
            var remoteBranches = isGit ? handler.GetRemoteBranches(path).ToList() : new List<string>();
            // Local branch nodes keep their BranchInfo in CustomData, which Tracking reads later.
            var localBranches = branches.Where(b => b.LabelType == LabelType.Branch)
                .Select(b => new SidebarNode(SidebarNodeType.Branch, b.FriendlyName) { Data = b.Commit, LinkedBranch = b.TrackingBranchInfo?.RemoteBranchForPull, CustomData = b })
                .ToList();
            // Outside Git, a new branch that has no commit yet is missing from the branch list, so
            // it is added pointing at the current revision.
            if (!isGit && Repo.IsNewBranch && localBranches.All(b => b.Name != Repo.CurrentBranch))
                localBranches.Add(new SidebarNode(SidebarNodeType.Branch, Repo.CurrentBranch) { Data = Repo.CurrentRevision });
            var nodes = new List<TreeViewNode>
            {
                Root(SidebarNodeType.FileStatus, Labels.SidebarWorkspace, new[] { new SidebarNode(SidebarNodeType.FileStatus, Labels.SidebarFileStatus) }),
                Root(SidebarNodeType.Branch, Labels.SidebarBranches, localBranches),
            };
            if (!isGit)
                nodes.Add(Root(SidebarNodeType.Bookmark, Labels.SidebarBookmarks, branches.Where(b => b.LabelType == LabelType.Bookmark)
                    .Select(b => new SidebarNode(SidebarNodeType.Bookmark, b.FriendlyName) { Data = b.Commit })));
            // A tag that has no commit in the lookup keeps its own name as Data.
            nodes.Add(Root(SidebarNodeType.Tag, Labels.SidebarTags, handler.GetTags(path)
                .Select(t => new SidebarNode(SidebarNodeType.Tag, t) { Data = commits[(LabelType.Tag, t)].FirstOrDefault() ?? t })));
            // Remote branches are grouped by the prefix of their remote name. For example,
            // origin/feature/x goes under origin with Name feature/x, FullName origin/feature/x
            // and CustomData origin.
            nodes.Add(Root(SidebarNodeType.Remote, Labels.SidebarRemotes, remotes.Select(r => Parent(new SidebarNode(SidebarNodeType.Remote, r.Key) { Data = r.Value },
                remoteBranches.Where(b => b.StartsWith(r.Key + "/")).Select(b => new SidebarNode(SidebarNodeType.RemoteBranch, b.Substring(r.Key.Length + 1))
                    { FullName = b, Data = commits[(LabelType.RemoteBranch, b)].FirstOrDefault() ?? b, CustomData = r.Key })))));
            // A stash is shown by its description when it has one and by its name otherwise. Its
            // name is always kept as Data.
            nodes.Add(Root(SidebarNodeType.Stash, isGit ? Labels.SidebarStashes : Labels.SidebarShelves, handler.ListStashes(path)
                .Select(s => new SidebarNode(SidebarNodeType.Stash, string.IsNullOrEmpty(s.Description) ? s.Name : s.Description) { Data = s.Name })));
            // Subtrees are listed only for Git repositories.
            if (isGit)
                nodes.Add(Root(SidebarNodeType.Subtree, Labels.SidebarSubtrees, Repo.SubtreeLinks.Select(l => new SidebarNode(SidebarNodeType.Subtree, l.Prefix) { CustomData = l })));
            // Submodules are returned apart from the other headings, so Refresh places them after
            // those headings and before the plug-in roots.
            return new SidebarFetchData
            {
                SidebarNodes = nodes,
                Remotes = remotes,
                RemoteBranches = remoteBranches,
                Submodules = new[] { Root(SidebarNodeType.Submodule, Dvcs.SidebarSubmodulesCaption, handler.ListSubmodules(path)
                    .Select(s => new SidebarNode(SidebarNodeType.Submodule, s.localPath) { CustomData = s })) },
            };
        }

        private static SidebarRootNode Root(SidebarNodeType type, string name, IEnumerable<SidebarNode> children) => Parent(new SidebarRootNode(type, name), children);

        private static T Parent<T>(T parent, IEnumerable<SidebarNode> children) where T : SidebarNode
        {
            foreach (var child in children)
            {
                // Each child is linked back to its parent as it is added.
                parent.Children.Add(child);
                child.Parent = parent;
            }
            // Headings are never leaves even when empty. A remote with no branches is a leaf.
            parent.IsLeaf = parent.Children.Count == 0 && !(parent is SidebarRootNode);
            return parent;
        }

        private void Checkout(SidebarNode node)
        {
            // Types other than these four are ignored.
            switch (node.Type)
            {
                case SidebarNodeType.Branch:
                    Tab.CheckoutBranch(node.FullName, node.Data);
                    break;
                case SidebarNodeType.RemoteBranch:
                    Tab.CheckoutRemoteBranch(node.FullName);
                    break;
                case SidebarNodeType.Tag:
                    Tab.CheckoutTag(node.FullName);
                    break;
                case SidebarNodeType.Bookmark:
                    Tab.CheckoutBookmark(node.FullName);
                    break;
            }
        }

        /// <summary>
        /// A Mercurial branch made but not yet committed is reset; other branches are deleted (Git) or closed.
        /// </summary>
        private void DeleteBranch(SidebarNode node)
        {
            // Outside Git, the current branch, while it is still new and has no commit, is reset
            // instead of deleted.
            if (Repo.RepoType != RepoType.Git && Repo.IsNewBranch && node.FullName == Repo.CurrentBranch)
                Tab.ResetHgNewBranch(node.FullName);
            else
                Tab.DeleteBranch(node.FullName, node.Data);
        }

        private void ApplyStash(SidebarNode node)
        {
            // Returns true when a plug-in item ran, and the built-in apply is then skipped.
            if (!RunExtensionMenuItem(node, "applystash"))
                Tab.ApplyStash(node.Name, node.Data);
        }

        /// <summary>
        /// Gives null when CustomData is not a BranchInfo, as with the uncommitted branch node that
        /// Fetch adds.
        /// </summary>
        private static TrackingBranchInfo? Tracking(SidebarNode node) => (node.CustomData as BranchInfo)?.TrackingBranchInfo;

        /// <summary>
        /// The first root whose SubType equals the node's SubType is chosen.
        /// </summary>
        private ISideBarRoot ExtensionRoot(SidebarNode node) => ExtenstionSideBarRoots.FirstOrDefault(r => r.SubType.Equals(node.SubType));

        /// <summary>
        /// A plug-in's entry shown with a built-in menu runs the plug-in's own item of that tag.
        /// </summary>
        private bool RunExtensionMenuItem(SidebarNode node, string tag)
        {
            // The MenuItem is matched by comparing the tag string with its Tag, and the first
            // match is taken.
            var item = ExtensionRoot(node)?.GetContextMenu(node).Items.OfType<MenuItem>().FirstOrDefault(i => tag.Equals(i.Tag));
            // The item's command runs with a null parameter.
            item?.Command.Execute(null);
            return item != null;
        }

        private ICommand NodeCommand(Action<SidebarNode> action) => NodeCommand((n, p) => action(n));

        /// <summary>
        /// The menu parameter is passed through as the second argument. With no node set the
        /// command is disabled.
        /// </summary>
        private ICommand NodeCommand(Action<SidebarNode, object> action) => new RelayCommand(p => action(ContextMenuNode, p), p => ContextMenuNode != null);

        /// <summary>
        /// Value is read only after CanExecute has required tracking information to be present.
        /// </summary>
        private ICommand TrackedCommand(Action<SidebarNode, TrackingBranchInfo> action) =>
            new RelayCommand(p => action(ContextMenuNode, Tracking(ContextMenuNode).Value), p => ContextMenuNode != null && Tracking(ContextMenuNode).HasValue);
    }
}
