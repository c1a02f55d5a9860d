using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SourceTree.Diagnostics
{
    /// <summary>
    /// The application's one trace switch, "SourceTree", at Info unless the configuration sets it.
    /// </summary>
    [Export(typeof(ITraceManager))]
    public class DefaultTraceManager : ITraceManager
    {
        public TraceSwitch TraceSwitch { get; } = new TraceSwitch("SourceTree", "SourceTree trace level", nameof(TraceLevel.Info));
    }
}
