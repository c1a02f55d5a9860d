/*
 * Connects a sidebar tree view to a SidebarViewModel: mouse presses on the tree become
 * single-click, double-click or context-menu actions for the node under the cursor. Left-button
 * presses go through an Rx pipeline that groups them in 300 ms windows, and OnMouseClick then
 * routes each batch to the single-click or double-click handler. Context menus for each node type
 * are built on first use, cached in fields, and bound to the current view model's commands; the
 * caches are cleared when the DataContext changes, and the branch menu is also cleared when
 * Remotes changes. Each time a menu is assigned, RecurseUpdateMenuText uses the string tag on each
 * item to find it and writes the node's name into its header. Before any node's menu is assigned,
 * SetContextMenuForNode records that node in SidebarVM.ContextMenuNode.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Atlassian.FastTree;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using SourceTree.Model;
using SourceTree.ViewModel;
using SourceTree.Localisation;
using SourceTree.Logging;

namespace SourceTree.View
{
    public partial class SidebarPanel
    {
        /// <summary>
        /// Static, so every panel instance writes to the same logger; used only for the start and
        /// end debug traces of the menu builders.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(SidebarPanel));

        /// <summary>
        /// Each tag marks a menu item whose header is rebuilt per node in RecurseUpdateMenuText,
        /// and an item with no tag keeps the header set when it was built. A tag can appear in
        /// several menus and always gets the same wording: CheckoutMenuTag is used by the branch,
        /// tag and remote-branch menus, and DeleteMenuTag by the branch, tag, remote and
        /// remote-branch menus.
        /// </summary>
        private const string CheckoutMenuTag = "checkout";
        private const string MergeMenuTag = "merge";
        private const string RebaseMenuTag = "rebase";
        private const string FetchBranchMenuTag = "fetchbranch";
        private const string PullTrackedBranchMenuTag = "pulltracked";
        private const string PushTrackedBranchMenuTag = "pushtracked";
        private const string DeleteMenuTag = "delete";
        private const string CloseMenuTag = "close";
        private const string RenameMenuTag = "rename";
        private const string FetchRemoteTag = "fetchremote";
        private const string PullRemoteTag = "pullremote";
        private const string PushRemoteTag = "pushremote";
        private const string PullRemoteBranchTag = "pullremotebranch";
        private const string TrackRemoteBranchTag = "trackremotebranch";
        private const string ApplyStashTag = "applystash";
        private const string DeleteStashTag = "deletestash";
        private const string OpenSubmoduleTag = "opensubmodule";
        private const string DeleteSubmoduleTag = "deletesubmodule";
        private const string PullSubtreeTag = "pullsubtree";
        private const string PushSubtreeTag = "pushsubtree";
        private const string DetailsSubtreeTag = "detailssubtree";
        private const string DeleteSubtreeTag = "deletesubtree";
        private const string EditSubtreeTag = "editsubtree";

        /// <summary>
        /// A null field means the matching property below builds the menu on its next read. A built
        /// menu holds commands taken from the view model that was current when it was built.
        /// </summary>
        private ContextMenu _branchMenu;
        private ContextMenu _fileStatusMenu;
        private ContextMenu _remoteBranchMenu;
        private ContextMenu _remoteMenu;
        private ContextMenu _stashMenu;
        private ContextMenu _submoduleMenu;
        private ContextMenu _subtreeMenu;
        private ContextMenu _tagMenu;

        public SidebarPanel()
        {
            InitializeComponent();
            // Must be attached before any menu is read, because the cached menus keep command
            // references from the DataContext they were built with.
            DataContextChanged += OnDataContextChanged;

            // GroupByUntil with the constant key 1 puts every press into one group, and each group
            // closes 300 ms after its first press. ToArray emits once that group completes, so
            // OnMouseClick gets all presses from the window together. Presses at 0 and 200 ms
            // arrive as one array of two at about 300 ms. Presses at 0 and 350 ms arrive as two
            // arrays of one. This means even a single click is handled about 300 ms late.
            // ObserveOn brings the result back to the UI thread, because the timer that closes the
            // group completes on a Rx scheduler thread.
            Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                           h => SidebarTreeView.PreviewMouseLeftButtonDown += h,
                           h => SidebarTreeView.PreviewMouseLeftButtonDown -= h)
                      .GroupByUntil(x => 1, x => Observable.Timer(TimeSpan.FromMilliseconds(300)))
                      .SelectMany(x => x.ToArray())
                      .ObserveOn(RxApp.MainThreadScheduler)
                      .Subscribe(OnMouseClick);
        }

        /// <summary>
        /// Every menu property below follows the same pattern: build on the first read, then return
        /// the cached instance. This menu uses only routed commands and fixed headers, so nothing
        /// depends on the view model, and OnDataContextChanged leaves it in place.
        /// </summary>
        private ContextMenu FileStatusMenu
        {
            get
            {
                if (_fileStatusMenu == null)
                    _fileStatusMenu = GetFileStatusMenu();
                return _fileStatusMenu;
            }
        }

        /// <summary>
        /// Besides the DataContext reset, SidebarVmOnPropertyChanged also clears this cache,
        /// because the push-to submenu lists the remotes that existed when it was built.
        /// </summary>
        private ContextMenu BranchMenu
        {
            get
            {
                if (_branchMenu == null)
                    _branchMenu = GetBranchMenu();
                return _branchMenu;
            }
        }

        private ContextMenu TagMenu
        {
            get
            {
                if (_tagMenu == null)
                    _tagMenu = GetTagMenu();
                return _tagMenu;
            }
        }

        private ContextMenu RemoteMenu
        {
            get
            {
                if (_remoteMenu == null)
                    _remoteMenu = GetRemoteMenu();
                return _remoteMenu;
            }
        }

        private ContextMenu RemoteBranchMenu
        {
            get
            {
                if (_remoteBranchMenu == null)
                    _remoteBranchMenu = GetRemoteBranchMenu();
                return _remoteBranchMenu;
            }
        }

        private ContextMenu StashMenu
        {
            get
            {
                if (_stashMenu == null)
                    _stashMenu = GetStashMenu();
                return _stashMenu;
            }
        }

        public ContextMenu SubmoduleMenu
        {
            get
            {
                if (_submoduleMenu == null)
                    _submoduleMenu = GetSubmoduleMenu();
                return _submoduleMenu;
            }
        }

        public ContextMenu SubtreeMenu
        {
            get
            {
                if (_subtreeMenu == null)
                    _subtreeMenu = GetSubtreeMenu();
                return _subtreeMenu;
            }
        }

        /// <summary>
        /// Returns null when the DataContext is missing or is not a SidebarViewModel. The menu
        /// builders dereference it without a check, so they may run only while a view model is set.
        /// </summary>
        private SidebarViewModel SidebarVM
        {
            get { return DataContext as SidebarViewModel; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared so that the next right-click rebuilds each menu with the new view model's
            // commands and repository type.
            _branchMenu = null;
            _remoteMenu = null;
            _remoteBranchMenu = null;
            _tagMenu = null;
            _stashMenu = null;
            _submoduleMenu = null;
            _subtreeMenu = null;
            var vm = e.NewValue as SidebarViewModel;
            if (vm != null)
            {
                // A weak subscription: the view model does not keep this panel alive through the
                // handler.
                WeakEventManager<SidebarViewModel, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(vm, "PropertyChanged", SidebarVmOnPropertyChanged);
            }
        }

        #region Context menu building
        /// <summary>
        /// The commit and discard items use application-wide routed commands, so their headers are
        /// fixed and they have no tags.
        /// </summary>
        private ContextMenu GetFileStatusMenu()
        {
            Logger.LogDebug("Start GetFileStatusMenu");
            var retVal = new ContextMenu();
            // commit
            var newItem = new MenuItem();
            newItem.Header = Labels.CommitMenu;
            newItem.Command = RoutedCommands.CommitAllCommand;
            retVal.Items.Add(newItem);

            // discard
            newItem = new MenuItem();
            newItem.Header = Labels.DiscardMenu;
            newItem.Command = RoutedCommands.DiscardCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("End GetFileStatusMenu");
            return retVal;
        }

        /// <summary>
        /// Used for both Branch and Bookmark nodes. Items that have only a Tag get their header
        /// later from RecurseUpdateMenuText; items with a Header keep it. Which items exist depends
        /// on the repository type when the menu is built.
        /// </summary>
        private ContextMenu GetBranchMenu()
        {
            Logger.LogDebug("Start GetBranchMenu");
            var retVal = new ContextMenu();

            // checkout
            var newItem = new MenuItem();
            newItem.Tag = CheckoutMenuTag;
            newItem.Command = SidebarVM.SidebarCheckoutCommand;
            retVal.Items.Add(newItem);

            // merge
            newItem = new MenuItem();
            newItem.Tag = MergeMenuTag;
            newItem.Command = SidebarVM.SidebarMergeCommand;
            retVal.Items.Add(newItem);

            // rebase
            newItem = new MenuItem();
            newItem.Tag = RebaseMenuTag;
            newItem.Command = SidebarVM.SidebarRebaseCommand;
            retVal.Items.Add(newItem);

            retVal.Items.Add(new Separator());

            // Fetch, pull/push tracked, push-to and track are offered only for Git repositories.
            if (SidebarVM.Repo.RepoType == RepoType.Git)
            {
                // fetch
                newItem = new MenuItem();
                newItem.Tag = FetchBranchMenuTag;
                newItem.Command = SidebarVM.SidebarFetchBranchCommand;
                retVal.Items.Add(newItem);

                retVal.Items.Add(new Separator());

                // pull
                newItem = new MenuItem();
                newItem.Tag = PullTrackedBranchMenuTag;
                newItem.Command = SidebarVM.SidebarPullTrackedBranchCommand;
                retVal.Items.Add(newItem);
                // push
                newItem = new MenuItem();
                newItem.Tag = PushTrackedBranchMenuTag;
                newItem.Command = SidebarVM.SidebarPushTrackedBranchCommand;
                retVal.Items.Add(newItem);


                // Push to
                var pushToSubmenu = new MenuItem();
                pushToSubmenu.Header = Labels.SidebarPushToMenu;
                retVal.Items.Add(pushToSubmenu);

                // Each entry's Key is a remote name. The header doubles underscores because WPF
                // reads a single underscore in a header as an access-key marker: "my_remote"
                // becomes "my__remote" and displays as "my_remote". CommandParameter keeps the raw
                // name for the command.
                foreach (var item in SidebarVM.Remotes)
                {
                    var header = item.Key?.Replace("_", "__");
                    newItem = new MenuItem();
                    newItem.Header = header;
                    newItem.Command = SidebarVM.SidebarPushBranchToRemoteCommand;
                    newItem.CommandParameter = item.Key;
                    pushToSubmenu.Items.Add(newItem);
                }

                // Track
                var trackSubmenu = new MenuItem();
                trackSubmenu.Header = Labels.SidebarTrackRemoteBranchMenu;
                trackSubmenu.Tag = TrackRemoteBranchTag;
                retVal.Items.Add(trackSubmenu);

                // One entry per remote branch name. The header is escaped for display, and the
                // unescaped name is passed to SidebarTrackBranchCommand.
                foreach (var item in SidebarVM.RemoteBranches)
                {
                    var header = item?.Replace("_", "__");

                    newItem = new MenuItem()
                    {
                        Header = header,
                        Command = SidebarVM.SidebarTrackBranchCommand,
                        CommandParameter = item
                    };
                    trackSubmenu.Items.Add(newItem);
                }

                // The "none" entry has to stay last. RecurseUpdateMenuText checks the last item of
                // this submenu when the node has no linked branch, and a null parameter asks the
                // track command to clear tracking.
                newItem = new MenuItem
                {
                    Header = Labels.SidebarTrackNone,
                    Command = SidebarVM.SidebarTrackBranchCommand,
                    CommandParameter = null
                };

                trackSubmenu.Items.Add(newItem);

                retVal.Items.Add(new Separator());
            }

            // Diff against current
            newItem = new MenuItem();
            newItem.Header = Labels.DiffAgainstCurrent;
            newItem.Command = SidebarVM.SidebarDiffAgainstCurrentCommand;
            retVal.Items.Add(newItem);

            retVal.Items.Add(new Separator());

            // Git branches get rename and delete. Other repository types get a close item wired to
            // the same delete command, worded differently by CloseMenuTag.
            if (SidebarVM.Repo.RepoType == RepoType.Git)
            {
                // rename
                newItem = new MenuItem();
                newItem.Tag = RenameMenuTag;
                newItem.Command = SidebarVM.SidebarRenameBranchCommand;
                retVal.Items.Add(newItem);

                // delete
                newItem = new MenuItem();
                newItem.Tag = DeleteMenuTag;
                newItem.Command = SidebarVM.SidebarDeleteBranchCommand;
                retVal.Items.Add(newItem);
            }
            else
            {
                // close
                newItem = new MenuItem();
                newItem.Tag = CloseMenuTag;
                newItem.Command = SidebarVM.SidebarDeleteBranchCommand;
                retVal.Items.Add(newItem);
            }

            retVal.Items.Add(new Separator());

            // Create pull Request
            newItem = new MenuItem();
            newItem.Header = Labels.CreatePullRequestMenu;
            newItem.Command = SidebarVM.SidebarCreatePullRequestFromLocalBranchCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("End GetBranchMenu");
            return retVal;
        }

        /// <summary>
        /// Only the branch menu is dropped when Remotes changes, so the next right-click on a
        /// branch rebuilds its push-to list. Other cached menus stay as they are.
        /// </summary>
        private void SidebarVmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Remotes"))
            {
                _branchMenu = null;
            }
        }

        /// <summary>
        /// Checkout, diff and delete appear for every repository type. Details and push-to appear
        /// only for Git. Push-to lists the remote names from Remotes as they are at build time.
        /// </summary>
        private ContextMenu GetTagMenu()
        {
            Logger.LogDebug("Start GetTagMenu");
            var retVal = new ContextMenu();

            // Checkout
            var newItem = new MenuItem();
            newItem.Tag = CheckoutMenuTag;
            newItem.Command = SidebarVM.SidebarCheckoutCommand;
            retVal.Items.Add(newItem);

            if (SidebarVM.Repo.RepoType == RepoType.Git)
            {
                // Details
                newItem = new MenuItem();
                newItem.Header = Labels.DetailsMenu;
                newItem.Command = SidebarVM.SidebarTagDetailsCommand;
                retVal.Items.Add(newItem);

                retVal.Items.Add(new Separator());
            }

            // Diff against current
            newItem = new MenuItem();
            newItem.Header = Labels.DiffAgainstCurrent;
            newItem.Command = SidebarVM.SidebarDiffAgainstCurrentCommand;
            retVal.Items.Add(newItem);

            retVal.Items.Add(new Separator());

            if (SidebarVM.Repo.RepoType == RepoType.Git)
            {
                // Push to
                var pushToSubmenu = new MenuItem();
                pushToSubmenu.Header = Labels.SidebarPushToMenu;
                retVal.Items.Add(pushToSubmenu);
                foreach (var item in SidebarVM.Remotes)
                {
                    newItem = new MenuItem();
                    // The remote name goes into the header as it is here, without underscore
                    // doubling.
                    newItem.Header = item.Key;
                    newItem.Command = SidebarVM.SidebarPushTagToRemoteCommand;
                    newItem.CommandParameter = item.Key;
                    pushToSubmenu.Items.Add(newItem);
                }
            }

            // Delete
            newItem = new MenuItem();
            newItem.Tag = DeleteMenuTag;
            newItem.Command = SidebarVM.SidebarDeleteTagCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("End GetTagMenu");
            return retVal;
        }

        /// <summary>
        /// The first MenuItem is created in every case but added only for Git, so non-Git
        /// repositories get pull, push and delete only.
        /// </summary>
        private ContextMenu GetRemoteMenu()
        {
            Logger.LogDebug("Start GetRemoteMenu");
            var retVal = new ContextMenu();

            // fetch
            var newItem = new MenuItem();
            if (SidebarVM.Repo.RepoType == RepoType.Git)
            {
                newItem.Tag = FetchRemoteTag;
                newItem.Command = SidebarVM.SidebarFetchRemoteCommand;
                retVal.Items.Add(newItem);
            }

            // pull
            newItem = new MenuItem();
            newItem.Tag = PullRemoteTag;
            newItem.Command = SidebarVM.SidebarPullRemoteCommand;
            retVal.Items.Add(newItem);

            // push
            newItem = new MenuItem();
            newItem.Tag = PushRemoteTag;
            newItem.Command = SidebarVM.SidebarPushRemoteCommand;
            retVal.Items.Add(newItem);

            // delete
            newItem = new MenuItem();
            newItem.Tag = DeleteMenuTag;
            newItem.Command = SidebarVM.SidebarDeleteRemoteCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("End GetRemoteMenu");
            return retVal;
        }

        /// <summary>
        /// All four tagged items take the remote branch's full name in RecurseUpdateMenuText. The
        /// diff and pull-request items keep fixed headers.
        /// </summary>
        private ContextMenu GetRemoteBranchMenu()
        {
            Logger.LogDebug("Start GetRemoteBranchMenu");
            var retVal = new ContextMenu();

            // checkout
            var newItem = new MenuItem();
            newItem.Tag = CheckoutMenuTag;
            newItem.Command = SidebarVM.SidebarCheckoutCommand;
            retVal.Items.Add(newItem);

            // pull
            newItem = new MenuItem();
            newItem.Tag = PullRemoteBranchTag;
            newItem.Command = SidebarVM.SidebarPullRemoteBranchCommand;
            retVal.Items.Add(newItem);

            retVal.Items.Add(new Separator());

            // Diff against current
            newItem = new MenuItem();
            newItem.Header = Labels.DiffAgainstCurrent;
            newItem.Command = SidebarVM.SidebarDiffAgainstCurrentCommand;
            retVal.Items.Add(newItem);

            retVal.Items.Add(new Separator());

            // delete
            newItem = new MenuItem();
            newItem.Tag = DeleteMenuTag;
            newItem.Command = SidebarVM.SidebarDeleteRemoteBranchCommand;
            retVal.Items.Add(newItem);

            retVal.Items.Add(new Separator());

            // Create pull Request
            newItem = new MenuItem();
            newItem.Header = Labels.CreatePullRequestMenu;
            newItem.Command = SidebarVM.SidebarCreatePullRequestFromRemoteBranchCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("Start GetRemoteBranchMenu");
            return retVal;
        }

        /// <summary>
        /// The headers are filled in later with the stash's short name, using stash wording for Git
        /// and shelve wording for other repository types.
        /// </summary>
        private ContextMenu GetStashMenu()
        {
            Logger.LogDebug("Start GetStashMenu");
            var retVal = new ContextMenu();

            // apply
            var newItem = new MenuItem();
            newItem.Tag = ApplyStashTag;
            newItem.Command = SidebarVM.SidebarApplyStashCommand;
            retVal.Items.Add(newItem);

            // delete
            newItem = new MenuItem();
            newItem.Tag = DeleteStashTag;
            newItem.Command = SidebarVM.SidebarDeleteStashCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("Start GetStashMenu");
            return retVal;
        }

        /// <summary>
        /// Serves node types the switch in SetContextMenuForNode does not list. It picks the first
        /// extension root whose SubType equals the node's SubType and lets that root build the menu
        /// for the node. The result is not cached, so a new menu is requested on every assignment.
        /// </summary>
        private ContextMenu GetExtensionMenu(SidebarNode sn)
        {
            Logger.LogDebug("Start GetSubmoduleMenu");
            var extensionRoot =
                SidebarVM.ExtenstionSideBarRoots.FirstOrDefault(sbr => sbr.SubType.Equals(sn.SubType));
            return extensionRoot.GetContextMenu(sn);
        }
        /// <summary>
        /// Open and delete take the submodule's short name. The change-source item has a fixed
        /// header and no tag.
        /// </summary>
        private ContextMenu GetSubmoduleMenu()
        {
            Logger.LogDebug("Start GetSubmoduleMenu");
            var retVal = new ContextMenu();

            // open
            var newItem = new MenuItem();
            newItem.Tag = OpenSubmoduleTag;
            newItem.Command = SidebarVM.SidebarOpenSubmoduleCommand;
            retVal.Items.Add(newItem);

            // delete
            newItem = new MenuItem();
            newItem.Tag = DeleteSubmoduleTag;
            newItem.Command = SidebarVM.SidebarDeleteSubmoduleCommand;
            retVal.Items.Add(newItem);

            newItem = new MenuItem();
            newItem.Header = Labels.SidebarChangeSourceURL;
            newItem.Command = SidebarVM.SidebarChangeSubmoduleSourceCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("Start GetSubmoduleMenu");
            return retVal;
        }

        /// <summary>
        /// All five items carry tags. DetailsSubtreeTag has no branch in RecurseUpdateMenuText, so
        /// the details item keeps the header set here, while the other four get the subtree's short
        /// name.
        /// </summary>
        private ContextMenu GetSubtreeMenu()
        {
            Logger.LogDebug("Start GetSubtreeMenu");
            var retVal = new ContextMenu();

            // pull
            var newItem = new MenuItem();
            newItem.Tag = PullSubtreeTag;
            newItem.Command = SidebarVM.SidebarPullSubtreeCommand;
            retVal.Items.Add(newItem);

            // push
            newItem = new MenuItem();
            newItem.Tag = PushSubtreeTag;
            newItem.Command = SidebarVM.SidebarPushSubtreeCommand;
            retVal.Items.Add(newItem);

            // details
            newItem = new MenuItem();
            newItem.Tag = DetailsSubtreeTag;
            newItem.Command = SidebarVM.SidebarSubtreeDetailsCommand;
            newItem.Header = Labels.SidebarDetailsMenu;
            retVal.Items.Add(newItem);

            // edit
            newItem = new MenuItem();
            newItem.Tag = EditSubtreeTag;
            newItem.Command = SidebarVM.SidebarEditSubtreeCommand;
            retVal.Items.Add(newItem);

            // delete
            newItem = new MenuItem();
            newItem.Tag = DeleteSubtreeTag;
            newItem.Command = SidebarVM.SidebarDeleteSubtreeCommand;
            retVal.Items.Add(newItem);

            Logger.LogDebug("Start GetSubtreeMenu");
            return retVal;
        }
        #endregion
        #region Event handlers
        /// <summary>
        /// The tree's item containers have a TreeNode as their DataContext, and its Item holds the
        /// SidebarNode. Returns null when the element is not a FrameworkElement, has no
        /// DataContext, is not bound to a TreeNode, or wraps something other than a SidebarNode.
        /// </summary>
        private SidebarNode GetNodefromElement(IInputElement elem)
        {
            if (elem is FrameworkElement && ((FrameworkElement)elem).DataContext != null)
            {
                var eTvi = ((FrameworkElement)elem).DataContext as TreeNode;
                if (eTvi != null && eTvi.Item != null)
                    return eTvi.Item as SidebarNode;
            }
            return null;
        }

        /// <summary>
        /// OnMouseClick calls this for a press that did not count as a double-click. It uses
        /// OriginalSource, the element actually hit, to find the node.
        /// </summary>
        private void TreeViewItem_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (SidebarVM == null) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                var originalElt = e.OriginalSource as IInputElement;
                var sidebarNode = GetNodefromElement(originalElt);

                // don't upate for root nodes
                var rootNode = sidebarNode as SidebarRootNode;
                if (sidebarNode != null && rootNode == null)
                {
                    SidebarVM.NotifyClicked(sidebarNode);
                }
            }           
        }

        /// <summary>
        /// Keyboard navigation changes the selection too, so it also updates the context menu and
        /// ContextMenuNode. If Item is not a SidebarNode, the cast yields null: the background menu
        /// is assigned and NotifyClicked gets null.
        /// </summary>
        private void SidebarTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SidebarVM == null) return;
            var tvi = SidebarTreeView.SelectedItem as TreeNode;

            if(tvi != null && tvi.Item != null)
            {
                SetContextMenuForNode(tvi.Item as SidebarNode);
                SidebarVM.NotifyClicked(tvi.Item as SidebarNode);
            }
        }

        /// <summary>
        /// The array holds at least one press, because a group exists only after a press opens it,
        /// so Last() does not throw. The last press's sender and args are passed on in both cases.
        /// </summary>
        private void OnMouseClick(EventPattern<MouseButtonEventArgs>[] evt)
        {
            var singleclick = evt.Last();

            var click1 = evt.Length > 0 ? evt[0].EventArgs.OriginalSource : null;
            var click2 = evt.Length > 1 ? evt[1].EventArgs.OriginalSource : null;


            // OriginalSource values are compared by reference, so only two presses on the same
            // visual element count as a double-click. With three presses on one element, the first
            // two decide it. Two presses on different elements go to single-click handling, using
            // the second press.
            if (evt.Length >= 2 && (click1 != null && click2 != null && click1 == click2))
            {
                SidebarTreeView_OnMouseDoubleClick(singleclick.Sender, singleclick.EventArgs);
            }
            else
            {
                TreeViewItem_OnMouseDown(singleclick.Sender, singleclick.EventArgs);
            }
        }

        /// <summary>
        /// Uses e.Source rather than OriginalSource to find the node. Only leaf nodes that are not
        /// top level are reported to the view model, so double-clicking a group node does not
        /// trigger an action.
        /// </summary>
        private void SidebarTreeView_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SidebarVM == null) return;

            if (e.ChangedButton == MouseButton.Left)
            {
                var originalElt = e.Source as IInputElement;
                var sidebarNode = GetNodefromElement(originalElt);

                if (sidebarNode != null && !sidebarNode.IsTopLevel && !sidebarNode.HasChildren)
                {
                    SidebarVM.NotifyDoubleClicked(sidebarNode);
                }
            } 
        }

        /// <summary>
        /// Runs as a preview handler on a right press, so the menu matching the node under the
        /// cursor is assigned before the tree opens its ContextMenu. A press on empty background
        /// finds no node and gets the no-selection menu.
        /// </summary>
        private void SidebarTreeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                var originalElt = e.OriginalSource as IInputElement;
                var sidebarNode = GetNodefromElement(originalElt);
                if (sidebarNode != null)
                {
                    SetContextMenuForNode(sidebarNode);
                }
                else
                {
                    SetContextMenuForNode(null);
                }
            }
        }
        #endregion
        #region UI helpers
        /// <summary>
        /// Walks the item tree depth-first. Separators and other non-MenuItem entries are skipped
        /// by the cast. Each tagged item's header is formatted from a localized label and one of
        /// the node's names: the full name for branch and remote actions, the linked branch for
        /// tracked pull and push, and the short name for stash, submodule and subtree items. This
        /// has to run on every assignment, because cached menus still show the previous node's
        /// names.
        /// </summary>
        private void RecurseUpdateMenuText(ItemCollection items, SidebarNode sn)
        {
            if (items == null)
                return;
            foreach (var subitem in items)
            {
                var menuitem = subitem as MenuItem;
                if (menuitem != null)
                {
                    if (menuitem.Tag != null)
                    {
                        // Names are escaped the same way as the submenu headers, so an underscore
                        // in a branch name is shown instead of becoming an access key.
                        var shortName = sn.Name?.Replace("_", "__");
                        var fullName = sn.FullName?.Replace("_", "__");
                        var linkedBranch = sn.LinkedBranch?.Replace("_", "__");

                        var repoType = SidebarVM.Repo.RepoType;

                        // checkout
                        if (menuitem.Tag.Equals(CheckoutMenuTag))
                            menuitem.Header = string.Format(repoType == RepoType.Git ? Labels.SidebarCheckoutMenu : Labels.SidebarUpdateMenu, fullName);

                        // fetch branch
                        else if (menuitem.Tag.Equals(FetchBranchMenuTag))
                            menuitem.Header = string.Format(Labels.GitFetchBranchSidebar, fullName);

                        // merge
                        else if (menuitem.Tag.Equals(MergeMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarMergeMenu, fullName);

                        // rebase
                        else if (menuitem.Tag.Equals(RebaseMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarRebaseMenu, fullName);

                        // pull tracked
                        else if (menuitem.Tag.Equals(PullTrackedBranchMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarPullBranchMenu, linkedBranch);

                        // push tracked
                        else if (menuitem.Tag.Equals(PushTrackedBranchMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarPushBranchMenu, linkedBranch);

                        // rename
                        else if (menuitem.Tag.Equals(RenameMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarRenameMenu, fullName);

                        // delete branch
                        else if (menuitem.Tag.Equals(DeleteMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarDeleteMenu, fullName);

                        // close branch
                        else if (menuitem.Tag.Equals(CloseMenuTag))
                            menuitem.Header = string.Format(Labels.SidebarCloseBranchMenu, fullName);

                        // fetch remote
                        else if (menuitem.Tag.Equals(FetchRemoteTag))
                            menuitem.Header = string.Format(Labels.SidebarRemoteFetchMenu, fullName);

                        // pull remote
                        else if (menuitem.Tag.Equals(PullRemoteTag))
                            menuitem.Header = string.Format(Labels.SidebarRemotePullMenu, fullName);

                        // push remote
                        else if (menuitem.Tag.Equals(PushRemoteTag))
                            menuitem.Header = string.Format(Labels.SidebarRemotePushMenu, fullName);

                        // pull remote branch
                        else if (menuitem.Tag.Equals(PullRemoteBranchTag))
                            menuitem.Header = string.Format(Labels.SidebarPullRemoteBranchMenu, fullName);

                        // track remote branch -- update checkmarks on the options beneath
                        else if (menuitem.Tag.Equals(TrackRemoteBranchTag))
                        {
                            // Each entry's IsChecked is set explicitly, true or false, which
                            // clears marks left by the previous node in the cached menu. With no
                            // linked branch, only the final "none" entry is checked. Otherwise the
                            // entry whose Header equals LinkedBranch is checked; for example,
                            // "origin/main" checks the entry whose header is "origin/main".
                            for (int i = 0; i < menuitem.Items.Count; i++)
                            {
                                var subsubitem = menuitem.Items[i] as MenuItem;
                                if (subsubitem != null)
                                {
                                    subsubitem.IsChecked = (sn.LinkedBranch == null && i == menuitem.Items.Count - 1) || (sn.LinkedBranch != null && sn.LinkedBranch.Equals(subsubitem.Header));
                                }
                            }
                        }

                        // apply stash
                        else if (menuitem.Tag.Equals(ApplyStashTag))
                            menuitem.Header = string.Format(repoType == RepoType.Git ? Labels.SidebarApplyStashMenu : Labels.SidebarUnshelveMenu, shortName);

                        // delete stash
                        else if (menuitem.Tag.Equals(DeleteStashTag))
                            menuitem.Header = string.Format(repoType == RepoType.Git ? Labels.SidebarDeleteStashMenu : Labels.SidebarDeleteShelveMenu, shortName);

                        // open submodule
                        else if (menuitem.Tag.Equals(OpenSubmoduleTag))
                            menuitem.Header = string.Format(Labels.SidebarOpenMenu, shortName);

                        // delete submodule
                        else if (menuitem.Tag.Equals(DeleteSubmoduleTag))
                            menuitem.Header = string.Format(Labels.SidebarDeleteMenu, shortName);

                        // pull subtree
                        else if (menuitem.Tag.Equals(PullSubtreeTag))
                            menuitem.Header = string.Format(Labels.SidebarPullMenu, shortName);

                        // push subtree
                        else if (menuitem.Tag.Equals(PushSubtreeTag))
                            menuitem.Header = string.Format(Labels.SidebarPushMenu, shortName);

                        // edit subtree
                        else if (menuitem.Tag.Equals(EditSubtreeTag))
                            menuitem.Header = string.Format(Labels.SidebarEditMenu, shortName);

                        // delete subtree
                        else if (menuitem.Tag.Equals(DeleteSubtreeTag))
                            menuitem.Header = string.Format(Labels.SidebarDeleteMenu, shortName);
                    }

                    // recurse down the items
                    RecurseUpdateMenuText(menuitem.Items, sn);
                }
            }
        }

        /// <summary>
        /// Built fresh on every call rather than cached, because its optional items depend on view
        /// model flags at that moment. Items run routed commands from Click handlers with a null
        /// parameter and target. Returns null when there is no view model, which leaves the
        /// background with no menu.
        /// </summary>
        private ContextMenu GetNoSelectionMenu()
        {
            if (SidebarVM == null)
                return null;

            var retVal = new ContextMenu();

            // new branch
            var newItem = new MenuItem { Header = Labels.NewBranchMenu };
            newItem.Click += (s, e) => RoutedCommands.BranchCommand.Execute(null, null);
            retVal.Items.Add(newItem);

            // new tag
            var newTag = new MenuItem { Header = Labels.NewTagMenu };
            newTag.Click += (s, e) => RoutedCommands.TagCommand.Execute(null, null);
            retVal.Items.Add(newTag);

            // new remote
            var newRemote = new MenuItem { Header = Labels.NewRemoteMenu };
            newRemote.Click += (s, e) => RoutedCommands.RepoSettingsCommand.Execute(null, null);
            retVal.Items.Add(newRemote);

            // The header comes from the repository's Dvcs object, so this item's wording depends
            // on the repository type.
            if (SidebarVM.CanAddSubmodule)
            {
                var newSubmodule = new MenuItem { Header = SidebarVM.Dvcs.SubRepoMenuHeader };
                newSubmodule.Click += (s, e) => RoutedCommands.AddSubmoduleCommand.Execute(null, null);
                retVal.Items.Add(newSubmodule);
            }

            if (SidebarVM.AddLinkSubtreeMenuVisible)
            {
                var newSubtree = new MenuItem { Header = Labels.AddLinkSubtreeMenu };
                newSubtree.Click += (s, e) => RoutedCommands.AddLinkSubtreeCommand.Execute(null, null);
                retVal.Items.Add(newSubtree);
            }
            return retVal;
        }

        /// <summary>
        /// The order of steps matters. A null node gets the background menu and leaves
        /// ContextMenuNode unchanged. Any other node is recorded first, so the view model commands
        /// know which node the menu belongs to. Root nodes then get no menu. The rest are
        /// dispatched by type, and the chosen menu's headers are rewritten for this node.
        /// </summary>
        private void SetContextMenuForNode(SidebarNode sn)
        {
            //NB null nodes are specfically used for the pane background
            if (sn == null)
            {
                SidebarTreeView.ContextMenu = GetNoSelectionMenu();
                return;
            }

            // Keep record of the selected node, so we dont need to infer it from sender
            SidebarVM.ContextMenuNode = sn;
            
            // This check comes after ContextMenuNode is set, so right-clicking a root node still
            // updates the recorded node even though no menu is shown.
            if (typeof(SidebarRootNode).IsInstanceOfType(sn))
            {
                SidebarTreeView.ContextMenu = null;
                return;
            }

            switch (sn.Type)
            {
                case SidebarNodeType.FileStatus:
                    SidebarTreeView.ContextMenu = FileStatusMenu;
                    break;

                case SidebarNodeType.Bookmark:
                case SidebarNodeType.Branch:
                    SidebarTreeView.ContextMenu = BranchMenu;
                    break;

                case SidebarNodeType.Remote:
                    SidebarTreeView.ContextMenu = RemoteMenu;
                    break;

                case SidebarNodeType.RemoteBranch:
                    SidebarTreeView.ContextMenu = RemoteBranchMenu;
                    break;
                case SidebarNodeType.SidebarSubRepoRoot:
                    SidebarTreeView.ContextMenu = null;
                    break;

                case SidebarNodeType.Tag:
                    SidebarTreeView.ContextMenu = TagMenu;
                    break;

                case SidebarNodeType.Stash:
                    SidebarTreeView.ContextMenu = StashMenu;
                    break;

                case SidebarNodeType.Submodule:
                    SidebarTreeView.ContextMenu = SubmoduleMenu;
                    break;
                case SidebarNodeType.Subtree:
                    SidebarTreeView.ContextMenu = SubtreeMenu;
                    break;
                case SidebarNodeType.SubRepoCategory:
                    SidebarTreeView.ContextMenu = null;
                    break;
                case SidebarNodeType.Unknown:
                    SidebarTreeView.ContextMenu = null;
                    break;
                // Any type not listed above is treated as an extension node and gets its menu from
                // the matching extension root.
                default:
                    SidebarTreeView.ContextMenu = GetExtensionMenu(sn);
                    break;
            }

            // inject the node name into the menu
            if (SidebarTreeView.ContextMenu != null)
                RecurseUpdateMenuText(SidebarTreeView.ContextMenu.Items, sn);
        }
        #endregion
    }
}
