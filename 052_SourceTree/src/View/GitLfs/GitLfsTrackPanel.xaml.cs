/*
 * Code-behind for a panel where the add button opens a popup with an emptied, focused combo box,
 * and the cancel button closes that popup again.
 */
using System.Windows.Controls;

namespace SourceTree.View.GitLfs
{
    /// <summary>
    /// Interaction logic for GitLfsTrackPanel.xaml
    /// </summary>
    public partial class GitLfsTrackPanel : UserControl
    {
        public GitLfsTrackPanel()
        {
            InitializeComponent();
        }

        private void AddButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            AddPopup.IsOpen = true;
            // Clearing the text before focusing means each opening starts with no entry left from
            // the previous add.
            AddCombo.Text = string.Empty;
            AddCombo.Focus();
        }

        private void CancelAddCommand_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            AddPopup.IsOpen = false;
        }
    }
}
