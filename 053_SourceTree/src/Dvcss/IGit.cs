using SourceTree.Model.Dvcss;

namespace SourceTree.Dvcss
{
    /// <summary>
    /// The Git version-control tool, so it can be imported apart from other IDvcs exports.
    /// </summary>
    public interface IGit : IDvcs
    {
    }

    /// <summary>
    /// An add-on to the Git installation, such as a credential helper; Git imports all of them.
    /// </summary>
    public interface IGitExtension : IDvcsExtension
    {
    }
}
