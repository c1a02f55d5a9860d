using System.Collections.Generic;
using System.Linq;

namespace SourceTree.Model;

public static class FileStatusTreeViewNodeExtensions
{
    /// <summary>
    /// The file records of every leaf below the node.
    /// </summary>
    public static IEnumerable<FileStatusRecord> GetAllChildren(this FileStatusTreeViewNode node)
    {
        return Descendants(node).Where(n => n.IsLeaf && n.FileRecord != null).Select(n => n.FileRecord);
    }

    /// <summary>
    /// Every folder below the node, at any depth.
    /// </summary>
    public static IEnumerable<FileStatusTreeViewNode> GetAllChildFolders(this FileStatusTreeViewNode node)
    {
        return Descendants(node).Where(n => !n.IsLeaf);
    }

    private static IEnumerable<FileStatusTreeViewNode> Descendants(FileStatusTreeViewNode node)
    {
        if (node.Children == null) return Enumerable.Empty<FileStatusTreeViewNode>();
        var children = node.Children.OfType<FileStatusTreeViewNode>().ToList();
        return children.Concat(children.SelectMany(Descendants));
    }
}
