/*
 * Stash entry: name, date as text, and description.
 */
namespace SourceTree.Model
{
    public struct Stash
    {
        public string Name;
        public string Date;
        public string Description;
    }
}
