using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for PickCommitDialog.xaml
    /// </summary>
    public partial class PickCommitDialog : UserControl
    {
        public PickCommitDialog()
        {
            // All behaviour comes from the XAML and its bound view model.
            InitializeComponent();
        }
    }
}
