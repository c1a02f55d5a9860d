namespace SourceTree.View.Preferences
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PreferencesDiff.xaml
    /// </summary>
    public partial class PreferencesDiff : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the diff settings come from bindings.
        /// </summary>
        public PreferencesDiff()
        {
            this.InitializeComponent();
        }
    }
}
