/*
 * Builds a sidebar section that lists the patch files in a Mercurial repository's .hg\attic
 * folder, and lets the user view, apply or delete them. GetTreeViewNodesTask runs FetchShelves on
 * a background task. FetchShelves lists the folder with cmd.exe dir /B, filters each entry through
 * IsPlainAtticFileName and makes one child node per file, with the file name in Data and the
 * repository path in CustomData. Selected, the context menu commands, ApplyStash and DeleteStash
 * read those two values back to rebuild the patch path. Finding any entry shows a warning box on
 * the dispatcher thread, which the user can suppress through a stored setting.
 */
using Microsoft.Extensions.Logging;
using SourceTree.Configuration;
using SourceTree.Repo;
using SourceTree.Dvcss;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.View.Utils;
using SourceTree.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceTree.Dvcs.Hg.Ui.Wpf.ViewModel
{
    [Export(typeof(ISideBarRoot))]
    public class HgAtticSideBarRoot : ISideBarRoot
    {
        /// <summary>
        /// Tag values given to the apply and delete menu items that GetContextMenu builds.
        /// </summary>
        private const string ApplyHgAtticShelfTag  = "applystash";
        private const string DeleteHgAtticShelfTag = "deletestash";

        static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.GetLogger(typeof(HgAtticSideBarRoot));

        ICommand _sidebarApplyStashCommand;
        ICommand _sidebarDeleteStashCommand;

        static readonly string TypeName = "HgAtticSideBarRoot";

        /// <summary>
        /// Characters that cmd.exe uses for command chaining, piping, redirection, escaping,
        /// variable expansion and quoting. IsPlainAtticFileName refuses any name that contains one
        /// of them.
        /// </summary>
        static readonly char[] CommandShellSpecialChars = { '&', '|', '<', '>', '^', '%', '"' };

        /// <summary>
        /// True only for a single bare file name: not blank, not . or .., free of invalid file-name
        /// characters and of CommandShellSpecialChars, and unchanged by Path.GetFileName. For
        /// example "fix.diff" passes, while "sub\fix.diff" and "a&amp;b.diff" are rejected.
        /// Listing, selecting and deleting all call it before a name is placed on a cmd.exe command
        /// line.
        /// </summary>
        static bool IsPlainAtticFileName(string name)
        {
            return !string.IsNullOrWhiteSpace(name)
                && name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name.IndexOfAny(CommandShellSpecialChars) < 0
                && name == Path.GetFileName(name);
        }

        /// <summary>
        /// Created through MEF import. Each dependency goes through Require.ArgumentNotNull before
        /// it is stored in its get-only property.
        /// </summary>
        [ImportingConstructor]
        public HgAtticSideBarRoot(IRepoProcessFactory repoProcessFactory, IDvcsManager dvcsManager, INotificationsManager notificationsManager, IProcessUiManager processUiManager, IDispatcher dispatcher, IConfigurationManager configurationManager)
        {
            Require.ArgumentNotNull(() => repoProcessFactory);
            RepoProcessFactory = repoProcessFactory;

            Require.ArgumentNotNull(() => dvcsManager);
            DvcsManager = dvcsManager;

            Require.ArgumentNotNull(() => notificationsManager);
            NotificationsManager = notificationsManager;

            Require.ArgumentNotNull(() => processUiManager);
            ProcessUiManager = processUiManager;

            Require.ArgumentNotNull(() => dispatcher);
            SourceTreeDispatcher = dispatcher;

            Require.ArgumentNotNull(() => configurationManager);
            ConfigurationManager = configurationManager;
        }

        /// <summary>
        /// Stored flag that defaults to false. The warning box reads it, and writes it back through
        /// the callback passed to MaybeShowSuppressedMessageBox.
        /// </summary>
        bool SuppressWarningsOnHgAttic
        {
            get { return ConfigurationManager.GetSettingValue<bool>("SuppressWarningsOnHgAttic", false); }
            set { ConfigurationManager.SetSettingValue("SuppressWarningsOnHgAttic", value); }
        }

        public Task<IEnumerable<TreeViewNode>> GetTreeViewNodesTask(Repository repository)
        {
            // Runs the listing off the calling thread, including the cmd.exe process that the
            // listing starts and waits for.
            return Task.Factory.StartNew(() => FetchShelves(repository));
        }

        public string SubType
        {
            get { return TypeName; }
        }

        /// <summary>
        /// Each call builds a new menu whose commands capture the node passed in, so apply and
        /// delete act on that node.
        /// </summary>
        public ContextMenu GetContextMenu(SidebarNode sidebarNode)
        {
            ContextMenu menu      = new ContextMenu();
            MenuItem    applyStash = new MenuItem();
            applyStash.Tag     = ApplyHgAtticShelfTag;
            applyStash.Command = GetApplyStashCommand(sidebarNode);
            menu.Items.Add(applyStash);
            MenuItem deleteStash = new MenuItem();
            deleteStash.Tag     = DeleteHgAtticShelfTag;
            deleteStash.Command = GetDeleteStashCommand(sidebarNode);
            menu.Items.Add(deleteStash);
            return menu;
        }

        public void Selected(SidebarNode sidebarNode, IRepoTabBaseViewModel currentTab)
        {
            // FetchShelves sets CustomData to the repository path and Name to the attic file name.
            string repoPath = sidebarNode.CustomData as string;
            string name     = sidebarNode.Name;
            if (!IsPlainAtticFileName(name))
            {
                Logger.LogDebug("Ignoring HgAttic entry with unsupported name [{0}]", name);
                return;
            }
            // Data also holds the file name. The patch text shown comes from running cmd.exe type
            // on the attic file.
            currentTab.DisplayStash(sidebarNode.Data, GetDisplayHgAtticPatchProcess(repoPath, name));
        }

        IRepoProcess GetDisplayHgAtticPatchProcess(string repoPath, string name)
        {
            string       cmd  = "cmd.exe";
            string       path = FileHelper.CombinePath(repoPath, ".hg\\attic", name);
            // /C makes cmd.exe run the single type command and then exit. The repository path is
            // also used as the working directory.
            List<string> args = new List<string> { "/C", "type", path };
            return RepoProcessFactory.CreateRepoProcess(cmd, repoPath, args, new StringDictionary(), "GetDisplayHgAtticPatchProcess");
        }

        IEnumerable<TreeViewNode> FetchShelves(Repository repository)
        {
            List<TreeViewNode> children = new List<TreeViewNode>();
            // A repository that is not Mercurial gets an empty result, so no section appears.
            if (repository.RepoType != RepoType.Mercurial)
            {
                return children;
            }

            SidebarRootNode root = new SidebarRootNode(SidebarNodeType.Stash, Labels.SidebarShelves + " - HgAttic");
            IEnumerable<Stash> stashes = ListStashes(repository.Path);
            foreach (Stash stash in stashes)
            {
                string      caption = stash.Name;
                SidebarNode child   = new SidebarNode(SidebarNodeType.Stash, caption, SubType);
                child.Data       = stash.Name;
                child.CustomData = repository.Path;
                root.Children.Add(child);
            }
            // The root is added only when at least one entry survives filtering, so an empty attic
            // shows nothing in the sidebar.
            if (root.Children.Count > 0) children.Add(root);

            return children;
        }

        IEnumerable<Stash> ListStashes(string path)
        {
            IRepoProcess process = GetListHgAtticShelvesProcess(path);
            // Runs synchronously. The only caller is the background task from
            // GetTreeViewNodesTask, so this wait happens off the dispatcher thread.
            process.Run(ProcessPriorityClass.Normal);
            List<Stash> stashes = new List<Stash>();
            // If the process does not succeed, the list stays empty and no warning is raised.
            if (process.Success)
            {
                string[] lines = process.Output.ToArrayOfLines();
                foreach (string line in lines)
                {
                    // Lines starting with a dot are skipped. This test runs on the raw line,
                    // before trimming.
                    if (line.StartsWith("."))
                    {
                        continue;
                    }
                    string entryName = line.Trim();
                    if (!IsPlainAtticFileName(entryName))
                    {
                        continue;
                    }
                    Stash stash = new Stash();
                    stash.Name = entryName;
                    stashes.Add(stash);
                }
            }

            // Any surviving entry raises the warning once for this listing.
            if (stashes.Any()) {
                WarnAboutAtticShelves();
            }

            return stashes;
        }

        IRepoProcess GetListHgAtticShelvesProcess(string path)
        {
            string       cmd  = "cmd.exe";
            string       arg1 = FileHelper.CombinePath(path, ".hg\\attic");
            // dir /B prints bare names, one per line. ListStashes splits that output and filters
            // each name.
            List<string> arg2 = new List<string> { "/C", "dir", "/B", arg1 };
            IRepoProcess pi   = RepoProcessFactory.CreateRepoProcess(cmd, path, arg2, new StringDictionary(), "GetListHgAtticShelvesProcess");
            return pi;
        }

        IRepoProcess GetDeleteHgAtticShelvesProcess(string repoPath, string patchPath)
        {
            string       cmd  = "cmd.exe";
            // /Q stops del from asking for confirmation, because DeleteStash has already asked the
            // user.
            List<string> arg2 = new List<string> { "/C", "del", "/Q", patchPath };
            IRepoProcess pi   = RepoProcessFactory.CreateRepoProcess(cmd, repoPath, arg2, new StringDictionary(), "GetDeleteHgAtticShelvesProcess");
            return pi;
        }

        public ICommand GetApplyStashCommand(SidebarNode sidebarNode)
        {
            // The field is replaced on each call. The returned command is bound to the node given
            // here.
            _sidebarApplyStashCommand = new RelayCommand(p => ApplyStashContext(sidebarNode));
            return _sidebarApplyStashCommand;
        }

        public ICommand GetDeleteStashCommand(SidebarNode sidebarNode)
        {
            _sidebarDeleteStashCommand = new RelayCommand(p => DeleteStashContext(sidebarNode));
            return _sidebarDeleteStashCommand;
        }

        void ApplyStashContext(SidebarNode sidebarNode)
        {
            // A null node does nothing.
            if (sidebarNode != null)
            {
                ApplyStash(sidebarNode.Name, sidebarNode.Data, sidebarNode.CustomData as string);
            }
        }

        void DeleteStashContext(SidebarNode sidebarNode)
        {
            if (sidebarNode != null)
            {
                DeleteStash(sidebarNode.Name, sidebarNode.Data, sidebarNode.CustomData as string);
            }
        }

        /// <summary>
        /// caption is used only in the confirmation text. name is the attic file name and repoPath
        /// is the repository root.
        /// </summary>
        public void ApplyStash(string caption, string name, string repoPath)
        {
            string title      = Messages.ConfirmApplyShelfTitle;
            string message    = string.Format(Messages.ConfirmApplyShelfMsg, caption);
            string delInfoMsg = Messages.DeleteAfterApplying;
            bool   ok         = NotificationsManager.ShowNotificationDialogWithOKConfirmation(title, message);
            if (!ok)
            {
                Logger.LogDebug("User cancelled dialog");
                return;
            }

            // The Mercurial handler is needed to build the patch-apply process. Any other handler
            // type, or none, ends here after logging.
            RepoHandlerHg hgHandler = DvcsManager.GetRepositoryHandler(repoPath) as RepoHandlerHg;
            if (hgHandler == null)
            {
                Logger.LogDebug("Unexpectedly got null Handler for [{0}]", repoPath);
                return;
            }

            string       patchPath = FileHelper.CombinePath(repoPath, ".hg\\attic", name);
            IRepoProcess pi        = hgHandler.GetApplyPatchProcess(repoPath, patchPath, null, 0, PatchMode.ApplyAsCommit, false); //getting error when stripping with hg for attic patches
            bool?        result    = ProcessUiManager.RunProcess(pi, Messages.HgAtticShelfApplySummary);
            // A null result counts as success. Only an explicit false is logged.
            if (result.HasValue && !result.Value)
            {
                Logger.LogDebug("Apply HgAttic failed");
                return;
            }
        }

        public void DeleteStash(string caption, string name, string repoPath)
        {
            // The name is checked again because it goes onto the del command line. An unsupported
            // name returns before any dialog is shown.
            if (!IsPlainAtticFileName(name))
            {
                Logger.LogDebug("Ignoring HgAttic entry with unsupported name [{0}]", name);
                return;
            }

            string message = string.Format(Messages.ConfirmDeleteShelfMsg, caption);
            bool   ok      = NotificationsManager.ShowNotificationDialogWithOKConfirmation(Messages.ConfirmDeleteTitle, message);
            if (!ok)
            {
                Logger.LogDebug("User cancelled dialog");
                return;
            }

            RepoHandlerHg hgHandler = DvcsManager.GetRepositoryHandler(repoPath) as RepoHandlerHg;
            if (hgHandler == null)
            {
                Logger.LogDebug("Unexpectedly got null Handler for [{0}]", repoPath);
                return;
            }

            string       patchPath = FileHelper.CombinePath(repoPath, ".hg\\attic", name);
            IRepoProcess pi        = GetDeleteHgAtticShelvesProcess(repoPath, patchPath);
            bool?        result    = ProcessUiManager.RunProcess(pi, Messages.HgAtticShelfDeleteSummary);
            if (result.HasValue && !result.Value)
            {
                Logger.LogDebug("Apply Stash failed");
                return;
            }
        }

        void WarnAboutAtticShelves()
        {
            // The background listing reaches this method, so it queues itself on the dispatcher
            // thread and returns. The queued call then passes this check and runs the UI part.
            if (Thread.CurrentThread != SourceTreeDispatcher.Thread)
            {
                SourceTreeDispatcher.InvokeAsync(() => WarnAboutAtticShelves());
                return;
            }

            // Nothing is shown once the user has chosen to suppress the warning.
            if (!SuppressWarningsOnHgAttic)
            {
                INotificationResult result = NotificationsManager.MaybeShowSuppressedMessageBox(
                    Messages.HgAtticShelvesFoundPromptHeading,
                    Messages.HgAtticShelvesFoundPromptDetail,
                    new[] {Labels.LearnMore, Labels.OK},
                    SuppressWarningsOnHgAttic,
                    b => { SuppressWarningsOnHgAttic = b; },
                    Labels.Cancel);

                // Only the Learn More result opens a help page in the browser. Any other result
                // does nothing more.
                if (result.Result.Equals(Labels.LearnMore))
                {
                    WindowsOSHelper.OpenWebBrowser("https://confluence.atlassian.com/display/SOURCETREEKB/SourceTree+Knowledge+Base+Home", NotificationsManager);
                }
            }
        }

        /// <summary>
        /// Dependencies injected once in the constructor and never reassigned.
        /// </summary>
        public IRepoProcessFactory RepoProcessFactory { get; }
        public IDvcsManager DvcsManager { get; }
        public INotificationsManager NotificationsManager { get; }
        public IProcessUiManager ProcessUiManager { get; }
        public IConfigurationManager ConfigurationManager { get; }
        public IDispatcher SourceTreeDispatcher { get; }
    }
}
