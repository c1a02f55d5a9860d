using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for MergeDialog.xaml
    /// </summary>
    public partial class MergeDialog : UserControl
    {
        public MergeDialog()
        {
            // All behaviour comes from the XAML and its bound view model.
            InitializeComponent();
        }
    }
}
