using System.Windows.Controls;

namespace SourceTree.View.GitLfs
{
    /// <summary>
    /// Interaction logic for GitLfsInitDialog.xaml
    /// </summary>
    public partial class GitLfsInitDialog : UserControl
    {
        public GitLfsInitDialog()
        {
            // Builds the controls declared in the matching XAML.
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for GitLfsInitStartPanel.xaml
    /// </summary>
    public partial class GitLfsInitStartPanel : UserControl
    {
        public GitLfsInitStartPanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for GitLfsInitTrackPanel.xaml
    /// </summary>
    public partial class GitLfsInitTrackPanel : UserControl
    {
        public GitLfsInitTrackPanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
