/*
 * Code-behind for the stash panel; it copies the list's selection into each file record and then
 * tells the view model.
 */
using System.Windows.Controls;
using SourceTree.Model;
using SourceTree.ViewModel;

namespace SourceTree.View.Repo
{
    /// <summary>
    ///     Interaction logic for StashViewPanel.xaml
    /// </summary>
    public partial class StashViewPanel : UserControl
    {
        public StashViewPanel()
        {
            InitializeComponent();
        }

        private StashViewModel ViewModel => DataContext as StashViewModel;

        private void FileList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each item's IsSelected flag is set to match the list's current selection, and this
            // happens before UpdateSelectedFilesList reads those flags.
            foreach (FileStatusRecord record in FileList.Items)
                record.IsSelected = FileList.SelectedItems.Contains(record);

            ViewModel?.UpdateSelectedFilesList();
        }
    }
}
