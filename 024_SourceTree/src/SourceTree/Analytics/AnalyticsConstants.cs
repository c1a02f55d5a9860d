/*
 * Holds string constants in five static classes and has no behaviour of its own. Action, Source
 * and View each pair a Key string with the values listed beside it. Event lists event texts,
 * mostly lower-case words joined by underscores, and Property lists title-case names with spaces.
 * Every member is const, so C# copies each value into calling code at compile time, and callers in
 * other assemblies keep the old text until they are rebuilt. Changing a value changes the text
 * every caller passes on from then on, so data gathered before and after the change will not
 * match.
 */
namespace SourceTree.Analytics
{
    /// <summary>
    /// Key is Action, and Drag, Click and Cascade are the values beside it. Within this namespace
    /// the bare name Action binds to this class before any imported System type, so a non-generic
    /// System.Action delegate needs its full name here. Generic uses such as Action&lt;T1, T2&gt;
    /// still reach System because their arity differs.
    /// </summary>
    public static class Action
    {
        public const string Key = "Action";

        /// <summary>
        /// These are single capitalised words, unlike the lower-case underscore texts in Event.
        /// </summary>
        public const string Drag = "Drag";
        public const string Click = "Click";
        public const string Cascade = "Cascade";
    }

    /// <summary>
    /// Constant names do not reliably predict their texts, so to trace a recorded string back to
    /// code, search for the text itself. Some entries hold format placeholders or title-case labels
    /// rather than underscore event names.
    /// </summary>
    public static class Event
    {
        // Push events
        public const string Push = "push";
        /// <summary>
        /// Most texts lower-case the PascalCase words of the name and join them with underscores,
        /// as PushBranchToRemote gives push_branch_to_remote. Many later entries depart from that
        /// pattern.
        /// </summary>
        public const string PushTracking = "push_tracking";
        public const string PushRevision = "push_revision";
        public const string PushBranch = "push_branch";
        public const string PushBranchToRemote = "push_branch_to_remote";
        public const string PushRemote = "push_remote";

        // File and Patch Commit / Stage
        public const string Stage = "stage";
        public const string Unstage = "unstage";
        /// <summary>
        /// Hunk and selected-line variants get texts separate from whole-file stage and unstage, so
        /// each granularity of the same operation stays distinguishable.
        /// </summary>
        public const string StageHunk = "stage_hunk";
        public const string UnstageHunk = "unstage_hunk";
        public const string Discard = "discard_hunk";
        public const string DiscardHunk = "discard_hunk";
        public const string ReverseHunk = "reverse_hunk";
        public const string ReverseSelectedLines = "reverse_selected_lines";
        public const string DiscardSelectedLines = "discard_selected_lines";
        public const string StageSelectedLines = "stage_selected_lines";
        public const string UnstageSelectedLines = "unstage_selected_lines";

        // Pull events
        public const string Pull = "pull";
        public const string PullRemote = "pull_remote";
        public const string PullTracking = "pull_tracking";

        // Stash events
        public const string ApplyStash = "apply_stash_shelve";
        /// <summary>
        /// All three stash texts end in _shelve, which the constant names lack, so DeleteStash
        /// gives delete_stash_shelve.
        /// </summary>
        public const string DeleteStash = "delete_stash_shelve";
        public const string CreateStash = "create_stash_shelve";

        // Tags 
        public const string RemoveTag = "remove_tag";
        public const string RemoveRemoteTags = "remove_remote_tags";
        public const string AddRemoveTag = "add_remove_tag";
        public const string AddTag = "add_tag";
        public const string PushTag = "push_tag";
        public const string PushTagToRemote = "push_tag_to_remote";
        public const string TagDetails = "tag_details";

        // Commit
        public const string Commit = "commit";
        public const string CommitSelectedFiles = "commit_selected_files";
        public const string ReverseCommit = "reverse_commit";

        // Branch
        public const string Branch = "branch";
        public const string RenameBranch = "rename_branch";
        public const string TrackBranch = "track_branch";
        public const string DeleteBranch = "delete_branch";
        public const string DeleteRemoteBranch = "delete_remote_branch";

        // Merge
        public const string Merge = "merge";
        public const string RestartMerge = "restart_merge";
        public const string MergeSelected = "merge_selected";

        /// <summary>
        /// The conflict-resolution texts from here to ignore_conflict sit under the merge heading
        /// without a heading of their own.
        /// </summary>
        public const string ResolveInMergeTool = "resolve_in_merge_tool";
        public const string MarkResolved = "mark_resolved";
        public const string MarkUnresolved = "mark_unresolved";
        public const string ResolveUsingMine = "resolve_using_mine";
        public const string ResolveUsingTheirs = "resolve_using_theirs";
        public const string IgnoreConflict = "ignore_conflict";

        public const string AbortMerge = "abort_merge";

        // Remote
        public const string NewRemote = "new_remote";
        public const string RemoveRemote = "remove_remote";

        // Bookmark
        public const string RemoveBookmark = "remove_bookmark";
        public const string AddBookmark = "add_bookmark";

        // Checkout
        public const string Checkout = "checkout";
        public const string CheckoutBookmark = "checkout_bookmark";
        public const string CheckoutRevision = "checkout_revision";
        public const string CheckoutBranch = "checkout_branch";
        public const string CheckoutTag = "checkout_tag";
        public const string CheckoutRemoteBranch = "checkout_remote_branch";

        // Patch
        public const string CreatePatch = "create_patch";
        public const string CreatePatchForSelectedFiles = "create_patch_for_selected_files";
        public const string CreatePatchForSelectedRevisions = "create_patch_for_selected_revision";
        public const string ApplyPatch = "apply_patch";

        // Rebase
        public const string ContinueRebase = "continue_rebase";
        public const string AbortRebase = "abort_rebase";
        public const string RebaseSelected = "rebase_selected";
        public const string RebaseBranch = "rebase_branch";
        public const string InteractiveRebase = "interactive_rebase";
        public const string InteractiveRebaseFromCommit = "interactive_rebase_from_commit";

        // Submodule and subrepo
        public const string OpenSubmodule = "open_submodule";
        public const string NewSubmodule = "new_submodule";
        public const string DeleteSubmodule = "delete_submodule";
        public const string ChangeSubmoduleSource = "change_submodule_source";

        // Pull Request
        public const string CreatePullRequest = "create_pull_request";
        public const string CreatePullRequestFromLocalBranch = "create_pull_request_from_local_branch";
        public const string CreatePullRequestFromRemoteBranch = "create_pull_request_from_remote_branch";

        // Git Flow
        public const string FlowInit = "flow_init";
        public const string FlowStartRelease = "flow_start_release";
        public const string FlowFinishRelease = "flow_finish_release";
        public const string FlowStartFeature = "flow_start_feature";
        public const string FlowFinishFeature = "flow_finish_feature";
        public const string FlowStartHotfix = "flow_start_hotfix";
        public const string FlowFinishHotfix = "flow_finish_hotfix";

        /// <summary>
        /// flow_next_action stands apart from the start and finish pairs above, which cover
        /// release, feature and hotfix.
        /// </summary>
        public const string FlowNextAction = "flow_next_action";

        // Git LFS
        public const string GitLfsInit = "git_lfs_init";
        public const string GitLfsEditTracking = "git_lfs_edit_tracking";
        public const string GitLfsPull = "git_lfs_pull";
        public const string GitLfsFetch = "git_lfs_fetch";
        public const string GitLfsCheckout = "git_lfs_checkout";
        public const string GitLfsPrune = "git_lfs_prune";

        // Revert
        public const string RevertSelectedFiles = "revert_selected_files";
        public const string RevertSelectedFilesToCommit = "revert selected_files_to_commit";
        public const string Revert = "revert";

        // Sign
        public const string Sign = "sign";
        public const string SignRevision = "sign_revision";

        // Files
        public const string Add = "add";
        /// <summary>
        /// track_gitlfs writes gitlfs as one word, unlike the git_lfs_ prefix of the block above,
        /// so a text search for git_lfs misses it.
        /// </summary>
        public const string TrackInGitLfs = "track_gitlfs";
        public const string Remove = "remove";
        /// <summary>
        /// Several texts here differ from their names: AddRemove gives add_remove_all_files,
        /// OpenSelectedFile gives open_selected_files and ShowSelectedFilesInFolder gives
        /// show_selected_files_in_finder.
        /// </summary>
        public const string AddRemove = "add_remove_all_files";
        public const string MoveFile = "move_file";
        public const string CopySelectedfile = "copy_selected_file";
        public const string OpenSelectedFile = "open_selected_files";
        public const string ShowSelectedFilesInFolder = "show_selected_files_in_finder";
        public const string CopyFilePathsToClipboard = "copy_file_paths_to_clipboard";
        public const string DiffAgainstCurrent = "diff_against_current";
        public const string ExternalDiffSelectedFile = "external_diff_selected_file";
        /// <summary>
        /// manual_full_refresh and refresh are separate texts, so the two refresh paths stay
        /// distinguishable.
        /// </summary>
        public const string ManualFullRefresh = "manual_full_refresh";
        public const string Refresh = "refresh";

        // Subtree
        public const string SubtreeUpdate = "subtree_update";
        public const string SubtreeReplace = "subtree_replace";
        public const string SubtreeLink = "subtree_link";
        public const string SubtreeAdd = "subtree_add";
        public const string SubtreeRemove = "subtree_remove";
        public const string SubtreePull = "subtree_pull";
        public const string SubtreePush = "subtree_push";

        // Graft
        public const string Graft = "graft";
        public const string AbortGraft = "abort_graft";
        public const string ContinueGraft = "continue_graft";

        // Reset
        public const string Reset = "reset";

        // Archive
        public const string Archive = "archive";
        public const string ArchiveSelected = "archive_selected";

        // Log
        public const string LogSelected = "log_selected";
        // Blame
        public const string BlameSelected = "blame_selected";
        // Backout
        public const string Backout = "backout";
        // Transplant
        public const string Transplant = "transplant";

        // Clone
        public const string Clone = "clone";
        /// <summary>
        /// clone_svn is a separate text from clone, so the two kinds of clone can be told apart.
        /// </summary>
        public const string CloneSvn = "clone_svn";

        // Adding repository
        public const string AddRepository = "add_repository";

        // Git-fetch
        public const string Fetch = "fetch";
        public const string FetchRemote = "fetch_remote";

        // Copy commit hash to clipboard.
        public const string CopyCommitHashToClipboard = "copy_commit_hash_to_clipboard";

        // Show commit message popup
        public const string ShowCommitMsgPopup = "show_commit_message_popup";

        // Open repo settings window
        public const string OpenRepoSettings = "open_repo_settings";

        // Execute custom action
        public const string PerformCustomAction = "execute_custom_action";

        // Create repo
        public const string CreateRepo = "create_repo";

        // unfinished actions
        public const string ContinueUnfinishedAction = "continu_unfinished_action";
        public const string AbortUnfinishedAction = "abort_unfinished_action";

        // miscellaneous
        public const string OpenTerminal = "open_terminal";
        public const string StopTrackingSelectedFiles = "stop_tracking_selected_files";
        public const string ForceMessageToGuideline = "force_message_to_guideline";
        public const string CherryPick = "cherry_pick";

        // Pick Hosted Repo window
        public const string PickHostedRepo = "pick_hosted_repo";

        // Menu items
        public const string OpenPreferences = "open_preferences";
        public const string CheckForUpdates = "check_for_updates";

        // Bookmarks
        public const string BookmarkOpenRepos = "bookmark_open_repos";

        // Start SSH Agent
        public const string LaunchSshAgent = "launch_ssh_agent";

        // StartupTasks
        public const string StartupTasks = "startup_tasks";

        // Uniqueish to repo
        public const string RepoOpen = "repo_open";
        public const string MoveRepo = "move_repo";
        /// <summary>
        /// The InfoRepo texts are title-case words, and Remote Count contains a space, so they do
        /// not share the lower-case underscore shape of the event names beside them.
        /// </summary>
        public const string InfoRepoPath = "Path";
        public const string InfoRepoType = "Type";
        public const string InfoRepoRemoteCount = "Remote Count";
        public const string InfoRepoOldPath = "OldPath";
        public const string InfoRepoNewPath = "NewPath";

        // Registration
        public const string NoRemoteAccountsFound = "no_remote_accounts_found";
        public const string QuitFromWizard = "quit_from_wizard";
        public const string RegistrationCompleted = "registration_completed";
        public const string RegistrationFailed = "registration_failed";
        public const string RegistrationException = "registration_exception";
        public const string RegistrationInitialConfiguration = "registration_initial_configuration";
        public const string WizardStageRegistrationStarted = "wizard_stage_registration_started";
        /// <summary>
        /// Holds a composite-format placeholder and is filled with string.Format. For example,
        /// string.Format(AccountAddedFormat, "x") yields account_added_x, while passing the
        /// constant unformatted leaves the literal {0} in the text.
        /// </summary>
        public const string AccountAddedFormat = "account_added_{0}";
        /// <summary>
        /// Filled the same way, giving register_with_x for "x". string.Format inserts the argument
        /// verbatim without lower-casing it, so the caller controls the case of the final text.
        /// </summary>
        public const string RegisterWithFormat = "register_with_{0}";
        public const string AgreedToEula = "agreed_to_eula";
        public const string WizardStageRegistrationFinished = "wizard_stage_registration_finished";

        // Installation
        public const string WizardStageInstallToolsStarted = "wizard_stage_installtools_started";
        /// <summary>
        /// Tool installs report success and failure as two separate texts rather than one text
        /// carrying a result value.
        /// </summary>
        public const string ToolInstalledCompleted = "tool_installed_completed";
        public const string ToolInstalledFailed = "tool_installed_failed";

        public const string ConfiguredLineEndings = "configured_line_endings";
        public const string ConfiguredGlobalIgnore = "configured_global_ignore";

        /// <summary>
        /// Each wizard stage has a started and a finished text. Here the text writes installtools
        /// as one word, though the name splits it as InstallTools.
        /// </summary>
        public const string WizardStageInstallToolsFinished = "wizard_stage_installtools_finished";

        // Preferences
        public const string WizardStagePreferencesStarted = "wizard_stage_preferences_started";
        public const string AnalyticsOptOut = "analytics_opt_out";
        public const string ConfiguredCommitAuthor = "configured_commit_author";
        public const string WizardStagePreferencesFinished = "wizard_stage_preferences_finished";

        // Help
        public const string MenuHelpAbout = "open_about";
        /// <summary>
        /// Help texts do not echo their names: MenuHelpAbout, just above, gives open_about, and
        /// MenuHelpReleaseNotes gives open_releasenotes.
        /// </summary>
        public const string MenuHelpGetStartedWithSourcetree = "open_sourcetree_guide";
        public const string MenuHelpSourcetreeSupportWebsite = "open_support_website";
        public const string MenuHelpSourcetreeWebsite = "open_website";
        public const string MenuHelpReleaseNotes = "open_releasenotes";
        public const string MenuHelpGetGitRight = "open_git_microsite";

        // Bookmarks Sidebar
        public const string BookmarksSidebarPinned = "bookmarks_sidebar_pinned";
        /// <summary>
        /// All sidebar texts start with bookmarks_, but the word order can differ from the name, as
        /// BookmarksDraggedRepo gives bookmarks_add_repo_drag.
        /// </summary>
        public const string BookmarksOpenSidebarShortcut = "bookmarks_sidebar_shortcut";
        public const string BookmarksDraggedRepo = "bookmarks_add_repo_drag";
        public const string BookmarksFolderAdded = "bookmarks_add_folder";
    }

    /// <summary>
    /// Key is Source, and the other constants are values for it, written as title-case words with
    /// spaces. The text does not always echo the name, as Browser gives Browser View.
    /// </summary>
    public static class Source
    {
        public const string Key = "Source";
        public const string Sidebar = "Sidebar";
        public const string RepoWindow = "Repo Window";
        public const string LogView = "Log View";
        public const string CommitSheet = "Commit Sheet";
        public const string FileStatusView = "File Status View";
        public const string Browser = "Browser View";
        public const string Toolbar = "Toolbar";
        public const string PushSheet = "Push Sheet";
        public const string MainMenu = "Main Menu";
        public const string HostingServices = "Hosting Services";
        public const string SubtreeSheet = "Subtree Sheet";
        public const string TagDialog = "Tag Dialog";
        public const string CloneDialog = "Clone Dialog";
        public const string DiffView = "Diff View";
        // welcome wizard
        public const string WelcomeWizard = "Welcome Wizard";
        // preferences
        public const string Preferences = "Preferences Windows";
        /// <summary>
        /// MainWindow and NewTab follow the preferences entry without a heading of their own and
        /// are plain Source values like the rest.
        /// </summary>
        public const string MainWindow = "Main Window";
        public const string NewTab = "New Tab";
        // bookmarks sidebar
        public const string BookmarksSidebar = "Bookmarks Sidebar";
    }

    /// <summary>
    /// Same shape as Source: Key is Current View, and Log, File List, Search and Stash are the
    /// values beside it.
    /// </summary>
    public static class View
    {
        public const string Key = "Current View";
        public const string Log = "Log";
        public const string FileList = "File List";
        public const string Search = "Search";
        public const string Stash = "Stash";
    }

    /// <summary>
    /// Unlike Action, Source and View, this class has no Key constant; each of its five entries is
    /// itself a title-case name with spaces.
    /// </summary>
    public static class Property
    {
        // installation
        public const string InstallationMechanism = "Installation Mechanism";
        //registration
        public const string RegistrationAccountType = "Registration Account Type";
        /// <summary>
        /// The Git and Hg installation-type names differ only in that one word, so match the full
        /// text when reading values back.
        /// </summary>
        public const string RegistrationGitInstallationType = "Registration Git Installation Type";
        public const string RegistrationHgInstallationType = "Registration Hg Installation Type";
        public const string RegistrationElapsedTimeMS = "Registration Elapsed Time MS";
    }
}
