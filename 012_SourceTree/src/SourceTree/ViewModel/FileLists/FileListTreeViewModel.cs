/*
 * Tree-layout file list view model that adds staging toggles and drag-and-drop on top of the base
 * view model. A checkbox toggle arrives as a FileStatusTreeViewNode, and its FileRecord is raised
 * as a file-checked change. Dragging tree nodes shows an insert adorner with a move effect. A drop
 * coming from a different collection toggles staging for the current selection. The TypeConverter
 * attribute pairs this type with FileListTreeView.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using Atlassian.FastTree;
using RoutedCommands = SourceTree.ViewModel.RoutedCommands;
using GongSolutions.Wpf.DragDrop;
using SourceTree.View.FileLists;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using SourceTree.Model;
using SourceTree.ViewModel.Utils;
using SourceTree.CustomActions;

namespace SourceTree.ViewModel.FileLists
{
  [TypeConverter(typeof(ViewModelToViewConverter<FileListTreeViewModel, FileListTreeView>))]
  public class FileListTreeViewModel : AbstractFileListViewModel
  {
    public override bool SupportsTree => true;

    public FileListTreeViewModel(ICustomActionsManager customActionsManager, bool perFileCheckBoxesEnabled, bool dvcsSupportsStaging, bool isDisplayingWorkingCopy, IScheduler scheduler = null)
      : base(customActionsManager, perFileCheckBoxesEnabled, dvcsSupportsStaging, isDisplayingWorkingCopy, scheduler)
    {
    }

    public void ToggleStageFileNode(FileStatusTreeViewNode node)
    {
      RaiseFileCheckedChanged(node.FileRecord);
    }

    void ToggleStageMultipleRecords(IEnumerable<FileStatusRecord> records)
    {
      // The routed command may be null, and in that case the records are not sent anywhere.
      if (RoutedCommands.ToggleStagingMultipleCommand != null)
      {
        RoutedCommands.ToggleStagingMultipleCommand.Execute(records, null);
      }
    }

    #region Drag and Drop

    public override void DragOver(IDropInfo dropInfo)
    {
      // The payload may be a single node or a list of nodes; any other payload leaves dropInfo
      // unchanged.
      if (dropInfo.Data is TreeNode || dropInfo.Data is List<TreeNode>)
      {
        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        dropInfo.Effects = DragDropEffects.Move;
      }
    }

    public override void Drop(IDropInfo dropInfo)
    {
      // A drop with no drag info is ignored, and so is a drop back onto its own source collection.
      if (dropInfo.DragInfo == null) return;
      if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection) return;

      if (dropInfo.Data is TreeNode || dropInfo.Data is List<TreeNode>)
      {
        // Staging is toggled for the current selection, not for the dropped nodes themselves.
        RaiseToggleStagingForSelection();
      }
    }

    #endregion
  }
}
