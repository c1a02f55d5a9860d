/*
 * Extends the string Result of a dialog with a nullable integer for a custom button choice.
 */
using SourceTree.Api.Utils;

namespace SourceTree.Notifications
{
    [ExperimentalApi]
    public interface IInteractiveNotificationResult : INotificationResult
    {
        int? CustomButtonResult { get; }
    }
}
