/*
 * Code-behind whose single job is loading the control from XAML.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class GitRebaseMessageDialog : UserControl
    {
        public GitRebaseMessageDialog()
        {
            InitializeComponent();
        }
    }
}
