/*
 * Builds its view from XAML and tells the base class which file status record a grid row shows.
 */
using System.Windows;
using System.Windows.Controls;
using SourceTree.Model;
using SourceTree.View.FileLists;

namespace SourceTree.View.Container
{
    /// <summary>
    /// Interaction logic for CommitFileListContainerView.xaml
    /// </summary>
    public partial class CommitFileListContainerView : AbstractFileListContainerView
    {
        public CommitFileListContainerView()
        {
            InitializeComponent();
        }

        protected override IFileStatusRecord GetFileRecord(DependencyObject dependencyObject)
        {
            // Returns null for anything that is not a DataGridRow or for a row bound to another
            // type.
            return (dependencyObject as DataGridRow)?.DataContext as IFileStatusRecord;
        }
    }
}
