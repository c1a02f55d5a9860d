using System.Windows.Controls;


namespace SourceTree.View.UrlActions
{
    /// <summary>
    /// Interaction logic for UrlActionClonePanel.xaml
    /// </summary>
    public partial class UrlActionClonePanel : UserControl
    {

        /// <summary>
        /// Pure view; all clone behaviour lives in the bound view model.
        /// </summary>
        public UrlActionClonePanel()
        {
            InitializeComponent();
        }
    }
}
