/*
 * Code-behind for the bookmarks panel. It handles keyboard movement between the search box and the
 * repository tree, inline renaming of nodes, and drag-and-drop, and it hands every data change to
 * the view model read from DataContext. The view model is hooked on the first DataContext change
 * that yields one, and that same step starts its async initialisation. A drag carries a bookmark
 * or folder node under one of two string keys, and the drop handlers on folders, bookmarks and the
 * list read those keys to pick the target folder or the root. Adorners mark the element under the
 * drag until leave or drop, and the list scrolls itself when a drag nears its top or bottom edge.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Atlassian.FastTree;
using SourceTree.Controls;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.ViewModel.Bookmarks;

namespace SourceTree.View.Bookmarks
{
    public partial class BookmarksPanel : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not a BookmarksPanelViewModel; most handlers dereference it
        /// without a check, so they rely on the context being set before any input arrives.
        /// </summary>
        BookmarksPanelViewModel ViewModel => DataContext as BookmarksPanelViewModel;
        /// <summary>
        /// Hold the adorner most recently added by a drag enter so that the matching leave or drop
        /// can remove that same instance; each new enter overwrites the reference.
        /// </summary>
        DragOverFolderAdorner _folderDragAdorner;
        DragOverNodeAdorner _nodeDragAdorner;
        /// <summary>
        /// Data format keys for the DataObject built in the mouse-move handlers; the drop and
        /// drag-enter handlers must query the same strings to recognise the payload.
        /// </summary>
        const string BookmarkDataType = "Bookmark";
        const string BookmarkFolderDataType = "BookmarkFolder";
        
        /// <summary>
        /// Band in device-independent pixels at the top and bottom of the list where a drag scrolls
        /// it; each drag-over event inside the band moves the offset by DragScrollSpeed.
        /// </summary>
        const double DragScrollTolerance = 45.0;
        const double DragScrollSpeed = 10.0;

        public BookmarksPanel()
        {
            InitializeComponent();
            Loaded += BookmarksPanel_Loaded;
            Unloaded += BookmarksPanel_Unloaded;
            DataContextChanged += BookmarksPanel_DataContextChanged;
        }

        /// <summary>
        /// Sets both logical focus and keyboard focus on the search box; called on load, on Tab
        /// from the tree, and by the sidebar after it becomes visible.
        /// </summary>
        public void FocusSearch()
        {
            SearchBox.Focus();
            Keyboard.Focus(SearchBox);
        }

        public void ClearSearchFocus()
        {
            // Acts only when the search box holds keyboard focus, so a query is left in place when
            // focus is elsewhere.
            if (SearchBox.IsKeyboardFocused)
            {
                Keyboard.ClearFocus();
                SearchBox.Text = "";
            }
        }

        void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    e.Handled = true;
                    // Opens the first selected repository; with nothing selected FirstOrDefault
                    // yields null, and that null is passed to OpenBookmark unchanged.
                    ViewModel.OpenBookmark(ViewModel.SelectedRepos.FirstOrDefault());
                    break;
                case Key.Down:
                    e.Handled = true;
                    // Moves keyboard focus from the search box into the tree at the selected
                    // item's container; when no container exists for the selection, focus stays
                    // where it is.
                    if (RepoList.ItemContainerGenerator.ContainerFromItem(RepoList.SelectedItem) is UIElement element)
                    {
                        element.Focus();
                    }
                    break;
                case Key.Escape:
                    e.Handled = true;
                    ViewModel.IsOpen = false;
                    break;
            }
        }

        void BookmarksPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnFolderCreated -= ViewModel_OnFolderCreated;
                RepoList.SelectionChanged -= RepoList_SelectionChanged;
            }
        }
        
        void BookmarksPanel_Loaded(object sender, RoutedEventArgs e)
        {
            FocusSearch();
            // Narrow layout: below 400 pixels the search box spans two columns, and selection
            // changes are forwarded to the view model, a subscription that Unloaded removes again.
            if (ActualWidth < 400)
            {
                Grid.SetColumnSpan(SearchBox, 2);
                RepoList.SelectionChanged += RepoList_SelectionChanged;
            }
        }

        async void BookmarksPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Contexts that are not the view model are ignored; on the first that is, the handler
            // detaches itself, so the folder hook and InitAsync run once per control.
            if (ViewModel == null) return;
            DataContextChanged -= BookmarksPanel_DataContextChanged;
            ViewModel.OnFolderCreated += ViewModel_OnFolderCreated;
            // As an async void handler there is no caller to observe a failure from InitAsync.
            await ViewModel.InitAsync();
        }
        void ViewModel_OnFolderCreated(object sender, EventArgs e)
        {
            // Reads the non-public _itemsHost field of ItemsControl through reflection; a null
            // host means there is no panel to scroll, so the method returns.
            var itemsHost = (VirtualizingStackPanel)typeof(ItemsControl).InvokeMember("_itemsHost",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField, null, RepoList,
                null);
            if (itemsHost == null) return;
            
            // Linear scan for the tree node whose Item is the view model's SelectedFolder; the
            // first match is scrolled into view and the scan stops.
            for (var i = 0; i < RepoList.Items.Count; i++)
            {
                var item = RepoList.Items[i] as TreeNode;

                if (item == null) continue;
                if (item.Item != ViewModel.SelectedFolder) continue;
                RepoList.ScrollIntoView(item);
                break;
            }
        }

        /// <summary>
        /// Commits a rename only when the box's node is still in editing mode, then resets the box
        /// text to the node's Name so it shows whatever name the model kept; keyboard focus is
        /// cleared in every case, even for a null box.
        /// </summary>
        void StopEditingBookmark(TextBox inputBox)
        {
            if (inputBox != null)
            {
                var node = inputBox.DataContext as TreeViewNode;
                var actualNode = node;
                if (actualNode != null && actualNode.IsEditing)
                {
                    ViewModel.FinishRename(actualNode, inputBox.Text);
                    inputBox.Text = actualNode.Name;
                }
            }
            Keyboard.ClearFocus();
        }

        void RenameTextbox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only a key-down of Return or Escape ends editing, and both go through
            // StopEditingBookmark, which commits the current text.
            if (!e.IsDown || e.Key != Key.Return && e.Key != Key.Return && e.Key != Key.Escape) return;
            var inputBox = sender as TextBox;
            StopEditingBookmark(inputBox);
            e.Handled = true;
        }

        void RepoList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While a rename TextBox has focus these keys are left to the rename handlers instead
            // of opening, closing or tabbing.
            if (Keyboard.FocusedElement is TextBox) return;
            switch (e.Key)
            {
                case Key.Enter:
                    e.Handled = true;
                    // OriginalSource is the element that received the key; its DataContext is
                    // resolved to a bookmark by TryOpenBookmarkFromControl.
                    TryOpenBookmarkFromControl(e.OriginalSource);
                    break;
                case Key.Escape:
                    e.Handled = true;
                    ViewModel.IsOpen = false;    
                    break;
                case Key.Tab:
                    e.Handled = true;
                    FocusSearch();
                    break;
            }
        }

        void RepoList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ClearSelection();
        }

        void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            StopEditingBookmark(tb);
        }

        /// <summary>
        /// The rename TextBox turning hit-testable marks the start of an edit: it takes focus with
        /// all text selected, and the window's next mouse down is watched so that a click elsewhere
        /// ends the edit. Turning it off commits the edit.
        /// </summary>
        void TextBox_IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null)
            {
                if ((bool) e.NewValue)
                {
                    Keyboard.Focus(tb);
                    tb.SelectAll();
                    var window = WindowsOSHelper.GetCurrentWindow();

                    if (window != null)
                    {
                        window.MouseDown += Window_MouseDown;
                    }

                }
                else
                {
                    StopEditingBookmark(tb);

                }
            }
        }

        /// <summary>
        /// One-shot handler that unsubscribes itself, then raises LostFocus on the focused TextBox
        /// so that TextBox_LostFocus commits the rename; RaiseEvent only raises the event and does
        /// not move focus itself.
        /// </summary>
        void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var window = WindowsOSHelper.GetCurrentWindow();
            if (window != null)
            {
                window.MouseDown -= Window_MouseDown;
            }

            var txt = Keyboard.FocusedElement as TextBox;
            
            if (txt != null)
            {
                txt.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
            }
        }

        void RepoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Subscribed only in the narrow layout set up in BookmarksPanel_Loaded.
            ViewModel.UpdateSelection();
        }

        /// <summary>
        /// Starts a Move drag of the row's bookmark while the left button is held; DoDragDrop does
        /// not return until the drag ends.
        /// </summary>
        void Node_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var grid = sender as FrameworkElement;

                if (grid == null) return;

                var node = grid.DataContext as BookmarkNode;
                
                if (((TreeViewNode)node).IsEditing || !((TreeViewNode)node).IsSelected)
                {
                    // Do not drag if we're editing or no longer selected
                    return;
                }
                
                // The payload is stored under BookmarkDataType, so the drop handlers read it back
                // as a BookmarkNode.
                var dataObject = new DataObject();
                dataObject.SetData(BookmarkDataType, grid.DataContext as BookmarkNode);
                DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
            }
        }

        void Folder_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var grid = sender as FrameworkElement;

                if (grid == null) return;
                var node = grid.DataContext as BookmarkFolderNode;
                
                if (((TreeViewNode)node).IsEditing || !((TreeViewNode)node).IsSelected)
                {
                    // Do not drag if we're editing or no longer selected
                    return;
                }
                
                var dataObject = new DataObject();
                dataObject.SetData(BookmarkFolderDataType, node);
                DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Moves a dropped bookmark or folder into this folder; the two keys are checked
        /// separately, and a payload built by this panel carries only one of them. The folder
        /// highlight is removed afterwards.
        /// </summary>
        void Folder_Drop(object sender, DragEventArgs e)
        {
            var folder = sender as FrameworkElement;
            if (folder == null) return;

            var node = folder.DataContext as BookmarkFolderNode;
            if (node == null) return;

            if(e.Data.GetDataPresent(BookmarkDataType))
            {
                var data = (BookmarkNode)e.Data.GetData(BookmarkDataType);
                
                ViewModel.AddNodeToFolder(data, node);
                e.Handled = true;
            }

            if (e.Data.GetDataPresent(BookmarkFolderDataType))
            {
                var data = (BookmarkFolderNode)e.Data.GetData(BookmarkFolderDataType);
                
                ViewModel.AddNodeToFolder(data, node);
                e.Handled = true;
            }

            var layer = AdornerLayer.GetAdornerLayer(folder);
            if (layer != null&& _folderDragAdorner != null)
            {
                layer.Remove(_folderDragAdorner);
            }
        }

        /// <summary>
        /// Dropping onto a bookmark places the dragged node next to it: into the target's parent
        /// folder, or back to the root when the target has no parent.
        /// </summary>
        void Bookmark_Drop(object sender, DragEventArgs e)
        {
            var node = sender as FrameworkElement;
            if (node == null) return;

            var dataNode = node.DataContext as BookmarkNode;
            if (dataNode == null) return;

            if (e.Data.GetDataPresent(BookmarkDataType))
            {
                var data = (BookmarkNode)e.Data.GetData(BookmarkDataType);

                e.Handled = true;
                if (dataNode.Parent != null)
                {
                    ViewModel.AddNodeToFolder(data, dataNode.Parent as BookmarkFolderNode);
                }
                else
                {
                    AddNodeBackToRootBookmarkList(data);
                }
            }
            
            if (e.Data.GetDataPresent(BookmarkFolderDataType))
            {
                var data = (BookmarkFolderNode)e.Data.GetData(BookmarkFolderDataType);

                if (dataNode.Parent != null)
                {
                    ViewModel.AddNodeToFolder(data, dataNode.Parent as BookmarkFolderNode);
                }
                else
                {
                    AddNodeBackToRootBookmarkList(data);
                }
            }
            
            var layer = AdornerLayer.GetAdornerLayer(node);
            if (layer != null)
            {
                layer.Remove(_nodeDragAdorner);
            }
        }

        /// <summary>
        /// Returning a node to the root here consists only of detaching it from its parent through
        /// RemoveNodeFromParent.
        /// </summary>
        void AddNodeBackToRootBookmarkList(TreeViewNode node)
        {
            ViewModel.RemoveNodeFromParent(node);
        }

        /// <summary>
        /// Drop on the list itself: each path from an external file drop becomes a new bookmark
        /// through CreateNewBookmarkFromPath, and a dragged folder or bookmark goes back to the
        /// root. The FileDrop check comes first, so file drops never reach the node branches.
        /// </summary>
        void RepoList_Drop(object sender, DragEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source == null) return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] draggedFileList = null;
                draggedFileList = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (draggedFileList != null)
                {
                    foreach (var item in draggedFileList)
                    {
                        ViewModel.CreateNewBookmarkFromPath(item);
                    }
                }
                e.Handled = true;

            }else if (e.Data.GetDataPresent(BookmarkFolderDataType))
            {
                var data = (BookmarkFolderNode)e.Data.GetData(BookmarkFolderDataType);
                AddNodeBackToRootBookmarkList(data);
            }
            else if (e.Data.GetDataPresent(BookmarkDataType))
            {
                var data = (BookmarkNode)e.Data.GetData(BookmarkDataType);
                AddNodeBackToRootBookmarkList(data);
            }

            var layer = AdornerLayer.GetAdornerLayer(source);
            // Removes the folder adorner only when it is attached to this list, so an adorner on a
            // folder row is left for that row's own handlers.
            if (layer != null &&_folderDragAdorner?.AdornedElement == source)
            {
                layer.Remove(_folderDragAdorner);
            }
        }

        /// <summary>
        /// For a dragged folder the view model decides through CanMoveToFolder whether this folder
        /// is a valid target; when it is not, the event is marked handled and no highlight is
        /// shown. Bookmarks are always highlighted.
        /// </summary>
        void Folder_DragEnter(object sender, DragEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source == null) return;

            if(e.Data.GetDataPresent(BookmarkFolderDataType))
            {
                var dataNode = source.DataContext as BookmarkFolderNode;

                if (dataNode != null)
                {
                    var data = (BookmarkFolderNode)e.Data.GetData(BookmarkFolderDataType);
                    if (!ViewModel.CanMoveToFolder(data, dataNode))
                    {
                        e.Handled = true;
                        return;
                    }
                    
                }
                
            }
            
            var layer = AdornerLayer.GetAdornerLayer(source);
            if (layer != null)
            {

                // A new adorner is created on every enter, and the field keeps only the latest,
                // which is the one later removed.
                _folderDragAdorner = new DragOverFolderAdorner(source);
                layer.Add(_folderDragAdorner);

                e.Handled = true;
            }
        }
        void Folder_DragLeave(object sender, DragEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source == null) return;

            var layer = AdornerLayer.GetAdornerLayer(source);
            if (layer != null && _folderDragAdorner != null)
            {
                layer.Remove(_folderDragAdorner);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Highlights a bookmark row under the drag without checking the payload, because any node
        /// dropped here moves beside it.
        /// </summary>
        void Node_DragEnter(object sender, DragEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source == null) return;

            var layer = AdornerLayer.GetAdornerLayer(source);
            if (layer != null)
            {
                _nodeDragAdorner = new DragOverNodeAdorner(source);
                layer.Add(_nodeDragAdorner);

                e.Handled = true;
            }
        }
        void Node_DragLeave(object sender, DragEventArgs e)
        {
            var source = sender as FrameworkElement;
            if (source == null) return;

            var layer = AdornerLayer.GetAdornerLayer(source);
            if (layer != null && _nodeDragAdorner != null )
            {
                layer.Remove(_nodeDragAdorner);
                e.Handled = true;
            }
        }
        void Node_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Two or more clicks count as a double-click and open the bookmark; the Preview event
            // lets this run before child elements handle the click.
            if (e.ClickCount >= 2)
            {
                TryOpenBookmarkFromControl(sender);
            }
        }

        /// <summary>
        /// Resolves a bookmark from the element's DataContext, which may be a TreeNode wrapping a
        /// BookmarkNode or a BookmarkNode itself; folders and other contexts leave node null, and
        /// nothing is opened.
        /// </summary>
        void TryOpenBookmarkFromControl(object sender)
        {
            var source = sender as FrameworkElement;
            if (source == null) return;
                
            BookmarkNode node = null;
            
            if (source.DataContext is TreeNode treeNode && treeNode.Item is BookmarkNode bookmarkNode)
            {
                node = bookmarkNode;
            }

            if (node == null && source.DataContext is BookmarkNode parentBookmarkNode)
            {
                node = parentBookmarkNode;
            }
            if (node != null)
            {
                ViewModel.OpenBookmark(node);
            }
        }

        /// <summary>
        /// Scrolls the list during a drag. For example, with an ActualHeight of 300, a pointer at Y
        /// = 30 is inside the 45-pixel band and scrolls up by 10, a pointer above Y = 255 scrolls
        /// down by 10, and positions in between do nothing. This repeats on every drag-over event.
        /// </summary>
        void RepoList_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (!(sender is FrameworkElement)) return;
            var scrollViewer = WindowsOSHelper.GetVisualChild<ScrollViewer>((FrameworkElement)sender);

            if (scrollViewer == null)
            {
                return;
            }

            var p = e.GetPosition((FrameworkElement)sender);

            if (p.Y < DragScrollTolerance)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - DragScrollSpeed);
            }
            else if (p.Y > ((FrameworkElement)sender).ActualHeight - DragScrollTolerance)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + DragScrollSpeed);
            }

        }

        void OpenRepoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The context menu opens the first selected repository, just like Enter in the search
            // box.
            ViewModel.OpenBookmark(ViewModel.SelectedRepos.FirstOrDefault());
        }
    }
}
