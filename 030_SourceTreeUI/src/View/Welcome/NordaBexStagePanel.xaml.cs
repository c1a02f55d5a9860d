/*
 * Code-behind whose only job is loading the XAML.
 */
using System.Windows.Controls;

namespace SourceTree.UI.View.Welcome
{
	public partial class NordaBexStagePanel : UserControl
	{
		public NordaBexStagePanel()
		{
			InitializeComponent();
		}
	}
}
