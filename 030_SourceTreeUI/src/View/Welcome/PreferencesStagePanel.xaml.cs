/*
 * Code-behind for the preferences wizard stage panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace SourceTree.UI.View.Welcome
{
	public partial class PreferencesStagePanel : UserControl
	{
		public PreferencesStagePanel()
		{
			this.InitializeComponent();
		}
	}
}
