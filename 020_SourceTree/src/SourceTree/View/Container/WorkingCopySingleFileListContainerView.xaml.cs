/*
 * Code-behind for the WPF view of the single-list working-copy container. The constructor loads
 * the XAML, and a private property exposes DataContext as the matching view model. Checkbox
 * preview clicks are passed straight to the base class, and GetFileRecord maps a grid row to its
 * file record.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.ChangeSets;
using SourceTree.ViewModel.Container;

namespace SourceTree.View.Container
{
    /// <summary>
    /// Interaction logic for WorkingCopySingleFileListContainerView.xaml
    /// </summary>
    public partial class WorkingCopySingleFileListContainerView : AbstractFileListContainerView
    {
        public WorkingCopySingleFileListContainerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null when DataContext holds any other type, because it uses an "as" cast.
        /// </summary>
        WorkingCopySingleFileListContainerViewModel WorkingCopySingleFileListContainerViewModel { get { return DataContext as WorkingCopySingleFileListContainerViewModel; } }

        protected override void CheckBox_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.CheckBox_OnPreviewMouseLeftButtonDown(sender, e);
        }

        bool _listenerConfigured;

        /// <summary>
        /// Returns null for anything that is not a DataGridRow, and for a row whose data item is
        /// not an IFileStatusRecord.
        /// </summary>
        protected override IFileStatusRecord GetFileRecord(DependencyObject dependencyObject)
        {
            DataGridRow row = dependencyObject as DataGridRow;
            if (row == null) return null;
            return row.DataContext as IFileStatusRecord;
        }
    }
}
