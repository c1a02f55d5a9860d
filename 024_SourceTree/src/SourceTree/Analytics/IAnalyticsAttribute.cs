using Atlassian.Utilities.Attributes;

namespace SourceTree.Analytics
{
    /// <summary>
    /// A piece of extra information that can go with a specific analytics event.
    /// 
    /// This is loosely modelled on HockeyApp's analytics TelemetryEvent Properties, except
    /// we don't have an "ensure there's only a few" business.
    /// </summary>
    [ExperimentalApi]
    public interface IAnalyticsAttribute
    {
        /// <summary>
        /// Key under which the value is reported.
        /// </summary>
        string Name { get; }
        string Value { get; }
    }
}
