using System.Windows;

namespace SourceTree.View
{
	/// <summary>
	/// Interaction logic for CheckForUpdatesWindow.xaml
	/// </summary>
	public partial class CheckForUpdatesWindow : Window
	{
		/// <summary>
		/// Has no logic of its own; only loads its XAML.
		/// </summary>
		public CheckForUpdatesWindow()
		{
			this.InitializeComponent();
		}
	}
}
