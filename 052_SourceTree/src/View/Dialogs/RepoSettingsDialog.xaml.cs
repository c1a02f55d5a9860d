/*
 * Turns double-clicks in the remote list and the commit text list into the view model's edit
 * commands. Each handler first checks that DataContext is a RepoSettingsDialogViewModel and that
 * the command can execute, so a double-click otherwise does nothing.
 */
using System.Windows.Input;
using SourceTree.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for RepoSettingsDialog.xaml
    /// </summary>
    public partial class RepoSettingsDialog : UserControl
    {
        public RepoSettingsDialog()
        {
            InitializeComponent();
        }

        private RepoSettingsDialogViewModel ViewModel => DataContext as RepoSettingsDialogViewModel;

        private void RemoteListDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null && ViewModel.EditRemoteCommand.CanExecute(null))
            {
                this.ViewModel.EditRemoteCommand.Execute(null);
            }
        }

        private void CommitTextListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null && ViewModel.EditCommitTextReplacementCommand.CanExecute(null))
            {
                this.ViewModel.EditCommitTextReplacementCommand.Execute(null);
            }
        }
    }
}
