using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace SourceTree.View
{
    /// <summary>
    /// Interaction logic for NotificationFlag.xaml
    /// </summary>
    public partial class NotificationFlag : UserControl
    {
        public NotificationFlag()
        {
            // Builds the toggle and its popup from XAML; the popup is placed against the toggle
            // button.
            this.InitializeComponent();
        }
    }
}
