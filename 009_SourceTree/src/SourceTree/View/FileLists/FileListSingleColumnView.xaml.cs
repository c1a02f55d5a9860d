/*
 * Backs a flat, single-column WPF file list. On construction it looks up a collection view
 * resource. It then copies the list control's selection onto each record's IsSelected flag and
 * passes selection, per-file checkbox and Space-key events to the view model. This layout has no
 * data grid, so DataGrid is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists
{
    public partial class FileListSingleColumnView : AbstractFileListView
    {
        public FileListSingleColumnView()
        {
            InitializeComponent();
            // Both TryFindResource and the as-cast give null if the resource is missing or of
            // another type, so CollectionViewSource can be null.
            CollectionViewSource = TryFindResource("AllFilesCollectionViewSource") as CollectionViewSource;
        }

        public override void ClearSelection()
        {
            base.ClearSelection();
            // The base class clears its own state first, then the list control's selection is
            // emptied to match.
            FileList.SelectedItems.Clear();
        }

        public override Controls.SourceTreeDataGrid DataGrid => null;

        public FileListSingleColumnViewModel ViewModel => DataContext as FileListSingleColumnViewModel;

        public override CollectionViewSource CollectionViewSource { get; set; }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every item is visited, not just the changed ones, so records that dropped out of the
            // selection get IsSelected reset to false.
            foreach (FileStatusRecord item in FileList.Items)
            {
                item.IsSelected = FileList.SelectedItems.Contains(item);
            }

            // While the view model sets the suppression flag, batch selection changes update the
            // records without firing one event per change.
            if (!FileListViewModel.SuppressRaisingSelectionChanged)
            {
                FileListViewModel.RaiseFileSelectionChanged();
            }
        }

        private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel.PerFileCheckBoxesEnabled)
            {
                // The change is forwarded only when the checkbox's DataContext is a
                // FileStatusRecord; any other binding is ignored.
                if ((sender as CheckBox).DataContext is FileStatusRecord record)
                {
                    ViewModel.RaiseFileCheckedChanged(record);
                }
            }
        }

        private void ToggleMultiSelect(IList selectedNodes)
        {
            // A null list does nothing, while an empty list still reaches the view model as an
            // empty record list.
            if (selectedNodes != null)
            {
                var records = new List<FileStatusRecord>();
                foreach (var node in selectedNodes)
                {
                    if (node is FileStatusRecord item)
                    {
                        records.Add(item);
                    }
                }
                ViewModel.ToggleMultiSelectNodes(records);
            }
        }

        private void FileList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles staging for the current selection; the event is not marked handled, so
            // the list still receives the key.
            if (e.Key == Key.Space && FileListViewModel != null)
            {
                FileListViewModel.RaiseToggleStagingForSelection();
            }
        }
    }
}
