/*
 * A TabControl whose only change is to give UI Automation a FixedTabControlAutomationPeer, so
 * peers in its visual tree are reported too.
 */
namespace SourceTree.View.Controls
{
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using SourceTree.View.Controls.Automation;

    public class FixedTabControl : TabControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FixedTabControlAutomationPeer(this);
        }
    }
}
