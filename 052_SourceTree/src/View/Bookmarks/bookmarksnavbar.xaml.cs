using System.Windows.Controls;

namespace SourceTree.View.Bookmarks
{
	/// <summary>
	/// Interaction logic for BookmarksNavBar.xaml
	/// </summary>
	public partial class BookmarksNavBar : UserControl
	{
		/// <summary>
		/// Only loads the markup; neither code nor XAML wires handlers to the four buttons.
		/// </summary>
		public BookmarksNavBar()
		{
			InitializeComponent();
		}
	}
}
