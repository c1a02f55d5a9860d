using System.Windows.Controls;

namespace SourceTree.View.Flow
{
    /// <summary>
    /// Interaction logic for FlowInitPanel.xaml
    /// </summary>
    public partial class FlowInitPanel : UserControl
    {
        public FlowInitPanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
