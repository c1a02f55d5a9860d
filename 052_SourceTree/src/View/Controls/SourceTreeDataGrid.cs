using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace SourceTree.View.Controls
{
    /// <summary>
    /// The file lists' grid; it exposes its rows to automation through light item peers, so large
    /// lists stay fast.
    /// </summary>
    public class SourceTreeDataGrid : DataGrid
    {
        protected override AutomationPeer OnCreateAutomationPeer() => new SourceTreeDataGridCustomAutomationPeer(this);
    }

    /// <summary>
    /// A list that keeps its selected item in view.
    /// </summary>
    public class ListViewWithAutoScroll : ListView
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
                ScrollIntoView(SelectedItem);
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new SourceTreeListViewCustomAutomationPeer(this);
    }

    /// <summary>
    /// A drop-down of file list layouts; SelectedFileListChanged tells when the user picks another.
    /// </summary>
    public class FileListComboBox : ComboBox
    {
        public event System.EventHandler<System.EventArgs> SelectedFileListChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null)
                SelectedFileListChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// The automation peer of one list item: named after the item's text.
    /// </summary>
    public class CustomDummyItemAutomationPeer : ItemAutomationPeer
    {
        public CustomDummyItemAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer)
            : base(item, itemsControlAutomationPeer)
        {
        }

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;

        protected override string GetClassNameCore() => "ListItem";

        protected override string GetNameCore() => Item?.ToString() ?? string.Empty;
    }
}
