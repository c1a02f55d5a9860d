/*
 * Code-behind that only loads this panel's XAML.
 */
using System.Windows.Controls;

namespace SourceTree.UI.View.Welcome
{
	public partial class AcceptEulaStagePanel : UserControl
	{
		public AcceptEulaStagePanel()
		{
			InitializeComponent();
		}
	}
}
