/*
 * Forwards selection changes in the dialog's list to HgPushDialogViewModel.SelectionChanged; when
 * DataContext holds anything else, or nothing, the change is ignored.
 */
using System.Windows.Controls;
using SourceTree.ViewModel.Hg;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for HgPushDialog.xaml
    /// </summary>
    public partial class HgPushDialog : UserControl
    {
        public HgPushDialog()
        {
            InitializeComponent();
        }

        private HgPushDialogViewModel ViewModel => DataContext as HgPushDialogViewModel;

        private void ListViewWithAutoScroll_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
            ViewModel?.SelectionChanged();
    }
}
