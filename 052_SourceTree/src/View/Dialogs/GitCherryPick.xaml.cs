using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for GitCherryPick.xaml
    /// </summary>
    public partial class GitCherryPick : UserControl
    {
        /// <summary>
        /// Loads the XAML-defined cherry-pick dialog content.
        /// </summary>
        public GitCherryPick()
        {
            InitializeComponent();
        }
    }
}
