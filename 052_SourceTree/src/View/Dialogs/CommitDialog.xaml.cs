/*
 * Code-behind whose only work is loading its XAML-defined content.
 */
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    public partial class CommitDialog : UserControl
    {
        public CommitDialog()
        {
            InitializeComponent();
        }
    }
}
