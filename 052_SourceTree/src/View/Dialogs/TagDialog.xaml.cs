using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for TagDialog.xaml
    /// </summary>
    public partial class TagDialog : UserControl
    {
        public TagDialog()
        {
            // All behaviour comes from the XAML and its bound view model.
            InitializeComponent();
        }
    }
}
