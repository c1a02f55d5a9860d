/*
 * Exposes a System.Diagnostics TraceSwitch, whose Level sets trace verbosity.
 */
using System.Diagnostics;
using SourceTree.Api.Utils;

namespace SourceTree.Diagnostics
{
    [ExperimentalApi]
    public interface ITraceManager
    {
        TraceSwitch TraceSwitch { get; }
    }
}
