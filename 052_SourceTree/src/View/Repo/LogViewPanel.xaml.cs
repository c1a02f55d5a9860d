/*
 * Code-behind for the commit log list. It clears the selection flag on rows removed from the
 * selection and then notifies the view model. It runs the double-click command only when the view
 * model allows it, and it closes the jump-to popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceTree.ViewModel;

namespace SourceTree.View.Repo
{
    /// <summary>
    ///     Interaction logic for LogViewPanel.xaml
    /// </summary>
    public partial class LogViewPanel : UserControl
    {
        /// <summary>
        /// Null whenever DataContext is not a LogViewModel, which turns every handler here into a
        /// no-op.
        /// </summary>
        private LogViewModel ViewModel => this.DataContext as LogViewModel;

        public LogViewPanel()
        {
            InitializeComponent();
        }

        private LogViewModel LogVM => this.DataContext as LogViewModel;

        private void ListViewWithAutoScroll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LogVM != null)
            {
                // Deselected rows are updated before LogSelectionChanged runs, so the view model
                // sees current flags.
                foreach (var rr in e.RemovedItems)
                {
                    (rr as Model.LogRow)?.Apply(r => r.IsSelected = false);
                }

                LogVM.LogSelectionChanged();
            }
        }

        private void LogList_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null &&
                ViewModel.CanExecuteLogDoubleClick())
            {
                ViewModel.ExecuteDoubleClickCommand();
            }
        }

        private void JumpToBox_Click(object sender, RoutedEventArgs e)
        {
            this.JumpToPopup.IsOpen = false;
        }
    }
}
