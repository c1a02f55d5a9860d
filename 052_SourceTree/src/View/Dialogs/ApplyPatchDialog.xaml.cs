using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ApplyPatchDialog.xaml
    /// </summary>
    public partial class ApplyPatchDialog : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined dialog content.
        /// </summary>
        public ApplyPatchDialog()
        {
            InitializeComponent();
        }
    }
}
