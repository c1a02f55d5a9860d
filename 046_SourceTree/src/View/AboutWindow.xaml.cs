/*
 * Multiplies the window's XAML-set width and height by its ScaleFactor once loaded, so the dialog
 * grows with display scaling.
 */
using System.Windows;
using SourceTree.Utils;

namespace SourceTree.View
{
	/// <summary>
	/// Interaction logic for AboutWindow.xaml
	/// </summary>
	public partial class AboutWindow
	{
		public AboutWindow()
		{
			this.InitializeComponent();

			this.Loaded += AboutWindow_Loaded;
		}

		private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
		{ 
			this.Width = this.Width * this.ScaleFactor;
			this.Height = this.Height * this.ScaleFactor;
		}
	}
}
