/*
 * Keeps the panel's PasswordBox and the bound view model's secure Password in step in both
 * directions. When a view model arrives as DataContext, its current password is copied into the
 * box and a listener for its PasswordChanged event is attached. Text typed in the box flows back
 * through PasswordBox_OnPasswordChanged as a SecureString.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using SourceTree.UI.ViewModel.Welcome;

namespace SourceTree.UI.View.Welcome
{
    /// <summary>
    /// Interaction logic for ScmHostAccountStagePanel.xaml
    /// </summary>
    public partial class ScmHostAccountStagePanel : UserControl
    {
        public ScmHostAccountStagePanel()
        {
            InitializeComponent();

            // Runs on every DataContext change. A null or non-matching context leaves the box
            // untouched.
            DataContextChanged += (sender, args) =>
            {
                if (ViewModel == null)
                {
                    return;
                }

                if (ViewModel.Password != null)
                {
                    Password.Password = SourceTree.Shared.AuthenticationHelper.SecureStringToString(ViewModel.Password);
                }

                // The weak event manager lets the panel be collected even while the view model
                // lives on. The handler reads ViewModel at call time, so it acts on whatever
                // DataContext is current then.
                WeakEventManager<ScmHostAccountStageViewModel, EventArgs>.AddHandler(ViewModel, "PasswordChanged", (s,a) =>
                {
                    if (ViewModel.Password != null)
                    {
                        Password.Password = SourceTree.Shared.AuthenticationHelper.SecureStringToString(ViewModel.Password);
                    }
                    else
                    {
                        Password.Password = null;
                    }
                });
            };
        }

        public ScmHostAccountStageViewModel ViewModel
        {
            get { return DataContext as ScmHostAccountStageViewModel; }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            if (pb != null && ViewModel != null)
            {
                // SecurePassword is passed straight to the view model, so the typed password is
                // never turned into a plain string on this path.
                ViewModel.Password = pb.SecurePassword;
            }
        }
    }
}
