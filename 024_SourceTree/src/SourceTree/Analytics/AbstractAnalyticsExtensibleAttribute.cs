/*
 * Base for IAnalyticsAttribute whose Name and Value only subclasses can set; ToString returns the
 * name without the value.
 */
namespace SourceTree.Analytics
{
    public abstract class AbstractAnalyticsExtensibleAttribute : IAnalyticsAttribute
    {
        public string Name { get; protected set; }
        public string Value { get; protected set; }

        public override string ToString()
        {
            return Name;
        }

        protected AbstractAnalyticsExtensibleAttribute()
        {
        }
    }
}
