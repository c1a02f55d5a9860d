using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ArchiveDialog.xaml
    /// </summary>
    public partial class ArchiveDialog : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined archive dialog content.
        /// </summary>
        public ArchiveDialog()
        {
            InitializeComponent();
        }
    }
}
