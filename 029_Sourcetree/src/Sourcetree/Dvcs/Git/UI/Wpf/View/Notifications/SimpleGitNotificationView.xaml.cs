using System.Windows.Controls;

namespace Sourcetree.Dvcs.Git.UI.Wpf.View.Notifications
{
    /// <summary>A view that renders instances of <see cref="ViewModel.Notifications.AbstractSimpleGitNotificationViewModel"/>.</summary>
    public partial class SimpleGitNotificationView : UserControl
    {
        /// <summary>Instantiate and initialize the <see cref="SimpleGitNotificationView"/>.</summary>
        public SimpleGitNotificationView()
        {
            // InitializeComponent loads the XAML markup for this view, so it has to run before any
            // named element in the markup is used.
            InitializeComponent ();
        }
    }
}
