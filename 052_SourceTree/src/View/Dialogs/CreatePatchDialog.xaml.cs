using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CreatePatchDialog.xaml
    /// </summary>
    public partial class CreatePatchDialog : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined dialog content.
        /// </summary>
        public CreatePatchDialog()
        {
            InitializeComponent();
        }
    }
}
