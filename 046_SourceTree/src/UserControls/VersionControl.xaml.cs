using System.Windows;
using System.Windows.Controls;

namespace SourceTree.UserControls
{
    /// <summary>
    /// Interaction logic for VersionControl.xaml
    /// </summary>
    public partial class VersionControl : UserControl
    {
        /// <summary>
        /// Holds no content of its own; the XAML declares an empty control.
        /// </summary>
        public VersionControl()
        {
            InitializeComponent();
        }
    }
}
