using System.Threading.Tasks;

namespace SourceTree.Composition
{
    /// <summary>
    /// Satisfies the imports of a given object; the result tells whether composition succeeded.
    /// </summary>
    public interface ICompositionManager
    {
        /// <summary>
        ///     Compose all exports with the given instance.
        /// </summary>
        Task<bool> Compose(object parentInstance);
    }
}
