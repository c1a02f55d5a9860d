/*
 * Code-behind whose constructor only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class GitAddEditSubtreeDialog : UserControl
    {
        public GitAddEditSubtreeDialog()
        {
            InitializeComponent();
        }
    }
}
