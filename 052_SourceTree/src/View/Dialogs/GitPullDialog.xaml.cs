/*
 * Pull dialog view that loads its XAML and then gives keyboard focus to the remote name combo box.
 */
using System.Windows;
using System.Windows.Controls;
using SourceTree.ViewModel.Dialogs;

namespace SourceTree.View.Dialogs
{
	/// <summary>
	/// Interaction logic for GitPullDialog.xaml
	/// </summary>
	public partial class GitPullDialog : UserControl
	{
		public GitPullDialog()
		{
			this.InitializeComponent();
			this.RemoteNameCombo.Focus();
		}
	}
}
