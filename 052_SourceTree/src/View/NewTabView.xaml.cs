/*
 * WPF user control code-behind; its constructor builds the XAML-declared visual content.
 */
using System.Windows.Controls;

namespace SourceTree.View
{
    public partial class NewTabView : UserControl
    {
        public NewTabView()
        {
            InitializeComponent();
        }
    }
}
