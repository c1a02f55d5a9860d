/*
 * Contracts for a view model that holds a file list view model and exposes its search text, status
 * filter, sorting, selection queries and selection-change and checked-state events. The
 * single-list variant adds a staging view mode and calls to stage or unstage a given set of
 * records.
 */
using System.Collections.Generic;

using Atlassian.Utilities;

using SourceTree.Model;
using SourceTree.Shared;

namespace SourceTree.ViewModel.Container {
	public interface IFileListContainerViewModel {
		string SearchText { get; set; }
		FileStatus Filter { get; set; }
		FileStatusSorting SortDescription { get; set; }

		IEnumerable<FileStatusRecord> AllFileRecords();

		/// <summary>
		/// Written with its full namespace because SourceTree.ViewModel.FileLists is not imported
		/// above.
		/// </summary>
		SourceTree.ViewModel.FileLists.IFileListViewModel FileListViewModel { get; set; }

		IRepoTabViewModel SelectedTabVM { get; }
		void RaiseCheckedFileStateChangedEvent();
		void RaiseFileSelectionChanged();
		void RaiseFileSelectionChanged(object sender, System.EventArgs eventArgs);

		bool SuppressRaisingSelectionChanged { get; set; }

		void ClearSelection();

		IEnumerable<FileStatusRecord> SelectedFileRecords(bool recursive);

		IList<FileStatusRecord> SelectedFileItemList();

		bool DidRestoreSelection { get; set; }

		Repository Repository { get; }

		bool DvcsSupportsStaging { get; }
		bool IsDisplayingWorkingCopy { get; }
	}

	public interface ISingleFileListContainerViewModel : IFileListContainerViewModel {
		FileStatusStagingViewMode StagingViewMode { get; set; }
		void UnstageFiles(IEnumerable<FileStatusRecord> enumerable);
		void StageFiles(IEnumerable<FileStatusRecord> enumerable);
	}
}
