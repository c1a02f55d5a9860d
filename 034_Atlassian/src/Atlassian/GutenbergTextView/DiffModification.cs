/*
 * Names the five change states that a diff line can be tagged with.
 */
namespace Atlassian.GutenbergTextView
{
    public enum DiffModification
    {
        None,
        Removed,
        Empty,
        Added,
        Changed,
    }
}
