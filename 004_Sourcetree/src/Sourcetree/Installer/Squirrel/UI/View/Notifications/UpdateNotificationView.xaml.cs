/*
 * Code-behind for the update notification view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace Sourcetree.Installer.Squirrel.UI.View.Notifications
{
    /// <summary>
    /// Interaction logic for UpdateNotificationView.xaml
    /// </summary>
    public partial class UpdateNotificationView : UserControl
    {
        public UpdateNotificationView()
        {
            InitializeComponent();
        }
    }
}
