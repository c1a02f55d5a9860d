// Stand-in for MultiSelectTreeView, which is not served: a tree view in which a click selects one
// item and a Ctrl+click adds or removes one, all of them listed in SelectedItems; clearing or
// changing SelectedItems changes what the rows show as selected.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]

namespace System.Windows.Controls
{
    public class MultiSelectTreeView : ItemsControl
    {
        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();

        static MultiSelectTreeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiSelectTreeView), new FrameworkPropertyMetadata(typeof(MultiSelectTreeView)));
        }

        public MultiSelectTreeView()
        {
            _selectedItems.CollectionChanged += (s, e) => SyncSelection(this);
        }

        public IList SelectedItems => _selectedItems;

        protected override DependencyObject GetContainerForItemOverride() => new MultiSelectTreeViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is MultiSelectTreeViewItem;

        internal void Select(MultiSelectTreeViewItem container, bool toggle)
        {
            var item = ItemsControlFromItemContainer(container).ItemContainerGenerator.ItemFromContainer(container);
            if (!toggle) _selectedItems.Clear();
            if (toggle && _selectedItems.Contains(item)) _selectedItems.Remove(item);
            else _selectedItems.Add(item);
        }

        private void SyncSelection(ItemsControl parent)
        {
            foreach (var container in parent.Items.Cast<object>().Select(i => parent.ItemContainerGenerator.ContainerFromItem(i)).OfType<MultiSelectTreeViewItem>())
            {
                container.IsSelected = _selectedItems.Contains(parent.ItemContainerGenerator.ItemFromContainer(container));
                SyncSelection(container);
            }
        }
    }

    public class MultiSelectTreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(MultiSelectTreeViewItem), new PropertyMetadata(false));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded), typeof(bool), typeof(MultiSelectTreeViewItem), new PropertyMetadata(false));

        static MultiSelectTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiSelectTreeViewItem), new FrameworkPropertyMetadata(typeof(MultiSelectTreeViewItem)));
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new MultiSelectTreeViewItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is MultiSelectTreeViewItem;

        /// <summary>
        /// Only Ctrl changes a click here, so Shift+click replaces the selection like a plain
        /// click. The real control uses Shift+click to select a range.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The innermost row clicked takes the selection; its parents see the event already handled.
            ParentTree?.Select(this, Keyboard.Modifiers.HasFlag(ModifierKeys.Control));
            BringIntoView();
            e.Handled = true;
        }

        private MultiSelectTreeView ParentTree
        {
            get
            {
                ItemsControl parent = ItemsControlFromItemContainer(this);
                while (parent is MultiSelectTreeViewItem item) parent = ItemsControlFromItemContainer(item);
                return parent as MultiSelectTreeView;
            }
        }
    }
}
