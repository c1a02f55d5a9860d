/*
 * Pairs diff option flags with the kind of diff.
 */
namespace SourceTree.Model
{
    public struct DiffEnvironment
    {
        public DiffOptions Opts;

        public DiffType Type;
    }
}
