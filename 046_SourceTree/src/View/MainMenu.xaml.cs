using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace SourceTree.View
{
    /// <summary>
    /// Interaction logic for MainMenu.xaml
    /// </summary>
    public partial class MainMenu : UserControl
    {
        public MainMenu()
        {
            // Builds the menu declared in MainMenu.xaml; the control has no logic of its own
            // beyond that.
            this.InitializeComponent();
        }
    }
}
