/*
 * Contract for a single call that sets up logging.
 */
namespace SourceTree.Logging
{
    public interface ILoggingManager
    {
        void InitLogging();
    }
}
