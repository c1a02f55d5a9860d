/*
 * Code-behind for the Git preferences page, which only loads its XAML layout.
 */
namespace SourceTree.View.Preferences
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PreferencesGit.xaml
    /// </summary>
    public partial class PreferencesGit : UserControl
    {
        public PreferencesGit()
        {
            InitializeComponent();
        }
    }
}
