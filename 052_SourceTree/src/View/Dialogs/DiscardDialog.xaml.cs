using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for DiscardDialog.xaml
    /// </summary>
    public partial class DiscardDialog : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined dialog content.
        /// </summary>
        public DiscardDialog()
        {
            InitializeComponent();
        }
    }
}
