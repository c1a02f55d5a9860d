/*
 * Window deriving from STWindow whose constructor only loads its XAML-defined layout.
 */
using SourceTree.Controls;

namespace SourceTree.View.Bookmarks
{
    public partial class AddToBookmarksWindow : STWindow
    {
        public AddToBookmarksWindow()
        {
            InitializeComponent();
        }
    }
}
