/*
 * Preferences window that shows or hides its updates tab depending on whether the view model has
 * an updates view model. It also widens itself by ScaleFactor once loaded and runs OkCommand after
 * it closes. The command is queued on the dispatcher at Background priority rather than run inside
 * the Closed handler.
 */
namespace SourceTree.View.Preferences
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using SourceTree.Controls;
    using SourceTree.ViewModel;

    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow : STWindow
    {
        public PreferencesWindow()
        {
            this.InitializeComponent();
            this.Loaded += this.PreferencesWindow_Loaded;
            this.DataContextChanged += this.DataContext_Changed;
        }

        // This is needed because at the point that the PreferencesWindow is constructed, the Tab Updates hasn't 
        // been populated yet, so it doesn't get shown
        private void DataContext_Changed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The event also fires when DataContext is cleared or set to another type, and in that
            // case the tab keeps its current visibility.
            if (this.ViewModel == null)
            {
                return;
            }

            if (this.ViewModel.PreferencesUpdatesViewModel == null)
            {
                UpdateTab.Visibility = Visibility.Collapsed;
            }
            else
            {
                UpdateTab.Visibility = Visibility.Visible;
            }
        }

        private void PreferencesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the width is scaled. For example, 600 at a scale factor of 1.5 becomes 900.
            this.Width *= this.ScaleFactor;
        }

        private PreferencesWindowViewModel ViewModel => this.DataContext as PreferencesWindowViewModel;

        private void PreferencesWindow_OnClosed(object sender, EventArgs e)
        {
            // The view model is captured now, so the queued command runs against it even if
            // DataContext changes before the dispatcher gets to it.
            if (this.DataContext is PreferencesWindowViewModel vm)
            {
                // Background priority lets pending higher-priority dispatcher work run before the
                // command.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Comparing to true treats a null OkCommand as false, so nothing runs.
                    if (vm.OkCommand?.CanExecute(null) == true)
                    {
                        vm.OkCommand.Execute(null);
                    }
                }), DispatcherPriority.Background);
            }
        }
    }
}
