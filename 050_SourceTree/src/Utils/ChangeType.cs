/*
 * Four kinds of change, declared in the order CHANGED, CREATED, DELETED, LOG.
 */
namespace SourceTree.Utils
{
    public enum ChangeType
    {
        CHANGED,
        CREATED,
        DELETED,
        LOG
    }
}
