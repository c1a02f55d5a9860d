namespace SourceTree.Shared
{
    /// <summary>
    /// Names of the settings that hold the chosen diff and merge tools.
    /// </summary>
    public static class AppSettings
    {
        public const string DiffTool = "DiffTool";
        public const string DiffToolPath = "DiffToolPath";
        public const string DiffToolArgs = "DiffToolArgs";
        public const string DiffCustomCmd = "DiffCustomCmd";
        public const string MergeTool = "MergeTool";
        public const string MergeToolPath = "MergeToolPath";
        public const string MergeToolArgs = "MergeToolArgs";
        public const string MergeCustomCmd = "MergeCustomCmd";
        public const string MergeCustomArgs = "MergeCustomArgs";
    }
}
