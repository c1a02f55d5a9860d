/*
 * Shows a file list as a virtualizing tree and forwards its user input to a FileListTreeViewModel.
 * The tree's SelectionChanged handler is attached and detached through the EventsConnected guard,
 * and the base class then handles the rest of the wiring. Staging checkboxes, the Space key and
 * double-clicks on leaf items each map to a view model or base-class action.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Atlassian.FastTree;
using SourceTree.CustomActions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.View.Controls;
using SourceTree.ViewModel.FileLists;
using Expr = System.Linq.Expressions.Expression;
using Labels = SourceTree.Localisation.Labels;

namespace SourceTree.View.FileLists
{
  /// <summary>
  /// Interaction logic for FileListTreeView.xaml
  /// </summary>
  public partial class FileListTreeView : AbstractFileListView
  {
    public FileListTreeView()
    {
      InitializeComponent();
      // Both TryFindResource and the "as" cast give null when the resource is missing or has
      // another type, so the property can be null.
      CollectionViewSource = TryFindResource("AllFilesCollectionViewSource") as CollectionViewSource;
    }

    public override void ConnectEvents()
    {
      // The guard stops a second call from subscribing the handler twice, which would raise every
      // selection change twice.
      if (!EventsConnected)
      {
        FileTreeView.SelectionChanged += FileTreeView_SelectionChanged;
        base.ConnectEvents();
      }
    }

    public override void DisconnectEvents()
    {
      if (EventsConnected)
      {
        FileTreeView.SelectionChanged -= FileTreeView_SelectionChanged;
        base.DisconnectEvents();
      }
    }

    public override void ClearSelection()
    {
      base.ClearSelection();
      FileTreeView.SelectedItems.Clear();
    }

    private void FileTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      VirtualizingTreeView treeView = (VirtualizingTreeView)sender;
      // Selection changes are passed on only while the view model is not suppressing them.
      if (!FileListViewModel.SuppressRaisingSelectionChanged)
        FileListViewModel.RaiseFileSelectionChanged();
    }

    /// <summary>
    /// The tree layout has no data grid, so callers of this property must accept null.
    /// </summary>
    public override SourceTreeDataGrid DataGrid { get { return null; } }

    public override CollectionViewSource CollectionViewSource { get; set; }

    public FileListTreeViewModel ViewModel { get { return DataContext as FileListTreeViewModel; } }

    #region Staging Checkbox Toggling
    private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
    {
      if (!ViewModel.PerFileCheckBoxesEnabled) return;

      // Only nodes whose Item is a FileStatusTreeViewNode toggle staging; nodes holding any other
      // item are ignored here.
      var node = (sender as CheckBox).DataContext as TreeNode;
      if (node != null)
      {
        var fileNode = node.Item as FileStatusTreeViewNode;
        if (fileNode != null)
        {
          ViewModel.ToggleStageFileNode(fileNode);
        }
      }
    }
    #endregion

    #region Treeview overrides
    private void FileTreeView_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Space) ViewModel.RaiseToggleStagingForSelection();
    }

    private void TreeItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // A double-click opens only non-expandable items, so double-clicking a folder node is left
      // to the tree.
      if (e.ClickCount >= 2)
      {
        TreeItemPresenter presenter = sender as TreeItemPresenter;
        if (presenter != null && !presenter.IsExpandable)
        {
          FileList_OnMouseDoubleClick(sender, e);
        }
      }
    }
    #endregion
  }
}
