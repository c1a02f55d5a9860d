/*
 * Exposes a single read-only Resolution string.
 */
using SourceTree.Api.Utils;

namespace SourceTree.UI
{
    [ExperimentalApi()]
    public interface IUIManager
    {
        string Resolution { get; }
    }
}
