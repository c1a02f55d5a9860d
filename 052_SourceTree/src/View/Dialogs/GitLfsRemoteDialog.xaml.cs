using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
	/// <summary>
	/// Interaction logic for GitLfsRemoteDialog.xaml
	/// </summary>
	public partial class GitLfsRemoteDialog : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined dialog content.
		/// </summary>
		public GitLfsRemoteDialog()
		{
			InitializeComponent();
		}
	}
}
