/*
 * Code-behind for the main toolbar; it only loads its XAML and has no handlers of its own.
 */
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace SourceTree.View
{
    /// <summary>
    /// Interaction logic for MainToolbar.xaml
    /// </summary>
    public partial class MainToolbar : UserControl
    {
        public MainToolbar()
        {
            this.InitializeComponent();
        }
    }
}
