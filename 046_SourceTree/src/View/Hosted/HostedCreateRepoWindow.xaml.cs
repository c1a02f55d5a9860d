/*
 * Code-behind for a window whose content is built from its XAML by InitializeComponent.
 */
namespace SourceTree.View.Hosted
{
    using SourceTree.Controls;

    public partial class HostedCreateRepoWindow : STWindow
    {
        public HostedCreateRepoWindow()
        {
            this.InitializeComponent();
        }
    }
}
