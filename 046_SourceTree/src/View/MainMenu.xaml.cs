/*
 * Click handlers for the main menu, each reaching app-wide services through AppRoot.Current. They
 * start a clone, open the hosted projects, preferences, process, update and about windows owned by
 * the menu's window, list and run custom actions, and close that window on exit. Windows opened
 * with Show are modeless, while the update and about windows use ShowDialog and block until
 * closed.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using Microsoft.WindowsAPICodePack.Taskbar;
using SourceTree.CustomActions;
using SourceTree.View.Hosted;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Hosted;

namespace SourceTree.View
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {
        public MainMenu()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This is read again on every access, so each handler gets the root that is current when
        /// it is clicked.
        /// </summary>
        private static AppRoot Root => AppRoot.Current;

        private void CloneNew_Click(object sender, RoutedEventArgs e) => Root.RepositoryTabContainerViewModel.AddCloneNew();

        private void HostedProjects_Click(object sender, RoutedEventArgs e)
        {
            var vm = new HostedProjectsWindowViewModel(Root.InstanceManager, Root.InteractionsManager, Root.WebManager, Root.Dispatcher, Root.AccountManager,
                Root.HostManager, Root.HostUiManager, Root.AuthenticationUiManager, Root.NotificationsManager, Root.PreferencesManager, false);
            // Owner is the window hosting this menu; if the control sits in no window, GetWindow
            // returns null and the new window is left unowned.
            new HostedProjectsWindow(Root.Dispatcher) { DataContext = vm, Owner = Window.GetWindow(this) }.Show();
        }

        /// <summary>
        /// The null check covers a menu that sits in no window, where Exit does nothing.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e) => Window.GetWindow(this)?.Close();

        /// <summary>
        /// Lists the custom actions as they stand now: saving them in the preferences replaces the manager's list.
        /// </summary>
        private void Menu_SubmenuOpened(object sender, RoutedEventArgs e) => this.CustomActionsMenu.ItemsSource = Root.CustomActionsManager.CustomActions;

        /// <summary>
        /// Runs the picked custom action on the selected tab's repository (none selected: in a window of its own).
        /// </summary>
        private void CustomAction_Click(object sender, RoutedEventArgs e)
            => ((CustomActionsManager)Root.CustomActionsManager).PerformCustomAction((e.OriginalSource as FrameworkElement)?.DataContext as CustomAction,
                Root.RepositoryTabContainerViewModel.SelectedRepoTabViewModel?.Repo);

        private void Options_Click(object sender, RoutedEventArgs e) => Root.PreferencesManager.OpenPreferences(Window.GetWindow(this));

        private void Processes_Click(object sender, RoutedEventArgs e)
        {
            var vm = new ProcessManagerViewModel(Root.RepoProcessFactory, Root.Dispatcher);
            var window = new View.Process.ProcessManagerWindow { DataContext = vm, Owner = Window.GetWindow(this) };
            // The view model lives as long as this modeless window, so disposing it on Closed ties
            // its cleanup to the window's lifetime.
            window.Closed += (s, a) => vm.Dispose();
            window.Show();
        }

        /// <summary>
        /// ShowDialog blocks this handler until the update window is closed.
        /// </summary>
        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
            => new CheckForUpdatesWindow { DataContext = new CheckForUpdatesViewModel(Root.NotificationsManager), Owner = Window.GetWindow(this) }.ShowDialog();

        private void About_Click(object sender, RoutedEventArgs e)
            => new AboutWindow { DataContext = new AboutWindowViewModel(Root.NotificationsManager), Owner = Window.GetWindow(this) }.ShowDialog();
    }
}
