/*
 * Code-behind for a data-grid file list. It picks up its collection view source from resources
 * when built, turns header clicks into a sort description for the view model, and passes per-file
 * checkbox changes and multi-selections on to the view model. ViewModel is read from DataContext
 * on each access. Every handler therefore expects DataContext to be a
 * FileListMultiColumnViewModel, since ViewModel is null otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.View.Controls;
using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists
{
    public partial class FileListMultiColumnView
    {
        public FileListMultiColumnView()
        {
            InitializeComponent();

            // TryFindResource returns null rather than throwing when the key is missing, and the
            // as cast also yields null for a resource of another type.
            CollectionViewSource = TryFindResource("AllFilesCollectionViewSource") as CollectionViewSource;
        }

        private void HeadersDataGrid_OnClick(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader columnHeader = e.OriginalSource as DataGridColumnHeader;
            // The new sort description is stored before the change is raised, so listeners read
            // the updated order. Marking the event handled stops it from bubbling further.
            ViewModel.SortDescription = DataGridHelper.UpdateSortOrderFromHeaderClick(columnHeader);
            ViewModel.RaiseSortingChangedFromUI();
            e.Handled = true;
        }

        public override SourceTreeDataGrid DataGrid => HeadersDataGrid;

        public new FileListMultiColumnViewModel ViewModel => DataContext as FileListMultiColumnViewModel;

        public override CollectionViewSource CollectionViewSource { get; set; }

        private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // With per-file checkboxes disabled, the record's Checked state is left untouched and
            // nothing is raised.
            if (!ViewModel.PerFileCheckBoxesEnabled)
                return;

            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                FileStatusRecord record = checkBox.DataContext as FileStatusRecord;
                if (record != null)
                {
                    // IsChecked.Value throws if the checkbox is in its indeterminate (null) state.
                    record.Checked = checkBox.IsChecked.Value;
                    ViewModel.RaiseFileCheckedChanged(record);
                }
            }
        }

        /// <summary>
        /// Items that are not FileStatusRecord are dropped. A null list does nothing, while an
        /// empty list still forwards an empty list to the view model.
        /// </summary>
        private void ToggleMultiSelect(IList selectedNodes)
        {
            if (selectedNodes != null)
            {
                List<FileStatusRecord> list = new List<FileStatusRecord>();
                foreach (object item in selectedNodes)
                {
                    FileStatusRecord record = item as FileStatusRecord;
                    if (record != null)
                    {
                        list.Add(record);
                    }
                }
                ViewModel.ToggleMultiSelectNodes(list);
            }
        }

        private void HeadersDataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
        }
    }
}
