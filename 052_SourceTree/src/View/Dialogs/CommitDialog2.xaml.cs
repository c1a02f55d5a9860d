/*
 * Code-behind that only loads the control's content from XAML.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class CommitDialog2 : UserControl
    {
        public CommitDialog2()
        {
            InitializeComponent();
        }
    }
}
