/*
 * Forwards selection changes in the dialog's list to HgPullDialogViewModel.SelectionChanged; when
 * DataContext holds anything else, or nothing, the change is ignored.
 */
using System.Windows.Controls;
using SourceTree.ViewModel.Hg;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for HgPullDialog.xaml
    /// </summary>
    public partial class HgPullDialog : UserControl
    {
        public HgPullDialog()
        {
            InitializeComponent();
        }

        private HgPullDialogViewModel ViewModel => DataContext as HgPullDialogViewModel;

        private void ListViewWithAutoScroll_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
            ViewModel?.SelectionChanged();
    }
}
