/*
 * Holds a custom-action keyword's key and description, both fixed at construction.
 */
namespace SourceTree.CustomActions
{
    public class CustomActionKeyword
    {
        public CustomActionKeyword(string key, string description)
        {
            Key = key;
            Description = description;
        }

        public string Key { get; }

        public string Description { get; }
    }
}
