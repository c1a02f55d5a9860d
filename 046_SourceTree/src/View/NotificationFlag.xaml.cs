/*
 * Dismisses flag notifications for this control through the main window view model's notifications
 * manager.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using Microsoft.WindowsAPICodePack.Taskbar;
using SourceTree.Notifications;
using SourceTree.ViewModel;

namespace SourceTree.View
{
    /// <summary>
    /// Interaction logic for NotificationFlag.xaml
    /// </summary>
    public partial class NotificationFlag : UserControl
    {
        public NotificationFlag()
        {
            this.InitializeComponent();
        }

        private async void Dismiss_Click(object sender, RoutedEventArgs e)
        {
            // Skips the dismiss unless the button's DataContext is a flag notification and this
            // control's DataContext has a NotificationsManagerBase manager.
            if (((FrameworkElement)sender).DataContext is IFlagNotification notification && (DataContext as MainWindowViewModel)?.NotificationsManager is NotificationsManagerBase manager)
                await manager.DismissFlagNotification(notification);
        }
    }
}
