/*
 * Pairs a changed file's path with the kind of change.
 */
namespace SourceTree.Utils
{
    public class FileEvent
    {
        public ChangeType ChangeType { get; set; }

        public string Path { get; set; }
    }
}
