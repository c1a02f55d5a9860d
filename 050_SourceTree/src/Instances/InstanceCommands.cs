namespace SourceTree.Instances
{
    /// <summary>
    /// The first argument a later launch forwards to the running instance, naming what it asks
    /// for.
    /// </summary>
    public static class InstanceCommands
    {
        public const string InstanceActivateCommand = "--activate";
        public const string InstanceCloneCommand = "--clone";
        public const string InstanceCloneWithLinkCommand = "--clonewithlink";
        public const string InstanceCheckoutRefCommand = "--checkoutref";
        public const string InstanceOpenRepoCommand = "--openrepo";
        public const string InstanceHelpCommand = "--help";
        public const string InstanceOpenRepoThenFileLogCommand = "--openrepofilelog";
        public const string InstanceOpenRepoThenCommitCommand = "--openrepocommit";
    }
}
