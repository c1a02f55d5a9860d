/*
 * A FastTree item presenter that only swaps in STTreeItemPresenterAutomationPeer, so automation
 * reads its text and expanded state from the help text.
 */
namespace SourceTree.View.Controls
{
    using System.Windows.Automation.Peers;
    using Atlassian.FastTree;
    using SourceTree.View.Controls.Automation;

    public class STTreeItemPresenter : TreeItemPresenter
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new STTreeItemPresenterAutomationPeer(this);
        }
    }
}
