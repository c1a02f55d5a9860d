/*
 * Code-behind for the authentication preferences page. When DataContext changes, it binds the
 * accounts list to the view model's editable accounts and groups the view by each item's Type. It
 * also pre-adds group names for creatable account types that have no account yet, so those groups
 * show even while empty. Double-clicking an account runs the view model's edit command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using SourceTree.ViewModel.Preferences;

namespace SourceTree.View.Preferences
{
    public partial class PreferencesAuthentication : UserControl
    {
        public PreferencesAuthentication()
        {
            InitializeComponent();
            DataContextChanged += DataContextChangedHandler;
        }

        private void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            Accounts.ItemsSource = ViewModel.EditableAccountList;

            // The grouping is added to the default collection view shared by this ItemsSource.
            System.Windows.Data.CollectionView cv = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(Accounts.ItemsSource);

            PropertyGroupDescription groupDesc = new PropertyGroupDescription("Type");
            foreach (var createableType in ViewModel.CreateableAccountTypes)
            {
                // A creatable type gets a group name only if no existing account's type is
                // assignable from it and its name is not already added.
                if (!ViewModel.EditableAccountList.Any(a => a.Account.GetType().IsAssignableFrom(createableType.Item1)) && !groupDesc.GroupNames.Any(n => n.Equals(createableType.Item2)))
                {
                    groupDesc.GroupNames.Add(createableType.Item2);
                }
            }

            cv.GroupDescriptions.Add(groupDesc);
        }

        private PreferencesAuthenticationViewModel ViewModel => DataContext as PreferencesAuthenticationViewModel;

        private void AccountListOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is FrameworkElement item && item.DataContext is AccountUI account)
            {
                // Execute returns an observable; subscribing is what starts the command for the
                // double-clicked account.
                ViewModel?.EditCommand.Execute(account).Subscribe();
            }
        }
    }
}
