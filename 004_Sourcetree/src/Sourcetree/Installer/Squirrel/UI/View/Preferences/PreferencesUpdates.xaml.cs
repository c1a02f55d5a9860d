/*
 * Code-behind for the update preferences panel, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Sourcetree.Installer.Squirrel.UI.View.Preferences
{
    /// <summary>
    /// Interaction logic for PreferencesUpdates.xaml
    /// </summary>
    public partial class PreferencesUpdates : UserControl
    {
        public PreferencesUpdates()
        {
            InitializeComponent();
        }
    }
}
