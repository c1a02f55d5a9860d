using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.ViewModel.Bookmarks;

namespace SourceTree.View.Bookmarks
{
    /// <summary>
    /// Interaction logic for BookmarksPanel.xaml
    /// </summary>
    public partial class BookmarksPanel : UserControl
    {
        public BookmarksPanel()
        {
            InitializeComponent();
        }

        private BookmarksPanelViewModel ViewModel
        {
            get
            {
                return DataContext as BookmarksPanelViewModel;
            }
        }

        void Treeview_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = treeview.InputHitTest(e.GetPosition(treeview));
            // The hit test can land on a child element such as the item's text, so the enclosing
            // tree item is looked up; a click on empty space yields no item and nothing opens.
            if (!(item is MultiSelectTreeViewItem))
                item = item.GetVisualParent<MultiSelectTreeViewItem>();
                
            var stuff = item as MultiSelectTreeViewItem;
            if (stuff != null && stuff.DataContext != null)
            {
                var node = stuff.DataContext as BookmarkNode;
                // Only bookmark nodes open; items bound to other data are ignored.
                if (node != null)
                {
                    this.ViewModel.OpenBookmark(node);
                }
            }
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the tree from scrolling an item into view when it
            // is selected or focused.
            e.Handled = true;
        }

        private void Treeview_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // HACK: MultiSelectTreeView has a bug, where clicking randomly on an item outside the currently selected
            // items causes the selected item to change but not the selected items, causing inconsistency.
            if (treeview.SelectedItems != null)
            {
                // Clearing on every press keeps the selected item and the selected items from
                // disagreeing.
                treeview.SelectedItems.Clear();
            }
        }
    }
}
