using SourceTree.Model.Dvcss;

namespace SourceTree.Dvcss
{
    /// <summary>
    /// The Mercurial version-control tool, so it can be imported apart from other IDvcs exports.
    /// </summary>
    public interface IMercurial : IDvcs
    {
    }

    /// <summary>
    /// An add-on to the Mercurial installation, such as a credential helper; Mercurial imports all of them.
    /// </summary>
    public interface IHgExtension : IDvcsExtension
    {
    }
}
