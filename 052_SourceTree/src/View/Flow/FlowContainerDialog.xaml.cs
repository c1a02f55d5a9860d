using System.Windows.Controls;

namespace SourceTree.View.Flow
{
    /// <summary>
    /// Interaction logic for FlowContainerDialog.xaml
    /// </summary>
    public partial class FlowContainerDialog : UserControl
    {
        public FlowContainerDialog()
        {
            // Builds the controls declared in the matching XAML; named elements exist afterwards.
            InitializeComponent();
        }
    }
}
