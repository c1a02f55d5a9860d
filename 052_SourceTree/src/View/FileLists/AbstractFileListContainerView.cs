using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceTree.Model;
using SourceTree.View.Controls;

namespace SourceTree.View.FileLists
{
    public abstract class AbstractFileListContainerView : UserControl, IFileListContainerView
    {
        protected AbstractFileListContainerView()
        {
            // The container view model answers the file commands raised in its lists.
            SetBinding(Utils.CommandSinkBinding.CommandSinkProperty, new System.Windows.Data.Binding());
        }

        protected abstract IFileStatusRecord GetFileRecord(DependencyObject dependencyObject);

        /// <summary>
        /// Because this runs on the preview event and marks it handled, the checkbox's own click
        /// toggle is suppressed, so the toggle happens once here.
        /// </summary>
        protected virtual void CheckBox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var checkbox = (CheckBox) sender;
            checkbox.IsChecked = !checkbox.IsChecked;
            DependencyObject parent = checkbox;
            // Walks up the visual tree until it finds a file record. If none is found, the loop
            // ends when GetParent returns null and nothing else happens.
            while (parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
                // GetFileRecord is called once with the null that ends the loop, so overrides must
                // accept null.
                var record = GetFileRecord(parent);
                if (record == null)
                {
                    continue;
                }
                // we need to handle selection here because it seems we cant bind FileStatusRecord.Checked using a DataTemplate, and instead need to manually handle it here
                record.Selected = (bool)checkbox.IsChecked;
                e.Handled = true;
                // The command runs only after Selected is updated, so the command sees the new
                // state.
                if (checkbox.Command.CanExecute(record))
                {
                    checkbox.Command.Execute(record);
                }

                break;
            }
        }

        /// <summary>
        /// Returns null unless the presenter has exactly one visual child that is an
        /// AbstractFileListView.
        /// </summary>
        protected AbstractFileListView GetFileListView(ContentPresenter contentPresenter)
        {
            if (VisualTreeHelper.GetChildrenCount(contentPresenter) != 1)
            {
                return null;
            }
            // we have listed all the known FileListViews as DataTemplates, so this should be castable to an AbstractFileListView
            var child = VisualTreeHelper.GetChild(contentPresenter, 0);
            var fileListView = child as AbstractFileListView;
            return fileListView;
        }

        /// <summary>
        /// Returns null when the file list view can't be resolved.
        /// </summary>
        protected SourceTreeDataGrid GetDataGrid(ContentPresenter contentPresenter)
        {
            var fileListView = GetFileListView(contentPresenter);
            return fileListView?.DataGrid;
        }
    }
}
