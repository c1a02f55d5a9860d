/*
 * Embedded is an alias of Internal (both 0), and Detect is -1.
 */
namespace SourceTree.Model
{
    public enum ToolLocation
    {
        Internal = 0,
        System = 1,
        Detect = -1,
        Embedded = Internal
    }
}
