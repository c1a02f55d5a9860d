/*
 * Builds the UI Automation child list for a TabControl by merging the base peer's children with
 * peers found by walking the owner's visual tree. Elements that the base list leaves out still
 * reach automation clients this way. GetChildrenCore calls GetChildPeers once per request and
 * drops any peer the base list already holds.
 */
namespace SourceTree.View.Controls.Automation
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class FixedTabControlAutomationPeer : UIElementAutomationPeer
    {
        public FixedTabControlAutomationPeer(TabControl owner) : base(owner)
        {
        }

        /// <summary>
        /// Appends visual-tree peers after the base children, skipping any peer already listed.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Base children come first, and visual-tree peers are appended after them in tree
            // order.
            var list = base.GetChildrenCore();
            foreach (var childPeer in GetChildPeers(this.Owner))
            {
                if (!list.Contains(childPeer))
                {
                    list.Add(childPeer);
                }
            }

            return list;
        }

        /// <summary>
        /// Depth-first walk: on each branch the first descendant that yields a peer is added and
        /// its subtree is not entered, because that peer reports its own children. Elements without
        /// a peer are looked through to their children, while visuals that are not UIElements are
        /// skipped along with their subtrees.
        /// </summary>
        private List<AutomationPeer> GetChildPeers(UIElement element)
        {
            var list = new List<AutomationPeer>();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                if (VisualTreeHelper.GetChild(element, i) is UIElement childElement)
                {
                    AutomationPeer childPeer = UIElementAutomationPeer.CreatePeerForElement(childElement);
                    if (childPeer != null)
                    {
                        list.Add(childPeer);
                    }
                    else
                    {
                        list.AddRange(GetChildPeers(childElement));
                    }
                }
            }

            return list;
        }
    }
}
