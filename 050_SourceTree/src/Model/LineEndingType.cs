/*
 * Win32 or Unix line endings, or Unknown.
 */
namespace SourceTree.Model
{
    public enum LineEndingType
    {
        Win32,
        Unix,
        Unknown
    }
}
