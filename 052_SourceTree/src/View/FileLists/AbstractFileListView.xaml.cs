/*
 * Base WPF control for file lists that links a data grid's selection, Space key, double clicks and
 * filtering to the IFileListViewModel found in DataContext. Subscriptions to the view model and to
 * the grid's container generator are made on Loaded, removed on Unloaded, and redone when
 * DataContext changes, with EventsConnected preventing double subscription. Grid selection is
 * copied onto each FileStatusRecord's IsSelected, and the view model is told unless it suppresses
 * selection events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Scheduler;
using SourceTree.View.Controls;
using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists
{
    public abstract class AbstractFileListView : UserControl
    {
        public abstract SourceTreeDataGrid DataGrid { get; }
        public abstract CollectionViewSource CollectionViewSource { get; set; }
        public bool EventsConnected { get; private set; }

        public AbstractFileListView()
        {
            DataContextChanged += ListDataContextChanged;
            Loaded += ListLoaded;
            Unloaded += ListUnloaded;

        }

        private void ListLoaded(object sender, RoutedEventArgs e)
        {
            ConnectEvents();
        }

        private void ListUnloaded(object sender, RoutedEventArgs e)
        {
            DisconnectEvents();
        }

        private void ListDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // By the time this runs, FileListViewModel already returns the new DataContext, so
            // DisconnectEvents cannot reach the old view model; its handler is removed here from
            // OldValue first.
            if (EventsConnected && e.OldValue is IFileListViewModel oldViewModel)
                oldViewModel.ClearFileSelection -= ListClearFileSelection;
            DisconnectEvents();
            ConnectEvents();
        }

        private void ListClearFileSelection(object sender, EventArgs e)
        {
            ClearSelection();
        }

        public virtual void ClearSelection()
        {
            DataGrid?.SelectedItems.Clear();
        }

        public virtual void ConnectEvents()
        {
            // Wiring needs a view model; if DataContext is not an IFileListViewModel yet, nothing
            // is subscribed until the next Loaded or DataContext change.
            if (!EventsConnected && FileListViewModel != null)
            {
                if (DataGrid != null)
                    DataGrid.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
                FileListViewModel.ClearFileSelection += ListClearFileSelection;
                EventsConnected = true;
            }
        }

        public virtual void DisconnectEvents()
        {
            if (EventsConnected)
            {
                if (DataGrid != null)
                    DataGrid.ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorOnStatusChanged;
                if (FileListViewModel != null)
                    FileListViewModel.ClearFileSelection -= ListClearFileSelection;
                EventsConnected = false;
            }
        }

        protected IFileListViewModel FileListViewModel => DataContext as IFileListViewModel;

        protected void DataGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space asks the view model to toggle staging for the selection; e.Handled is left
            // unset, so the grid still receives the key.
            if (e.Key == Key.Space && FileListViewModel != null)
            {
                FileListViewModel.RaiseToggleStagingForSelection();
            }
        }

        protected void StagedSelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FileListViewModel == null)
                return;

            var dataGrid = (System.Windows.Controls.DataGrid)sender;
            if (dataGrid != null)
            {
                // Every item's flag is rewritten from the grid's current selection, so moving the
                // selection from record A to record B sets A false and B true.
                foreach (FileStatusRecord file in dataGrid.Items)
                {
                    file.IsSelected = dataGrid.SelectedItems.Contains(file);
                }
            }

            if (FileListViewModel.SuppressRaisingSelectionChanged == false)
            {
                FileListViewModel.RaiseFileSelectionChanged();
            }
        }

        protected void FileList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (FileListViewModel == null)
                return;

            FileListViewModel.RaiseFileDoubleClicked();
        }

        private void ItemContainerGeneratorOnStatusChanged(object sender, EventArgs eventArgs)
        {
            // After a default item has been selected once, DidRestoreSelection stays true and
            // later generator status changes leave the selection alone.
            if (FileListViewModel.SuppressRaisingSelectionChanged || FileListViewModel.DidRestoreSelection)
                return;

            FileListViewModel.DidRestoreSelection = ViewHelper.SelectDefaultItemForDataGrid(sender);
        }
        
        protected void FilterFiles(object sender, FilterEventArgs e)
        {
            if (FileListViewModel == null)
                return;

            var file = e.Item as FileStatusRecord;

            // An empty search accepts every item.
            if (string.IsNullOrEmpty(FileListViewModel.SearchText))
                e.Accepted = true;
            else
            {
                if (file != null)
                {
                    // Case-insensitive substring match in the current culture, so searching
                    // "readme" accepts "docs/README.md"; items that are not FileStatusRecord are
                    // always accepted.
                    e.Accepted = (file.Filepath.IndexOf(FileListViewModel.SearchText,
                           StringComparison.CurrentCultureIgnoreCase) != -1);
                }
                else
                {
                    e.Accepted = true;
                }
            }

            // A record hidden by the filter is also deselected, so it is not counted as selected
            // while invisible.
            if (e.Accepted == false && file != null && file.IsSelected)
                file.IsSelected = false;
        }
    }
}
