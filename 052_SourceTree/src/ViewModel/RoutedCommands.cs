/*
 * Declares one shared RoutedUICommand instance per repository-window action. Each is created once,
 * on first use of the class, with its text and name set to the same identifier and this class as
 * owner. Because RoutedCommand does not override equality, a handler keyed by one of these
 * instances, as CommandSink's dictionaries are, matches only that instance.
 */
using System.Windows.Input;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// The repository window's commands; file lists and dialogs raise them and the view models that
    /// registered them (see CommandSink) carry them out.
    /// </summary>
    public static class RoutedCommands
    {
        /// <summary>
        /// The first constructor argument is the text WPF exposes on the command and the second its
        /// name; both being the identifier, a menu item that takes its header from the command
        /// shows that identifier unless it sets its own.
        /// </summary>
        public static readonly RoutedUICommand AddCommand = new RoutedUICommand("Add", "Add", typeof(RoutedCommands));
        public static readonly RoutedUICommand AddRemoveCommand = new RoutedUICommand("AddRemove", "AddRemove", typeof(RoutedCommands));
        public static readonly RoutedUICommand BlameSelectedCommand = new RoutedUICommand("BlameSelected", "BlameSelected", typeof(RoutedCommands));
        public static readonly RoutedUICommand CopyPathCommand = new RoutedUICommand("CopyPath", "CopyPath", typeof(RoutedCommands));
        /// <summary>
        /// DiscardSelected and Discard are separate instances, as are Remove and AddRemove, so a
        /// handler registered for one of a pair is never reached through the other.
        /// </summary>
        public static readonly RoutedUICommand DiscardSelectedCommand = new RoutedUICommand("DiscardSelected", "DiscardSelected", typeof(RoutedCommands));
        public static readonly RoutedUICommand ExternalDiffCommand = new RoutedUICommand("ExternalDiff", "ExternalDiff", typeof(RoutedCommands));
        public static readonly RoutedUICommand IgnoreCommand = new RoutedUICommand("Ignore", "Ignore", typeof(RoutedCommands));
        public static readonly RoutedUICommand LogSelectedCommand = new RoutedUICommand("LogSelected", "LogSelected", typeof(RoutedCommands));
        public static readonly RoutedUICommand RemoveCommand = new RoutedUICommand("Remove", "Remove", typeof(RoutedCommands));
        public static readonly RoutedUICommand ResolveExtMergeCommand = new RoutedUICommand("ResolveExtMerge", "ResolveExtMerge", typeof(RoutedCommands));
        public static readonly RoutedUICommand ResolveMarkResolvedCommand = new RoutedUICommand("ResolveMarkResolved", "ResolveMarkResolved", typeof(RoutedCommands));
        public static readonly RoutedUICommand ResolveMarkUnresolvedCommand = new RoutedUICommand("ResolveMarkUnresolved", "ResolveMarkUnresolved", typeof(RoutedCommands));
        public static readonly RoutedUICommand ResolveRestartMergeCommand = new RoutedUICommand("ResolveRestartMerge", "ResolveRestartMerge", typeof(RoutedCommands));
        public static readonly RoutedUICommand ResolveUsingMineCommand = new RoutedUICommand("ResolveUsingMine", "ResolveUsingMine", typeof(RoutedCommands));
        public static readonly RoutedUICommand ResolveUsingTheirsCommand = new RoutedUICommand("ResolveUsingTheirs", "ResolveUsingTheirs", typeof(RoutedCommands));
        public static readonly RoutedUICommand StageCommand = new RoutedUICommand("Stage", "Stage", typeof(RoutedCommands));
        public static readonly RoutedUICommand ToggleStagingCommand = new RoutedUICommand("ToggleStaging", "ToggleStaging", typeof(RoutedCommands));
        /// <summary>
        /// ToggleStagingMultiple is a separate command from ToggleStaging; registering a handler
        /// for one does nothing for the other.
        /// </summary>
        public static readonly RoutedUICommand ToggleStagingMultipleCommand = new RoutedUICommand("ToggleStagingMultiple", "ToggleStagingMultiple", typeof(RoutedCommands));
        public static readonly RoutedUICommand TrackInGitLfsCommand = new RoutedUICommand("TrackInGitLfs", "TrackInGitLfs", typeof(RoutedCommands));
        public static readonly RoutedUICommand UnstageCommand = new RoutedUICommand("Unstage", "Unstage", typeof(RoutedCommands));
        public static readonly RoutedUICommand CommitAllCommand = new RoutedUICommand("CommitAll", "CommitAll", typeof(RoutedCommands));
        public static readonly RoutedUICommand DiscardCommand = new RoutedUICommand("Discard", "Discard", typeof(RoutedCommands));
        public static readonly RoutedUICommand BranchCommand = new RoutedUICommand("Branch", "Branch", typeof(RoutedCommands));
        public static readonly RoutedUICommand TagCommand = new RoutedUICommand("Tag", "Tag", typeof(RoutedCommands));
        public static readonly RoutedUICommand RepoSettingsCommand = new RoutedUICommand("RepoSettings", "RepoSettings", typeof(RoutedCommands));
        public static readonly RoutedUICommand AddSubmoduleCommand = new RoutedUICommand("AddSubmodule", "AddSubmodule", typeof(RoutedCommands));
        public static readonly RoutedUICommand AddLinkSubtreeCommand = new RoutedUICommand("AddLinkSubtree", "AddLinkSubtree", typeof(RoutedCommands));
    }
}
