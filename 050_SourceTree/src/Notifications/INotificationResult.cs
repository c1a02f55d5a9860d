/*
 * Carries a dialog's outcome as one string; the interactive result type extends it.
 */
using SourceTree.Api.Utils;

namespace SourceTree.Notifications
{
    [ExperimentalApi]
    public interface INotificationResult
    {
        string Result { get; }
    }
}
