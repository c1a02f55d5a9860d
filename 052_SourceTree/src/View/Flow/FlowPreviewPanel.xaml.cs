using System.Windows.Controls;

namespace SourceTree.View.Flow
{
    /// <summary>
    /// Interaction logic for FlowPreviewPanel.xaml
    /// </summary>
    public partial class FlowPreviewPanel : UserControl
    {
        public FlowPreviewPanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
