/*
 * Supplies automation children for STDragableTabControl with the same merge as the fixed tab
 * control peer: base children first, then peers found in the visual tree that the base list lacks.
 */
namespace SourceTree.View.Controls.Automation
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Media;

    public class STDragableTabControlAutomationPeer : UIElementAutomationPeer
    {
        public STDragableTabControlAutomationPeer(STDragableTabControl owner) : base(owner)
        {
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var list = base.GetChildrenCore();
            // Contains keeps a peer already reported by the base from being listed twice.
            foreach (AutomationPeer peer in GetChildPeers(this.Owner))
            {
                if (!list.Contains(peer))
                {
                    list.Add(peer);
                }
            }
            return list;
        }

        /// <summary>
        /// Stops descending at the first element on a branch that has a peer, and recurses through
        /// peerless UIElements; non-UIElement visuals end the branch.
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
