/*
 * Contract for a file list that shows status records both as flat lists and as a tree, each in a
 * plain and a sorted form, and tracks the selection. It exposes events for selection,
 * double-click, clearing, staging toggles, check changes and sort order. Whole lists or trees are
 * replaced through the awaitable reset methods.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using GongSolutions.Wpf.DragDrop;

using SourceTree.Model;
using SourceTree.Shared;

namespace SourceTree.ViewModel.FileLists {
	/// <summary>
	/// Inheriting IDropTarget means every implementation must also handle drag-over and drop from
	/// the WPF drag-and-drop library.
	/// </summary>
	public interface IFileListViewModel : IDropTarget {
		bool SuppressRaisingSelectionChanged { get; set; }
		bool DidRestoreSelection { get; set; }
		/// <summary>
		/// Read-only observable collections let the view bind to them and observe changes without
		/// being able to add or remove items.
		/// </summary>
		ReadOnlyObservableCollection<FileStatusRecord> AllFiles { get; }
		ReadOnlyObservableCollection<FileStatusRecord> SortedAllFiles { get; }
		ReadOnlyObservableCollection<FileStatusRecord> SelectedFiles { get; }
		ReadOnlyObservableCollection<FileStatusTreeViewNode> FileTree { get; }
		ReadOnlyObservableCollection<FileStatusTreeViewNode> SortedFileTree { get; }
		bool SupportsTree { get; }
		bool PerFileCheckBoxesEnabled { get; }
		bool DvcsSupportsStaging { get; }
		bool IsDisplayingWorkingCopy { get; }

		string SearchText { get; set; }
		FileStatusSorting SortDescription { get; set; }

		event System.EventHandler<System.EventArgs> FileSelectionChanged;
		event System.EventHandler<System.EventArgs> FileSelectionDoubleClicked;
		event System.EventHandler<System.EventArgs> ClearFileSelection;
		event System.EventHandler<System.EventArgs> ToggleStagingForSelection;
		event System.EventHandler<System.EventArgs> FileCheckedChanged;
		event System.EventHandler<System.EventArgs> SortingOrderChanged;

		void ToggleCheckboxesOnSelection();

		void RaiseFileSelectionChanged();
		void RaiseFileDoubleClicked();
		void RaiseToggleStagingForSelection();
		void RaiseClearSelection();
		Task ResetAllFileList(IList<FileStatusRecord> files);

		Task ResetFileTree(IList<FileStatusTreeViewNode> files);
	}
}
