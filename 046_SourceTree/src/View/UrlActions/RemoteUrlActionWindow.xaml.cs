/*
 * Window that sizes itself to its content once loaded and runs the view model's async
 * initialization if it supports IInitAsync. When the window is closed, its DataContext is disposed
 * if it is disposable.
 */
using System.Windows;
using SourceTree.Controls;
using SourceTree.ViewModel.Utils;

namespace SourceTree.View.UrlActions
{
    public partial class RemoteUrlActionWindow : STWindow
    {
        public RemoteUrlActionWindow()
        {
            InitializeComponent();
            Loaded += RemoteUrlActionWindow_Loaded;
            Closed += RemoteUrlActionWindow_Closed;
        }

        private void RemoteUrlActionWindow_Closed(object sender, System.EventArgs e)
        {
            if (DataContext is System.IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Async void because it is an event handler; exceptions from InitAsync are not caught
        /// here.
        /// </summary>
        private async void RemoteUrlActionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            if (DataContext is IInitAsync viewModel)
            {
                await viewModel.InitAsync();
            }
        }
    }
}
