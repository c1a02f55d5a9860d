/*
 * Declares a single parameterless operation, UpdateUserConfig, that returns nothing to its caller.
 */
namespace Sourcetree.Installation
{
    public interface IApplicationUpdater
    {
        void UpdateUserConfig();
    }
}
