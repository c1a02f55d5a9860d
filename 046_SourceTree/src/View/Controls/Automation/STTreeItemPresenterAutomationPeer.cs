/*
 * Exposes a tree item presenter to UI Automation with no control patterns, packing its text and
 * expanded state into the help text.
 */
namespace SourceTree.View.Controls.Automation
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;

    internal class STTreeItemPresenterAutomationPeer : FrameworkElementAutomationPeer
    {
        public STTreeItemPresenterAutomationPeer(FrameworkElement owner)
                : base(owner)
        {
        }

        /// <summary>
        /// Returning null for every pattern means clients cannot invoke, expand or select through
        /// this peer.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            return null;
        }

        protected override string GetHelpTextCore()
        {
            STTreeItemPresenter presenter = this.Owner as STTreeItemPresenter;
            if (null == presenter) return String.Empty;
            // Example: an expanded item with Text "src" gives "Item=src~IsExpanded=True"; an owner
            // that is not an STTreeItemPresenter gives an empty string.
            return String.Format("Item={0}~IsExpanded={1}", presenter.Text, presenter.IsExpanded);
        }
    }
}
