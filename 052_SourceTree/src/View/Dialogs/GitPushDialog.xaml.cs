/*
 * Code-behind that does nothing beyond loading its XAML content.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class GitPushDialog : UserControl
    {
        public GitPushDialog()
        {
            InitializeComponent();
        }
    }
}
