using System.Windows.Controls;

namespace SourceTree.View.Repo
{
    /// <summary>
    /// Interaction logic for RepoPanel.xaml
    /// </summary>
    public partial class RepoPanel : UserControl
    {
        /// <summary>
        /// Pure view; behaviour comes from the bound data context.
        /// </summary>
        public RepoPanel()
        {
            InitializeComponent();
        }

    }
}
