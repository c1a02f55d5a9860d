using SourceTree.Api.Utils;

namespace SourceTree.Diagnostics
{
    /// <summary>
    /// Central handling of failed external commands, for example git exit codes.
    /// </summary>
    [ExperimentalApi]
    public interface IFailureHandler
    {
        /// <summary>
        ///     Generally Handle a Failure and optionally show it to the user
        /// </summary>
        /// <param name="path">The path of the repo in use</param>
        /// <param name="context">e.g. git</param>
        /// <param name="exitCode">Process exit code</param>
        /// <param name="errorOutput">cmd std err</param>
        void HandleGeneralTaskFailure(
            string path,
            string context,
            int exitCode,
            string errorOutput,
            bool displayToUser);
    }
}
