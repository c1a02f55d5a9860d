using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for RemoteDetailsDialog.xaml
    /// </summary>
    public partial class RemoteDetailsDialog : UserControl
    {
        public RemoteDetailsDialog()
        {
            // All behaviour comes from the XAML and its bound view model.
            InitializeComponent();
        }
    }
}
