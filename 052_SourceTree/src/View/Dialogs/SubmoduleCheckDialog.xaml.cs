/*
 * Runs the view model's ActionCommand when the action list is double-clicked, provided DataContext
 * is a SubmoduleCheckDialogViewModel.
 */
using System.Windows.Input;

using SourceTree.ViewModel;
using UserControl = System.Windows.Controls.UserControl;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SubmoduleCheckDialog.xaml
    /// </summary>
    public partial class SubmoduleCheckDialog : UserControl
    {
        public SubmoduleCheckDialog()
        {
            InitializeComponent();
        }

        private SubmoduleCheckDialogViewModel ViewModel => DataContext as SubmoduleCheckDialogViewModel;
        
        private void ActionList_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
            {
                // The command receives null as its parameter; the double-clicked item itself is
                // not passed along.
                ViewModel.ActionCommand.Execute(null);
            }
        }
    }
}
