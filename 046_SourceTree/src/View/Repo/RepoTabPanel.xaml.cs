/*
 * Code-behind for the repository tab strip, built on the Dragablz TabablzControl. The constructor
 * binds to the app-wide tab container view model. It also gives that view model a callback that
 * lists tabs in on-screen header order, which after dragging can differ from Items order. Finally
 * it installs a closing hook that keeps the last tab open and disposes the closed tab's view
 * model. The mouse, menu and close-all handlers select tabs through SelectedTabIndex or close them
 * with TabablzControl.CloseItemCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dragablz;
using SourceTree.View.Controls;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;

namespace SourceTree.View.Repo
{
    public partial class RepoTabPanel : UserControl
    {
        public IRepositoryTabContainerViewModel ViewModel => DataContext as IRepositoryTabContainerViewModel;

        public RepoTabPanel()
        {
            InitializeComponent();
            // DataContext is assigned here rather than inherited, so ViewModel is non-null for the
            // next line.
            DataContext = AppRoot.Current.RepositoryTabContainerViewModel;
            ViewModel.FetchVisualTabOrderCallback = GetVisualTabOrder;
            RepoTabMain.ClosingItemCallback = ClosingTabItemHandler;
        }

        public ItemActionCallback ClosingTabItemHandler => ClosingTabItemHandlerImpl;

        private static void ClosingTabItemHandlerImpl(ItemActionCallbackArgs<TabablzControl> args)
        {
            // With exactly one tab left the close is cancelled; if the owner's context is not a
            // RepositoryTabContainerViewModel, the comparison is false and the tab closes.
            if ((args.Owner.DataContext as RepositoryTabContainerViewModel)?.Tabs.Count == 1)
            {
                args.Cancel();
            }
            else
            {
                (args.DragablzItem.DataContext as RepoTabViewModel)?.Dispose();

                if (args.DragablzItem.DataContext is NewTabViewModel newTab)
                {
                    newTab.Dispose();
                    newTab = null;
                }
            }
        }

        private void MouseCloseTab(object sender, MouseButtonEventArgs e)
        {
            // A right-click only selects the tab under the pointer, so that actions on it apply to
            // that tab; a middle-click closes it.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (sender is DragablzItem tabItem)
                {
                    if (tabItem.DataContext != null && RepoTabMain.Items != null)
                    {
                        // IndexOf gives -1 if the item is not found.
                        var index = RepoTabMain.Items.IndexOf(tabItem.DataContext);
                        if (ViewModel.SelectedTabIndex != index)
                        {
                            ViewModel.SelectedTabIndex = index;
                        }
                    }
                }
            }
            else if (e.MiddleButton == MouseButtonState.Pressed)
            {
                TabablzControl.CloseItemCommand.Execute(null, sender as IInputElement);
            }
        }

        private void CloseAll_Click(object sender, RoutedEventArgs e)
        {
            // Each close goes through the closing hook, which cancels once one tab remains.
            foreach (var item in RepoTabMain.GetOrderedHeaders())
            {
                TabablzControl.CloseItemCommand.Execute(null, item);
            }
        }

        private void CloseAllButThis_Click(object sender, RoutedEventArgs e)
        {
            foreach (DragablzItem item in RepoTabMain.GetOrderedHeaders())
            {
                // The selected tab is skipped so it stays open.
                if (item.IsSelected)
                    continue;

                TabablzControl.CloseItemCommand.Execute(null, item);
            }
        }

        private void RepoTabMain_NewTabRequested(object sender, RoutedEventArgs e)
        {
            ViewModel.OpenNewTab();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before the chosen tab is selected; marking the event handled
            // stops the click from bubbling further.
            TabListPopup.IsOpen = false;

            if (sender is FrameworkElement item && item.DataContext is IBaseTabViewModel tabViewModel)
            {
                ViewModel.SelectedTabIndex = RepoTabMain.Items.IndexOf(tabViewModel);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Walks the headers in visual order and keeps only those whose DataContext is a tab view
        /// model.
        /// </summary>
        private IEnumerable<IBaseTabViewModel> GetVisualTabOrder()
        {
            List<IBaseTabViewModel> orderedTabs = new List<IBaseTabViewModel>();
            var headerItems = RepoTabMain.GetOrderedHeaders();
            foreach (var headerItem in headerItems)
            {
                if (headerItem.DataContext is IBaseTabViewModel tabViewModel)
                {
                    orderedTabs.Add(tabViewModel);
                }
            }
            return orderedTabs;
        }
    }
}
