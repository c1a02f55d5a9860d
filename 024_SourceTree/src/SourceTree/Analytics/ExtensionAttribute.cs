/*
 * Fixes the attribute name to Extension and takes only the value from the caller, storing it
 * unchecked.
 */
namespace SourceTree.Analytics
{
    public class ExtensionAttribute : AbstractAnalyticsExtensibleAttribute
    {
        public ExtensionAttribute(string value)
        {
            this.Name = "Extension";
            this.Value = value;
        }
    }
}
