/*
 * Two automation peers for items controls report fixed names to UI Automation, and both wrap every
 * item in a CustomDummyItemAutomationPeer built from the item and the owning peer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SourceTree.View.Controls
{
   public class SourceTreeDataGridCustomAutomationPeer : ItemsControlAutomationPeer
   {
      public SourceTreeDataGridCustomAutomationPeer(ItemsControl owner)
          : base(owner)
      {
      }

      protected override string GetNameCore()
      {
         // The name is a constant, so each instance of this control reports the same automation
         // name whatever it holds.
         return "SourceTreeDataGrid";
      }

      protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
      {
         return new CustomDummyItemAutomationPeer(item, this);
      }
   }

   public class SourceTreeListViewCustomAutomationPeer : ItemsControlAutomationPeer
   {
      public SourceTreeListViewCustomAutomationPeer(ItemsControl owner)
          : base(owner)
      {
      }
      
      protected override string GetNameCore()
      {
         // A constant like the data grid's name, so instances cannot be told apart by name.
         return "SourceTreeListView";
      }

      protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
      {
         return new CustomDummyItemAutomationPeer(item, this);
      }
   }
}
