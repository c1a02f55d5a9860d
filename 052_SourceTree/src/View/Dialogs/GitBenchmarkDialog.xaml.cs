/*
 * Code-behind for a git benchmark view; its constructor only loads the markup and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for GitBenchmarkDialog.xaml
    /// </summary>
    public partial class GitBenchmarkDialog : UserControl
    {
        public GitBenchmarkDialog()
        {
            InitializeComponent();
        }
    }
}
