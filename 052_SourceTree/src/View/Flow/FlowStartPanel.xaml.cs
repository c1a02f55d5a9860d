using System.Windows.Controls;

namespace SourceTree.View.Flow
{
    /// <summary>
    /// Interaction logic for FlowStartPanel.xaml
    /// </summary>
    public partial class FlowStartPanel : UserControl
    {
        public FlowStartPanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
