using System.Windows.Controls;

namespace SourceTree.View
{
    /// <summary>
    ///   Interaction logic for UserDetailsView.xaml
    /// </summary>
    public partial class UserDetailsView : UserControl
    {
        /// <summary>
        /// Only loads the markup layout, which is currently an empty grid with nothing to show.
        /// </summary>
        public UserDetailsView()
        {
            InitializeComponent();
        }
    }
}
