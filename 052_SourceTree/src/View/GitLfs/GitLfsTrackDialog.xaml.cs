using System.Windows.Controls;

namespace SourceTree.View.GitLfs
{
    /// <summary>
    /// Interaction logic for GitLfsTrackDialog.xaml
    /// </summary>
    public partial class GitLfsTrackDialog : UserControl
    {
        public GitLfsTrackDialog()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
