/*
 * Declares an experimental-marked contract: a Run method returning bool and a read-only Completed
 * flag.
 */
using Atlassian.Utilities.Attributes;

namespace SourceTree.Onboarding
{
    [ExperimentalApi]
    public interface IOnboardingManager
    {
        bool Run();
    
        bool Completed { get; }
    }
}
