/*
 * Holds shared string constants and enums, each marked Obsolete so any use draws a compiler
 * warning; every enum member has an explicit int value.
 */
using System;

namespace SourceTree.Shared
{
    #region Constants

    /// <summary>
    /// Being const, these strings are copied into calling assemblies at compile time, so changing
    /// one requires recompiling the code that uses it.
    /// </summary>
    [Obsolete("Former SourceTreeShared class")]
    public static class Constants
    {
        public const String SubversionRemoteName = "Subversion";
        public const string DeprecatedSetting = "deprecated";
        public const String CommitTextFixedWidthFont = "Consolas";
        public const String UserCancelledPasswordText = @"User cancelled password prompt.";
    }

    #endregion Constants

    #region Enumerations

    /// <summary>
    /// Values are explicit, so Sourcetree is 7 though listed after Custom = 999, and SystemDefault
    /// is -1; default(DiffMergeTool) is therefore WinMerge, not SystemDefault.
    /// </summary>
    [Obsolete("Former SourceTreeShared class")]
    public enum DiffMergeTool : int
    {
        SystemDefault = -1, /* Check the exe path setting, system default (mac), if set use exe path */
        WinMerge = 0,
        KDiff3 = 1,
        P4Merge = 2,
        AraxisMerge = 3,
        TortoiseMerge = 4,
        DiffMerge = 5,
        BeyondCompare = 6,
        Custom = 999,
        Sourcetree = 7
    }

    [Obsolete("Former SourceTreeShared class")]
    public enum FileDoubleClickBehaviour : int
    {
        Open = 0,
        Stage = 1
    }

    /// <summary>
    /// default(FileStatusSorting) is PathAlphabetically, zero, not Nothing, which is -1.
    /// </summary>
    [Obsolete("Former SourceTreeShared class")]
    public enum FileStatusSorting : int
    {
        PathAlphabetically = 0,
        PathAlphabeticallyReversed = 1,
        FileNameAlphabetically = 2,
        FileNameAlphabeticallyReversed = 3,
        FileStatus = 4,
        CheckedUnchecked = 5,
        Nothing = -1
    }

    [Obsolete("Former SourceTreeShared class")]
    public enum FileStatusStagingViewMode : int
    {
        Fluid = 0,
        Split = 1,
        None = 2
    }

    [Obsolete("Former SourceTreeShared class")]
    public enum FileStatusViewMode : int
    {
        FlatSingle = 0,
        FlatMultiple = 1,
        Tree = 2
    }

    [Obsolete("Former SourceTreeShared class")]
    public enum HgPostPullMode : int
    {
        DoNothing = 0,
        Update = 1,
        Rebase = 2,
        FetchExtension = 3
    }

    [Obsolete("Former SourceTreeShared class")]
    public enum ParentMode : int
    {
        WorkingCopyParent = 0,
        SpecificCommit = 1
    }

    [Obsolete("Former SourceTreeShared class")]
    public enum ProxyMode : int
    {
        OperatingSystem = 0,
        Custom = 1
    }

    /// <summary>
    /// None is 3, between Search and Stash, so an unassigned RepoViewMode is FileStatus rather than
    /// None.
    /// </summary>
    [Obsolete("Former SourceTreeShared class")]
    public enum RepoViewMode : int
    {
        FileStatus = 0,
        Log = 1,
        Search = 2,
        None = 3,
        Stash = 4,
        Extension = 5,
        Personalised = 6,
        ProjectView = 7
    }

    /// <summary>
    /// default(SSHClient) is PuTTY, zero, which is what an unassigned field of this type holds.
    /// </summary>
    [Obsolete("Former SourceTreeShared class")]
    public enum SSHClient : int
    {
        PuTTY = 0,
        OpenSSH = 1,
    }
    #endregion Enumerations
}
