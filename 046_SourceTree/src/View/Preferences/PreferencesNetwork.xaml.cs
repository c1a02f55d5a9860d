/*
 * Code-behind for the network preferences page, which only loads its XAML layout.
 */
namespace SourceTree.View.Preferences
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PreferencesNetwork.xaml
    /// </summary>
    public partial class PreferencesNetwork : UserControl
    {
        public PreferencesNetwork()
        {
            this.InitializeComponent();
        }
    }
}
