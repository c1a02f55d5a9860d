/*
 * Helpers for walking file-status tree nodes and for moving file selection and expansion state
 * into and out of WPF tree and data-grid views. The two walkers visit each node before its
 * children, and GetTreeSelectedFileRecords uses one of them to collect leaf records under selected
 * nodes. ExpandedFilePaths and RestoreFileTreeViewNodeState form a save-and-restore pair keyed by
 * name and path strings, and the restore removes entries from the selected set as it matches them.
 * The data-grid helpers do nothing until the sender's ItemContainerGenerator reports its
 * containers as generated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Converters;
using SourceTree.Model;
using SourceTree.View.Controls;

namespace SourceTree.Scheduler
{
    public static class ViewHelper
    {
        /// <summary>
        /// Depth-first, pre-order: act runs on a node before any of its descendants. A null
        /// collection or null Children is skipped, but Cast throws if a child is not a
        /// FileStatusTreeViewNode.
        /// </summary>
        public static void TraverseFileStatusTreeViewNodes(IEnumerable<FileStatusTreeViewNode> nodes, System.Action<FileStatusTreeViewNode> act)
        {
            if (nodes != null)
            {
                foreach (FileStatusTreeViewNode node in nodes)
                {
                    act(node);

                    if (node.Children != null)
                        TraverseFileStatusTreeViewNodes(node.Children.Cast<FileStatusTreeViewNode>(), act);
                }
            }
        }

        /// <summary>
        /// Lazy pre-order flattening. Unlike the walker above it has no null checks, so a null
        /// nodes or Children throws during enumeration, and OfType drops children of other types.
        /// </summary>
        public static IEnumerable<FileStatusTreeViewNode> FlattenFileRecords(this IEnumerable<FileStatusTreeViewNode> nodes)
        {
            foreach (FileStatusTreeViewNode node in nodes)
            {
                yield return node;

                foreach (FileStatusTreeViewNode fileRecord in ViewHelper.FlattenFileRecords(node.Children.OfType<FileStatusTreeViewNode>()))
                {
                    yield return fileRecord;
                }
            }
        }

        public static IEnumerable<FileStatusRecord> GetTreeSelectedFileRecords(this IEnumerable<FileStatusTreeViewNode> nodes)
        {
            List<FileStatusRecord> selectedFiles = new List<FileStatusRecord>();

            // A selected leaf adds its own record, and a selected folder adds every leaf beneath
            // it. The outer walk still descends into that folder, so a leaf selected along with
            // its folder is added once per path, twice in that case.
            ViewHelper.TraverseFileStatusTreeViewNodes(nodes, node =>
            {
                if (node.IsSelected)
                {
                    if (node.IsLeaf)
                    {
                        selectedFiles.Add(node.FileRecord);
                    }
                    else
                    {
                        ViewHelper.TraverseFileStatusTreeViewNodes(node.Children.Select(x => x as FileStatusTreeViewNode), childNode =>
                        {
                            if (childNode.IsLeaf)
                            {
                                selectedFiles.Add(childNode.FileRecord);
                            }
                        });
                    }
                }
            });

            return selectedFiles;
        }

        /// <summary>
        /// Find the container for an item in an ItemContainerGenerator and select it into the grid.
        /// </summary>
        public static bool SelectItemsForDataGrid(object sender, SourceTreeDataGrid grid, IEnumerable<FileStatusRecord> items)
        {
            bool isContainersFound = false;
            // our sender is the object that we queried for containers
            ItemContainerGenerator generator = sender as ItemContainerGenerator;

            // Until the generator reports ContainersGenerated, ContainerFromItem can return null
            // for every item, so nothing is selected and false is returned.
            if (generator != null && generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {

                // Items whose row container has not been generated are skipped rather than
                // failing.
                foreach (FileStatusRecord item in items)
                {
                    // Get this item's container
                    DataGridRow container = generator.ContainerFromItem(item) as DataGridRow;
                    // set it to selected if not null
                    if (container != null)
                    {
                        // The row, the record's own flag and the grid's SelectedItems are all
                        // updated, so view and model agree.
                        container.IsSelected = true;
                        item.IsSelected = true;
                        grid.SelectedItems.Add(item);

                        isContainersFound = true;
                    }
                }
            }

            return isContainersFound;
        }

        /// <summary>
        /// Copies each realized row's selection state onto its FileStatusRecord, then reports
        /// whether any row is selected.
        /// </summary>
        public static bool SelectDefaultItemForDataGrid(object sender)
        {
            // our sender is the object that we queried for containers
            ItemContainerGenerator generator = sender as ItemContainerGenerator;

            if (generator != null && generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // ToList materializes the containers once, so the loop and the final Any use the
                // same rows.
                var containers = generator.Items
                    .Select(a => generator.ContainerFromItem(a))
                    .OfType<DataGridRow>()
                    .ToList();

                foreach (DataGridRow container in containers)
                {
                    FileStatusRecord item = container.Item as FileStatusRecord;

                    if (item != null)
                    {
                        item.IsSelected = container.IsSelected;
                    }
                }

                return containers.Any(a => a.IsSelected);
            }
            return false;
        }

        /// <summary>
        /// Keys are Filename values, so two expanded folders with the same Filename produce one
        /// entry. The as cast throws if Flatten yields a node of another type.
        /// </summary>
        public static HashSet<string> ExpandedFilePaths(IEnumerable<FileStatusTreeViewNode> fileTree)
        {
            HashSet<string> result = new HashSet<string>();
            if (fileTree != null)
            {
                foreach (FileStatusTreeViewNode node in fileTree)
                {
                    IEnumerable<TreeViewNode> flatTreeNodes = node.Flatten();
                    foreach (TreeViewNode flatTreeNode in flatTreeNodes)
                    {
                        if (flatTreeNode.HasChildren && flatTreeNode.IsExpanded)
                        {
                            result.Add((flatTreeNode as FileStatusTreeViewNode).Filename);
                        }
                    }
                }
            }

            return result;
        }

        public static bool RestoreFileTreeViewNodeState(HashSet<string> selectedFiles, IEnumerable<FileStatusTreeViewNode> nodes, HashSet<string> nodesToExpand, bool? selectionWasStagingArea = null)
        {
            bool isContainerSelected = false;
            // With nothing to select or expand, the tree is left untouched and false is returned.
            if ((selectedFiles == null || selectedFiles.Count == 0) &&
                (nodesToExpand == null || nodesToExpand.Count == 0))
                return isContainerSelected;

            if (nodes != null)
            {
                foreach (FileStatusTreeViewNode node in nodes)
                {
                    FileStatusRecord record = node.FileRecord;
                    // Matched by Filename, the same key ExpandedFilePaths saves. A node not in the
                    // set is collapsed, not left as it was.
                    node.IsExpanded = nodesToExpand != null && nodesToExpand.Contains(record.Filename);

                    if (selectedFiles != null && selectedFiles.Any())
                    {
                        // When the area flag is given, a node can only be selected if its Type
                        // belongs to that area. Because && short-circuits, a node of the wrong
                        // type does not consume the path.
                        if (selectionWasStagingArea != null)
                        {
                            if (selectionWasStagingArea.Value)
                            {
                                // The lookup key is the first non-null of Filepath, Filename and
                                // Path. Remove both tests and consumes the entry, so each saved
                                // path selects at most one node.
                                node.IsSelected =
                                    (node.Type == FileStatusRecord.FileStatusEntityType.Staged ||
                                     node.Type == FileStatusRecord.FileStatusEntityType.Unstaged) &&
                                    selectedFiles.Remove(record.Filepath ?? record.Filename ?? record.Path);
                            }
                            else
                            {
                                node.IsSelected =
                                    (node.Type == FileStatusRecord.FileStatusEntityType.FileUnstaged ||
                                     node.Type == FileStatusRecord.FileStatusEntityType.UntrackedUnstaged) &&
                                    selectedFiles.Remove(record.Filepath ?? record.Filename ?? record.Path);
                            }

                            if (node.IsSelected)
                                isContainerSelected = true;
                        }
                        else if (selectedFiles.Remove(record.Filepath ?? record.Filename ?? record.Path))
                        {
                            node.IsSelected = true;
                            isContainerSelected = true;
                        }

                        // Recursion only happens inside the selection branch, so with no files
                        // left to select, deeper nodes keep their expansion state. The recursive
                        // call omits selectionWasStagingArea, so descendants use the untyped
                        // match.
                        if (selectedFiles.Any() && node.HasChildren)
                        {
                            // Example: with selectedFiles {"a/b.txt"} and no flag, folder "a" does
                            // not match, its child "a/b.txt" is removed and selected, and the
                            // child call's true is ORed into the parent's result.
                            bool hasChildSelection = RestoreFileTreeViewNodeState(selectedFiles, node.Children.Cast<FileStatusTreeViewNode>(), nodesToExpand);
                            isContainerSelected |= hasChildSelection;
                        }
                    }
                }
            }

            // True if any node at this level or below was selected, and the caller's selectedFiles
            // set is left holding only the paths that matched no node.
            return isContainerSelected;
        }
    }
}
