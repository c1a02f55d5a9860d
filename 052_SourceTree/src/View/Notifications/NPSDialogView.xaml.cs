/*
 * Code-behind whose only work is loading its XAML content.
 */
using System.Windows.Controls;

namespace SourceTree.View.Notifications
{
    public partial class NPSDialogView : UserControl
    {
        public NPSDialogView()
        {
            InitializeComponent();
        }
    }
}
