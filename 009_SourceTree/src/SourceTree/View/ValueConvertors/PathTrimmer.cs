/*
 * Declares an empty PathTrimmer class with no members or behaviour.
 */
namespace SourceTree.View.ValueConvertors
{
    public class PathTrimmer
    {
    }
}
