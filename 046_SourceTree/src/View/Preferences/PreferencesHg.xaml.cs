namespace SourceTree.View.Preferences
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PreferencesHg.xaml
    /// </summary>
    public partial class PreferencesHg : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; Mercurial settings come from bindings.
        /// </summary>
        public PreferencesHg()
        {
            this.InitializeComponent();
        }
    }
}
