/*
 * Code-behind for a notification user control; it only loads the control's XAML markup when
 * constructed.
 */
using System.Windows.Controls;

namespace SourceTree.View.Notifications
{
    /// <summary>
    ///     Interaction logic for SimpleLinkNotificationView.xaml
    /// </summary>
    public partial class SimpleLinkNotificationView : UserControl
    {
        public SimpleLinkNotificationView()
        {
            InitializeComponent();
        }
    }
}
