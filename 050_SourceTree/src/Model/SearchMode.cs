/*
 * Search by commit message, file changes or author.
 */
namespace SourceTree.Model
{
    public enum SearchMode
    {
        CommitMessage,
        FileChanges,
        Author
    }
}
