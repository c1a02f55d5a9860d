/*
 * Code-behind for the clone stage panel. Its constructor only builds the XAML-defined content and
 * adds no other logic.
 */
using System.Windows.Controls;

namespace SourceTree.UI.View.Welcome
{
    /// <summary>
    /// Interaction logic for CloneRepositoryStagePanel.xaml
    /// </summary>
    public partial class CloneRepositoryStagePanel : UserControl
    {
        public CloneRepositoryStagePanel()
        {
            InitializeComponent();
        }
    }
}
