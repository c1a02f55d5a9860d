/*
 * Code-behind for the working-copy split view, which shows staged and unstaged files in two data
 * grids and copies the view model's file selection into them. Whenever the data context changes to
 * a WorkingCopySplitFileListContainerViewModel, the selection is pushed from the view model. Both
 * grids are cleared, and the selected records are added to whichever grid the view model marks as
 * current. Unloading detaches the handlers, so data context changes after that no longer
 * resynchronise the grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SourceTree.Logging;
using System.Windows.Controls.Primitives;
using SourceTree.Model;
using SourceTree.Scheduler;
using SourceTree.View.Controls;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Container;

namespace SourceTree.View.Container
{
    /// <summary>
    /// Interaction logic for WorkingCopySplitFileListContainerView.xaml
    /// </summary>
    public partial class WorkingCopySplitFileListContainerView : AbstractFileListContainerView
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.GetLogger(typeof(WorkingCopySplitFileListContainerView));
        public IDispatcher SourceTreeDispatcher => WorkingCopySplitFileListContainerVm.Dispatcher;

        private Boolean _listenerConfigured              = false;
        private Boolean _ignoreGridSelectionChanges      = false;
        private bool    _suppressRaisingSelectionChanged = false;

        public WorkingCopySplitFileListContainerView()
        {
            InitializeComponent();
            
            DataContextChanged += OnDataContextChanged;
            Unloaded += WorkingCopySplitFileListContainerView_Unloaded;
        }

        private void WorkingCopySplitFileListContainerView_Unloaded(object sender, RoutedEventArgs e)
        {
            DataContextChanged -= OnDataContextChanged;
            Unloaded -= WorkingCopySplitFileListContainerView_Unloaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Set only the first time a matching view model arrives; nothing besides this flag
            // changes here.
            if (!_listenerConfigured && WorkingCopySplitFileListContainerVm != null)
            {
                _listenerConfigured = true;
            }

            if (WorkingCopySplitFileListContainerVm != null)
            {
                ViewModelSelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Selects the default grid item when the sender's container generation status changes. It
        /// does nothing if the view model suppresses selection events or has already restored a
        /// selection. Storing the helper's result in DidRestoreSelection means that, once a default
        /// selection succeeds, it is not repeated.
        /// </summary>
        private void ItemContainerGeneratorOnStatusChanged(Object sender, EventArgs eventArgs)
        {
            if (!WorkingCopySplitFileListContainerVm.SuppressRaisingSelectionChanged &&
                !WorkingCopySplitFileListContainerVm.DidRestoreSelection)
                WorkingCopySplitFileListContainerVm.DidRestoreSelection = ViewHelper.SelectDefaultItemForDataGrid(sender);
        }

        private void ViewModelSelectionChanged(object sender, EventArgs e)
        {
            if (WorkingCopySplitFileListContainerVm != null && !WorkingCopySplitFileListContainerVm.SuppressRaisingSelectionChanged)
            {
                // Kept true while the grids' selections are rewritten from the view model and
                // reset at the end, marking this span as a programmatic change.
                _ignoreGridSelectionChanges = true;
                IEnumerable<FileStatusRecord> selectedFileRecords = WorkingCopySplitFileListContainerVm.SelectedFileRecords(false);
                // FileListContentPresenter hosts the staged grid and FileListContentPresenter2 the
                // unstaged one; either lookup may return null, and a null grid is skipped below.
                SourceTreeDataGrid dataGridStaged = GetDataGrid(FileListContentPresenter);
                SourceTreeDataGrid dataGridUnstaged = GetDataGrid(FileListContentPresenter2);

                if (dataGridStaged != null)
                {
                    dataGridStaged.SelectedItems.Clear();
                }

                if (dataGridUnstaged != null)
                {
                    dataGridUnstaged.SelectedItems.Clear();
                }
                
                // Only one grid receives the selection: with SelectionIsStagingArea true and two
                // records selected, the staged grid ends with those two records and the unstaged
                // grid with none.
                if (WorkingCopySplitFileListContainerVm.SelectionIsStagingArea)
                {
                    if (dataGridStaged != null)
                    {
                        foreach (FileStatusRecord fileStatusRecord in selectedFileRecords)
                        {
                            dataGridStaged.SelectedItems.Add(fileStatusRecord);
                        }
                    }
                }
                else
                {
                    if (dataGridUnstaged != null)
                    {
                        foreach (FileStatusRecord fileStatusRecord in selectedFileRecords)
                        {
                            dataGridUnstaged.SelectedItems.Add(fileStatusRecord);
                        }
                    }
                }

                _ignoreGridSelectionChanges = false;
            }
        }

        /// <summary>
        /// Null whenever DataContext is unset or holds another type, which the handlers above check
        /// before use.
        /// </summary>
        private WorkingCopySplitFileListContainerViewModel WorkingCopySplitFileListContainerVm => DataContext as WorkingCopySplitFileListContainerViewModel;

        /// <summary>
        /// Maps a visual element to its file record: a DataGridRow yields its data item if that
        /// item implements IFileStatusRecord. Any other element, or a row holding another kind of
        /// item, yields null.
        /// </summary>
        protected override IFileStatusRecord GetFileRecord(DependencyObject dependencyObject)
        {
            if (!(dependencyObject is System.Windows.Controls.DataGridRow row))
            {
                return null;
            }

            return row.DataContext as IFileStatusRecord;
        }
    }
}
