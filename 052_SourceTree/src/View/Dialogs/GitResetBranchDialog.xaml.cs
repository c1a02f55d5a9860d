/*
 * Code-behind that only initializes the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class GitResetBranchDialog : UserControl
    {
        public GitResetBranchDialog()
        {
            InitializeComponent();
        }
    }
}
