/*
 * Hosts the account dialog and ties its lifetime to a HostedAccountWindowViewModel taken from
 * DataContext at load time. The view model can bring the window to the front through
 * RequestWindowFocus. Closing the window, by any route, unsubscribes that handler and runs the
 * view model's CancelCommand.
 */
namespace SourceTree.View.Hosted
{
    using SourceTree.Controls;
    using SourceTree.Utils;
    using SourceTree.ViewModel.Hosted;
    using System;
    using System.Windows;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for HostedAccountWindow.xaml
    /// </summary>
    public partial class HostedAccountWindow : STWindow
    {
        private HostedAccountWindowViewModel _viewModel;

        public HostedAccountWindow()
        {
            this.InitializeComponent();
            this.Closed += this.HostedAccountWindow_Closed;
            this.Loaded += this.HostedAccountWindow_Loaded;
        }

        private void HostedAccountWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already be a HostedAccountWindowViewModel when Loaded fires, since
            // the cast result is used without a null check.
            _viewModel = this.DataContext as HostedAccountWindowViewModel;
            _viewModel.RequestWindowFocus += this._viewModel_RequestWindowFocus;

            this.SizeToContent = SizeToContent.WidthAndHeight;
        }

        private void _viewModel_RequestWindowFocus(object sender, EventArgs e)
        {
            this.Activate();
        }

        private void HostedAccountWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing keeps the view model's event from holding a reference to the closed
            // window.
            _viewModel.RequestWindowFocus -= this._viewModel_RequestWindowFocus;
            // Runs on every close, so Cancel_Click reaches CancelCommand through this handler.
            _viewModel.CancelCommand.Execute(null);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Help_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Relies on _viewModel, which is set only once Loaded has run.
            WindowsOSHelper.OpenWebBrowser(e.Uri, _viewModel.NotificationsManager);
        }
    }
}
