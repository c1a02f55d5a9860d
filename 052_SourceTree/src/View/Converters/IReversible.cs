/*
 * Lets a type report whether it is reversed through one read-only flag.
 */
namespace SourceTree.View.Converters {
    public interface IReversible {
        bool IsReversed { get; }

    }
}
