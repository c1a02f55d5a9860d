using System.Windows.Controls;

namespace SourceTree.View.Flow
{
    /// <summary>
    /// Interaction logic for FlowChoosePanel.xaml
    /// </summary>
    public partial class FlowChoosePanel : UserControl
    {
        public FlowChoosePanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
