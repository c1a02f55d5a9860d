namespace SourceTree.View
{
	/// <summary>
	/// Interaction logic for DownloadWindow.xaml
	/// </summary>
	public partial class DownloadWindow
	{
		/// <summary>
		/// Has no logic of its own; only loads its XAML.
		/// </summary>
		public DownloadWindow()
		{
			this.InitializeComponent();
		}
	}
}
