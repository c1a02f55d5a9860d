using System.Windows.Controls;

namespace SourceTree.View.Flow
{
    /// <summary>
    /// Interaction logic for FlowFinishPanel.xaml
    /// </summary>
    public partial class FlowFinishPanel : UserControl
    {
        public FlowFinishPanel()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
