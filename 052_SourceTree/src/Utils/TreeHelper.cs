using SourceTree.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceTree.Utils
{
    /// <summary>
    /// Static helpers that build, filter and relink the node trees used by the file status and
    /// branch/bookmark views.
    /// </summary>
    public static class TreeHelper
	{
		#region Private methods

		private static void RecurseUpdateTreeParentLinks(IEnumerable<TreeViewNode> tree, TreeViewNode parent)
		{
			foreach(var item in tree)
			{
				// Top-level nodes receive a null parent. Leaves are not descended into.
				item.Parent = parent;
				if (!item.IsLeaf)
					RecurseUpdateTreeParentLinks(item.Children, item);
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Update the parent links in a tree.
		/// </summary>
		/// <remarks>This is hard to do during creation since we use a List to store nodes.</remarks>
		public static void UpdateTreeParentLinks(IEnumerable<TreeViewNode> tree)
		{
			RecurseUpdateTreeParentLinks(tree, null);
		}

		/// <summary>
		/// Converts a flat list of file path records to a hierarchical tree.
		/// </summary>
		public static IEnumerable<FileStatusTreeViewNode> FlatFileEntityListToTree(IEnumerable<FileStatusRecord> records)
		{
			List<FileStatusTreeViewNode> tree = new List<FileStatusTreeViewNode>();
			FileStatusTreeViewNode parent	  = null;

			if(records != null)
			{
				// Sorting by full path puts files from the same folder next to each other, which
				// is what lets the shortcut below reuse the previous parent. Because the order is
				// descending, a folder's files are added in reverse order, e.g. "src\b.cs" before
				// "src\a.cs".
				var orderedRecords = from r in records orderby r.Filepath descending select r;
				foreach(var rec in orderedRecords)
				{
					var New	  = new FileStatusTreeViewNode();
					New.Path  = rec.Filepath;
					New.IsLeaf= true;
					New.Name  = rec.Filename;
					New.FileRecord = rec;
					New.Status	   = rec.Status;

					// Staged files and staged folders start checked; every other type starts
					// unchecked.
					New.Checked = TreeHelper.FileTypeToFolderType(rec.Type) switch
					{
						FileStatusRecord.FileStatusEntityType.Staged => true,
						FileStatusRecord.FileStatusEntityType.StagedFolder => true,
						_ => false
					};

					// Root node?  Compare current pathname to last node on tree.
					if(!string.IsNullOrEmpty(rec.Path))
					{
						// The last parent is reused only when both its path and its
						// staged/unstaged type match. Without the type check, staged and unstaged
						// files from the same folder would end up under one folder node.
						if(parent != null && parent.Path.Equals(rec.Path)
						&& TreeHelper.FileTypeToFolderType(rec.Type) == parent.FileRecord.Type)
						{
							// Put file at end of parent's child list :)
							parent.Children.Add(New);
							New.Parent = parent;
						}
						else
						{
							// Either there is no last node, or it's path doesn't match the cur file's
							// path, or the parent is the wrong folder type (staged vs unstaged).  We
							// need to build the tree from the last folder pointer (or root) down to
							// the file's path.  BuildTree() will return a potentially new last-folder
							// pointer and we can add the new file to that.  BuildTree() should take
							// care of the folder creation for us.
							string[] components = rec.Path.Split(Path.DirectorySeparatorChar);
							
							/* BuildTree() version that starts at the root of the tree. */
							parent = BuildTreeFindParentAtRoot(tree, components, TreeHelper.FileTypeToFolderType(rec.Type), New.Checked);

							parent.Children.Add(New);
							New.Parent = parent;
						}
					}
					else
					{
						// Root file - no path.
						tree.Add(New);
					}
				}

				return tree;
			}
			return tree;
		}
		
		/// <summary>
		/// Maps a staged file or staged folder record type to <code>Staged</code>.
		/// For all other types, returns <code>Unstaged</code>.
		/// </summary>
		/// <returns>If <b>fileType</b> is a Staged file or folder, Staged.  Else, Unstaged.</returns>
		public static FileStatusRecord.FileStatusEntityType FileTypeToFolderType(FileStatusRecord.FileStatusEntityType fileType)
		{
			return fileType switch
			{
				FileStatusRecord.FileStatusEntityType.Staged => FileStatusRecord.FileStatusEntityType.Staged,
				FileStatusRecord.FileStatusEntityType.StagedFolder => FileStatusRecord.FileStatusEntityType.Staged,
				_ => FileStatusRecord.FileStatusEntityType.Unstaged,
			};
		}

		/// <summary>
		/// Finds or creates the top-level folder for components[0], then descends through the rest.
		/// The caller must pass at least one component; Split always returns at least one.
		/// </summary>
		private static FileStatusTreeViewNode BuildTreeFindParentAtRoot(	List<FileStatusTreeViewNode> 		tree, 
																			string[] 							components,
																			FileStatusRecord.FileStatusEntityType 	folderType,
																			bool?											isChecked)
		{
			string Path							= components.First();
			FileStatusTreeViewNode DirName		= null;
			foreach(var node in tree)
			{
				if(node.Name.Equals(Path, StringComparison.CurrentCultureIgnoreCase))
				{
					DirName = node;
					break;
				}
			}

			// Current path component doesn't exist.  Make it.
			if(DirName == null)
			{
				DirName		   = new FileStatusTreeViewNode();
				DirName.Name   = Path;
				// A top-level folder's Path is just its own name, and nested paths are built from
				// it.
				DirName.Path   = Path;
				DirName.IsLeaf = false;
				DirName.Checked= isChecked;
				var rec		   = new FileStatusRecord();

				if(folderType == FileStatusRecord.FileStatusEntityType.Staged)
					rec.Type = FileStatusRecord.FileStatusEntityType.StagedFolder;
				if(folderType == FileStatusRecord.FileStatusEntityType.Unstaged)
					rec.Type = FileStatusRecord.FileStatusEntityType.UnstagedFolder;
				rec.Filename	= Path;
				DirName.FileRecord = rec;
				
				tree.Add(DirName);
			}

			if(components.Count() > 1)
			{
				// Drops the first component, e.g. {"src","ui"} becomes {"ui"}, so each recursion
				// step handles one level.
				IEnumerable<string> subCompIt = components.Where((c, index) => index > 0);
				DirName = BuildTreeFindParent(DirName, subCompIt.ToArray(), folderType, isChecked);
			}

			return DirName;
		}

		/// <summary>
		/// Same as the root variant, but it searches and creates folders under start.
		/// </summary>
		private static FileStatusTreeViewNode BuildTreeFindParent(	FileStatusTreeViewNode 				start, 
																	string[] 							components,
																	FileStatusRecord.FileStatusEntityType 	folderType,
																	bool?												isChecked)
		{
			string Path							= components.First();
			FileStatusTreeViewNode DirName		= null;
			foreach(var node in start.Children)
			{
				if(node.Name.Equals(Path, StringComparison.CurrentCultureIgnoreCase))
				{
					DirName = (FileStatusTreeViewNode)node;
					break;
				}
			}

			// Current path component doesn't exist.  Make it.
			if(DirName == null)
			{
				DirName		   = new FileStatusTreeViewNode();
				DirName.Name   = Path;
				DirName.Path   = System.IO.Path.Combine(start.Path, Path);
				DirName.IsLeaf = false;
				DirName.Checked= isChecked;
				var rec		   = new FileStatusRecord();

				if(folderType == FileStatusRecord.FileStatusEntityType.Staged)
					rec.Type = FileStatusRecord.FileStatusEntityType.StagedFolder;
				if(folderType == FileStatusRecord.FileStatusEntityType.Unstaged)
					rec.Type = FileStatusRecord.FileStatusEntityType.UnstagedFolder;
				// Nested folders store their full path in Filename, while top-level folders store
				// only their name.
				rec.Filename	= DirName.Path;
				DirName.FileRecord = rec;
				
				// This marks start as a branch as soon as it gains a child.
				start.IsLeaf = false;
				start.Children.Add(DirName);
				DirName.Parent = start;
			}

			if(components.Count() > 1)
			{
				IEnumerable<string> subCompIt = components.Where((c, index) => index > 0);
				DirName = BuildTreeFindParent(DirName, subCompIt.ToArray(), folderType, isChecked);
			}

			return DirName;
		}

		/// <summary>
		/// Search/filter a file tree.
		/// </summary>
		/// <param name="nodes">The nodes to search</param>
		/// <param name="searchText">Text to search for in the file entity record Filepath and Filename properties.</param>
		/// <param name="selectedVisibleNodes">A list of visible nodes that are selected.</param>
		/// <returns>True if any nodes are visible, false if no nodes match the search criteria.</returns>
		public static bool FilterFileTree(IEnumerable<FileStatusTreeViewNode> nodes, string searchText, out List<FileStatusTreeViewNode> selectedVisibleNodes)
		{
			bool hasVisibleChildren					= false;
			List<FileStatusTreeViewNode> selVisNodes= new List<FileStatusTreeViewNode>();
			if(nodes != null)
			{
				foreach(var node in nodes)
				{
					// Nodes without a record are skipped. Their visibility and selection are left
					// unchanged, and they do not count toward the result.
					if(node.FileRecord == null)
						continue;

					if(node.HasChildren)
					{
						List<FileStatusTreeViewNode> nl;
						// A folder is visible only if at least one of its descendants is visible.
						// Selected visible nodes from deeper levels are gathered into the same
						// list.
						node.IsVisible = TreeHelper.FilterFileTree(node.Children.Cast<FileStatusTreeViewNode>(), searchText, out nl);
						if(nl != null)
							selVisNodes.AddRange(nl);
					}
					else
					{
						// Leaf - check filename
						if((string.IsNullOrEmpty(node.FileRecord.Filepath) == false && node.FileRecord.Filepath.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) > -1)
						|| (string.IsNullOrEmpty(node.FileRecord.Filename) == false && node.FileRecord.Filename.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) > -1))
						{
							node.IsVisible = true;
						}
						else
						{
							node.IsVisible = false;
						}
					}
					
					// Only visible nodes can stay selected, so a filter change clears the
					// selection on anything it hides.
					if(node.IsVisible)
					{
						hasVisibleChildren = true;
						if(node.IsSelected)
							selVisNodes.Add(node);
					}
					else
					{
						// Node is not visible - ensure that it's not selected.
						// This is the only other place to de-select a node in the app.  It forces
						// de-selection when the user changes filter criteria.
						node.IsSelected = false;
					}
				}
			}

			selectedVisibleNodes = selVisNodes;
			return hasVisibleChildren;
		}

		/// <summary>
		/// Flattens the tree hierarchy of an items collection containing branches that contain nothing 
		/// but bookmarks.  The bookmark/branch tree can have N levels, e.g.
		/// - *Branch
		/// -- BranchName1
		/// -- BranchName2
		/// -- BranchName5
		/// 
		/// This will become:
		/// - BranchName1
		/// - BranchName2
		/// - BranchName5
		/// </summary>
		public static IEnumerable<TreeViewNode> FlattenBookmarks(IEnumerable<TreeViewNode> list)
		{
			List<TreeViewNode> result= new List<TreeViewNode>();
			if(list != null)
			{
				foreach(var item in list)
				{
					if(item.HasChildren)
					{
						// Select all nodes in item.Children that also have children.  Recursively call FlattenBookmarks() and get their flattened
						// list.  Add the result to a results list.  Remove items from the current node.
						var items= from p in item.Children where p.HasChildren select p;
						// Only children that have children of their own are flattened here. Their
						// results are added before the current item itself.
						var moved= TreeHelper.FlattenBookmarks(items);
						result.AddRange(moved);

						// ToArray copies the lazy query over Children before any removal. Removing
						// children while the query is still reading that collection would break
						// the enumeration.
						foreach(var child in items.ToArray())
						{
							child.Parent = null;
							item.Children.Remove(child);
						}
					}

					// Nodes that are not bookmarks are dropped from the result. Their children
					// that have no children of their own stay attached to them.
					var bm = item as AbstractBookmarkNode;
					if(bm != null)
					{
						result.Add(bm);
					}
				}
			}
			return result;
		}

		#endregion
	}
}
