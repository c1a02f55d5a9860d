using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
	/// <summary>
	/// Interaction logic for AddWorkingCopyPanel.xaml
	/// </summary>
	public partial class AddWorkingCopyPanel : UserControl
	{
		/// <summary>
		/// Loads the XAML-defined panel content.
		/// </summary>
		public AddWorkingCopyPanel()
		{
			InitializeComponent();
		}
	}
}
