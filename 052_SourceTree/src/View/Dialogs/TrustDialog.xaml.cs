/*
 * Code-behind only loads the layout defined in TrustDialog.xaml.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class TrustDialog : UserControl
    {
        public TrustDialog()
        {
            InitializeComponent();
        }
    }
}
