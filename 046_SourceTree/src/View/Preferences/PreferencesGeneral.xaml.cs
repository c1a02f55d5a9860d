/*
 * Code-behind for the general preferences page, which only loads its XAML layout.
 */
namespace SourceTree.View.Preferences
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PreferencesGeneral.xaml
    /// </summary>
    public partial class PreferencesGeneral : UserControl
    {
        public PreferencesGeneral()
        {
            this.InitializeComponent();
        }
    }
}
