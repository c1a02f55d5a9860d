/*
 * Code-behind for a commit text replacement view; its constructor only loads the markup and adds
 * no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CommitTextReplacementDialog.xaml
    /// </summary>
    public partial class CommitTextReplacementDialog : UserControl
    {
        public CommitTextReplacementDialog()
        {
            InitializeComponent();
        }
    }
}
