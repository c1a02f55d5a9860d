/*
 * Exposes a bool-returning Run, read-only Ran and Completed flags, and a post-registration
 * notification trigger.
 */
using SourceTree.Api.Utils;

namespace SourceTree.Onboarding
{
    [ExperimentalApi()]
    public interface IOnboardingManager
    {
        bool Run();

        bool Ran { get; }

        bool Completed { get; }

        void TriggerPostRegistrationNotifications();
    }
}
