/*
 * Keeps a WPF DataGrid's sort state and header arrows in line with a file-status sort mode read
 * from Settings.Default.FileStatusSort. UpdateDataGridSortDescriptions copies the given sort
 * descriptions into a CollectionViewSource, then marks only the grid column whose SortMemberPath
 * matches the stored mode. UpdateSortOrderFromHeaderClick turns a header click into the next sort
 * mode and returns it without writing the setting. Filename and Path toggle between ascending and
 * descending, while Checked and Status always ascend. The update method only shows a new mode
 * after that mode has been written to the setting, since it reads the setting and not the click
 * result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using SourceTree.Properties;
using SourceTree.Shared;

namespace SourceTree.Utils
{
    public static class DataGridHelper
    {
        /// <summary>
        /// Does nothing when collectionViewSource is null. The view's sort descriptions are
        /// replaced wholesale, so a null sortDescriptionCollection leaves the view with no sorting
        /// at all.
        /// </summary>
        public static void UpdateDataGridSortDescriptions(CollectionViewSource collectionViewSource, SortDescriptionCollection sortDescriptionCollection, DataGrid dataGrid, DataTemplate upArrow, DataTemplate downArrow)
        {
            if (collectionViewSource != null)
            {
                // DeferRefresh postpones the view refresh until the using block ends, so Clear and
                // every Add produce a single re-sort instead of one per change.
                using (collectionViewSource.DeferRefresh())
                {
                    collectionViewSource.SortDescriptions.Clear();
                    if (sortDescriptionCollection != null)
                    {
                        foreach (SortDescription sortDescription in sortDescriptionCollection)
                        {
                            collectionViewSource.SortDescriptions.Add(sortDescription);
                        }
                    }

                    if (dataGrid != null)
                    {
                        // The header state comes from the saved mode, not from
                        // sortDescriptionCollection. If the two disagree, the arrows will not
                        // match the actual row order.
                        FileStatusSorting fileStatusSort = (FileStatusSorting)Settings.Default.FileStatusSort;
                        var displaySort = ListSortDirection.Ascending;
                        string sortField = null;
                        // A mode with no case here leaves sortField null. No column then matches,
                        // and every column loses its sort direction.
                        switch (fileStatusSort)
                        {
                            case FileStatusSorting.CheckedUnchecked:
                                displaySort = ListSortDirection.Ascending;
                                sortField = "Checked";
                                break;
                            case FileStatusSorting.FileNameAlphabetically:
                                displaySort = ListSortDirection.Ascending;
                                sortField = "Filename";
                                break;
                            case FileStatusSorting.FileNameAlphabeticallyReversed:
                                displaySort = ListSortDirection.Descending;
                                sortField = "Filename";
                                break;
                            case FileStatusSorting.FileStatus:
                                displaySort = ListSortDirection.Ascending;
                                sortField = "Status";
                                break;
                            case FileStatusSorting.PathAlphabetically:
                                displaySort = ListSortDirection.Ascending;
                                sortField = "Path";
                                break;
                            case FileStatusSorting.PathAlphabeticallyReversed:
                                displaySort = ListSortDirection.Descending;
                                sortField = "Path";
                                break;
                        }

                        // Columns with a null SortMemberPath fail the check and fall into the else
                        // branch, so their direction is cleared.
                        foreach (DataGridColumn column in dataGrid.Columns)
                        {
                            if (column.SortMemberPath != null && column.SortMemberPath.Equals(sortField))
                            {
                                column.SortDirection = displaySort;
                                // Only the matching column's HeaderTemplate is changed; other
                                // columns keep whatever template they already had. For example,
                                // FileNameAlphabeticallyReversed gives the Filename column a
                                // Descending direction and the downArrow template.
                                column.HeaderTemplate = (displaySort == ListSortDirection.Ascending) ? upArrow : downArrow;
                            }
                            else
                            {
                                column.SortDirection = null;
                            }
                        }
                    }
                }
            }
        }

        public static FileStatusSorting UpdateSortOrderFromHeaderClick(DataGridColumnHeader columnHeader)
        {
            // Starts from the saved mode, so a null header or an unknown column returns that mode
            // unchanged.
            FileStatusSorting fileStatusSort = (FileStatusSorting)Settings.Default.FileStatusSort;
            if (columnHeader != null)
            {
                // Ensure sort direction is initialized
                ListSortDirection? headerSortDirection = columnHeader.Column.SortDirection;
                if (!headerSortDirection.HasValue)
                {
                    // A column that has never been sorted is treated as ascending. The first click
                    // on Filename or Path therefore yields the reversed mode with a Descending
                    // direction.
                    columnHeader.Column.SortDirection = ListSortDirection.Ascending;
                }

                // Any other SortMemberPath keeps the saved mode, although a null direction may
                // already have been set to Ascending above.
                switch (columnHeader.Column.SortMemberPath)
                {
                    case "Checked":
                    {
                        // Checkbox column will always sort in the same order
                        if (fileStatusSort == FileStatusSorting.CheckedUnchecked)
                        {
                            // The direction is reset to Ascending only when this column is already
                            // the active mode. Switching from another mode leaves the column's
                            // existing direction as it was.
                            columnHeader.Column.SortDirection = ListSortDirection.Ascending;
                        }

                        fileStatusSort = FileStatusSorting.CheckedUnchecked;
                        break;
                    }

                    case "Status":
                    {
                        // Status column will always sort in the same order
                        if (fileStatusSort == FileStatusSorting.FileStatus)
                        {
                            columnHeader.Column.SortDirection = ListSortDirection.Ascending;
                        }

                        fileStatusSort = FileStatusSorting.FileStatus;
                        break;
                    }

                    case "Filename":
                    {
                        // Filename column will sort asc then desc
                        bool displaySortAsc = (columnHeader.Column.SortDirection == ListSortDirection.Ascending);
                        // Trace: Ascending becomes FileNameAlphabeticallyReversed with Descending,
                        // and Descending becomes FileNameAlphabetically with Ascending, so
                        // repeated clicks alternate.
                        if (displaySortAsc)
                        {
                            fileStatusSort = FileStatusSorting.FileNameAlphabeticallyReversed;
                            columnHeader.Column.SortDirection = ListSortDirection.Descending;
                        }
                        else
                        {
                            fileStatusSort = FileStatusSorting.FileNameAlphabetically;
                            columnHeader.Column.SortDirection = ListSortDirection.Ascending;
                        }

                        break;
                    }

                    case "Path":
                    {
                        // Path column will sort asc then desc
                        bool displaySortAsc = (columnHeader.Column.SortDirection == ListSortDirection.Ascending);
                        // This uses the same toggle as Filename: Ascending gives
                        // PathAlphabeticallyReversed, and Descending gives PathAlphabetically.
                        if (displaySortAsc)
                        {
                            fileStatusSort = FileStatusSorting.PathAlphabeticallyReversed;
                            columnHeader.Column.SortDirection = ListSortDirection.Descending;
                        }
                        else
                        {
                            fileStatusSort = FileStatusSorting.PathAlphabetically;
                            columnHeader.Column.SortDirection = ListSortDirection.Ascending;
                        }

                        break;
                    }
                }
            }

            // The caller must store this value if UpdateDataGridSortDescriptions is to pick it up,
            // because that method reads only the setting.
            return fileStatusSort;
        }
    }
}
