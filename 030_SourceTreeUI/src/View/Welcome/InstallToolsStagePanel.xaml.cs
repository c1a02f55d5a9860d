/*
 * Code-behind for the install-tools wizard stage panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace SourceTree.UI.View.Welcome
{
	public partial class InstallToolsStagePanel : UserControl
	{
		public InstallToolsStagePanel()
		{
			this.InitializeComponent();
		}
	}
}
