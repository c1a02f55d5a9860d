/*
 * Code-behind for the custom actions preferences page: a double-click on the action list runs the
 * window view model's EditCustomActionCommand.
 */
namespace SourceTree.View.Preferences
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using SourceTree.ViewModel;

    /// <summary>
    /// Interaction logic for PreferencesCustomActions.xaml
    /// </summary>
    public partial class PreferencesCustomActions : UserControl
    {
        public PreferencesCustomActions()
        {
            this.InitializeComponent();
        }

        private PreferencesWindowViewModel ViewModel => this.DataContext as PreferencesWindowViewModel;

        private void ActionList_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click is marked handled even when no edit runs, so it does not travel
            // further.
            e.Handled = true;
            // A missing or different DataContext, or a command that cannot execute, makes the
            // double-click do nothing.
            if (this.ViewModel != null && this.ViewModel.EditCustomActionCommand.CanExecute(null))
            {
                this.ViewModel.EditCustomActionCommand.Execute(null);
            }
        }
    }
}
