using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for IgnoreDialog.xaml
    /// </summary>
    public partial class IgnoreDialog : UserControl
    {
        public IgnoreDialog()
        {
            // All behaviour comes from the XAML and its bound view model.
            InitializeComponent();
        }
    }
}
