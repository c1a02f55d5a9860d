/*
 * Ahead and Behind counts, both 0 in a default instance.
 */
namespace SourceTree.Model
{
    public struct AheadBehind
    {
        public int Ahead;
        public int Behind;
    }
}
