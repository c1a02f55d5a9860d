/*
 * Code-behind for the process manager window; it runs the view model's log-output command when the
 * button is clicked.
 */
using System;
using System.Reactive;
using ReactiveUI;
using SourceTree.ViewModel;

namespace SourceTree.View.Process
{
    /// <summary>
    ///     Interaction logic for ProcessManagerWindow.xaml
    /// </summary>
    public partial class ProcessManagerWindow
    {
        public ProcessManagerWindow()
        {
            InitializeComponent();
        }

        private void ViewLogOutput_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((ReactiveCommandBase<Unit, Unit>)(DataContext as ProcessManagerViewModel).ViewLogOutput).Execute(Unit.Default).Subscribe();
        }
    }
}
