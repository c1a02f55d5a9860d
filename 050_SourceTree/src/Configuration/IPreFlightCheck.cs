using SourceTree.Api.Utils;

namespace SourceTree.Configuration
{
    /// <summary>
    /// A check run at startup; false cancels startup.
    /// </summary>
    [ExperimentalApi]
    public interface IPreFlightCheck
    {
        /// <summary>
        ///     Run the preflight check and return whether the check succeeded (true) or whether
        ///     to cancel startup (false)
        /// </summary>
        bool Run();
    }
}
