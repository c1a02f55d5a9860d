/*
 * Code-behind that, once the view has loaded, tells its CloneNewDialogViewModel data context to
 * activate.
 */
using System.Windows;
using System.Windows.Controls;
using SourceTree.ViewModel;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CloneNewDialog.xaml
    /// </summary>
    public partial class CloneNewDialog : UserControl
    {
        public CloneNewDialog()
        {
            InitializeComponent();
            Loaded += CloneNewDialog_Loaded;
        }

        /// <summary>
        /// The DataContext must be a CloneNewDialogViewModel by the time the view loads; otherwise
        /// the as-cast gives null and the Activate call throws.
        /// </summary>
        private void CloneNewDialog_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as CloneNewDialogViewModel).Activate();
        }
    }
}
