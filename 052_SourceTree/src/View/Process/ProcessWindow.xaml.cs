/*
 * Window code-behind that only loads its content from XAML.
 */
using SourceTree.Controls;

namespace SourceTree.View.Process
{
    public partial class ProcessWindow : STWindow
    {
        public ProcessWindow()
        {
            InitializeComponent();
        }
    }
}
