/*
 * Jira is 0 and Crucible is 1, while Other is fixed at 99.
 */
namespace SourceTree.Model
{
    public enum CommitTextLinkType
    {
        Jira,
        Crucible,
        Other = 99
    }
}
