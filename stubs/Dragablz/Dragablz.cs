// Stand-in for Dragablz, which is not served: a tab control whose headers can be dragged into
// another order (GetOrderedHeaders gives them in the order shown), closed through CloseItemCommand
// after the ClosingItemCallback has had the chance to cancel, and selected by a click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Dragablz
{
    public delegate void ItemActionCallback(ItemActionCallbackArgs<TabablzControl> args);

    public class ItemActionCallbackArgs<TOwner> where TOwner : FrameworkElement
    {
        public ItemActionCallbackArgs(TOwner owner, DragablzItem dragablzItem)
        {
            Owner = owner;
            DragablzItem = dragablzItem;
        }

        public TOwner Owner { get; }
        public DragablzItem DragablzItem { get; }
        public bool IsCancelled { get; private set; }
        public void Cancel() => IsCancelled = true;
    }

    public class DragablzItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(DragablzItem), new PropertyMetadata(false));

        static DragablzItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragablzItem), new FrameworkPropertyMetadata(typeof(DragablzItem)));
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>Place in the header strip; dragging a header swaps it with its neighbours.</summary>
        internal int Order { get; set; }

        private HeaderPanel Panel => VisualParentOf<HeaderPanel>(this);

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var owner = VisualParentOf<TabablzControl>(this);
            if (owner != null) owner.SelectedItem = DataContext;
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed && Panel != null) Panel.MoveTowards(this, e.GetPosition(Panel).X);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) => ReleaseMouseCapture();

        internal static T VisualParentOf<T>(DependencyObject element) where T : DependencyObject
        {
            for (var parent = System.Windows.Media.VisualTreeHelper.GetParent(element); parent != null; parent = System.Windows.Media.VisualTreeHelper.GetParent(parent))
                if (parent is T found) return found;
            return null;
        }
    }

    /// <summary>Lays the headers out left to right in their Order.</summary>
    internal class HeaderPanel : Panel
    {
        private IEnumerable<DragablzItem> Ordered => InternalChildren.OfType<DragablzItem>().OrderBy(i => i.Order);

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0, height = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                width += child.DesiredSize.Width;
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0;
            foreach (var child in Ordered)
            {
                child.Arrange(new Rect(x, 0, child.DesiredSize.Width, finalSize.Height));
                x += child.DesiredSize.Width;
            }
            return finalSize;
        }

        internal void MoveTowards(DragablzItem item, double x)
        {
            var ordered = Ordered.ToList();
            int index = ordered.IndexOf(item);
            double left = ordered.Take(index).Sum(i => i.DesiredSize.Width);
            DragablzItem swap = null;
            if (index > 0 && x < left - ordered[index - 1].DesiredSize.Width / 2) swap = ordered[index - 1];
            else if (index < ordered.Count - 1 && x > left + item.DesiredSize.Width + ordered[index + 1].DesiredSize.Width / 2) swap = ordered[index + 1];
            if (swap == null) return;
            (item.Order, swap.Order) = (swap.Order, item.Order);
            InvalidateArrange();
        }
    }

    public class DragablzItemsControl : ItemsControl
    {
        public DragablzItemsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(HeaderPanel)));
        }

        internal IEnumerable<DragablzItem> Containers =>
            Items.Cast<object>().Select(i => ItemContainerGenerator.ContainerFromItem(i)).OfType<DragablzItem>();

        protected override DependencyObject GetContainerForItemOverride() => new DragablzItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DragablzItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // A new header goes to the end of the strip.
            var header = (DragablzItem)element;
            header.Order = Containers.Where(c => c != header).Select(c => c.Order).DefaultIfEmpty(-1).Max() + 1;
            header.IsSelected = TemplatedParent is TabablzControl owner && Equals(owner.SelectedItem, item);
        }
    }

    public class TabablzControl : TabControl
    {
        public static readonly RoutedCommand CloseItemCommand = new RoutedUICommand("Close", "Close", typeof(TabablzControl));

        public static readonly DependencyProperty ClosingItemCallbackProperty = DependencyProperty.Register(
            nameof(ClosingItemCallback), typeof(ItemActionCallback), typeof(TabablzControl));

        static TabablzControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TabablzControl), new FrameworkPropertyMetadata(typeof(TabablzControl)));
        }

        public TabablzControl()
        {
            CommandBindings.Add(new CommandBinding(CloseItemCommand, CloseItemExecuted, (s, e) => e.CanExecute = true));
        }

        public ItemActionCallback ClosingItemCallback
        {
            get => (ItemActionCallback)GetValue(ClosingItemCallbackProperty);
            set => SetValue(ClosingItemCallbackProperty, value);
        }

        private DragablzItemsControl Headers => GetTemplateChild("PART_HeaderItemsControl") as DragablzItemsControl;

        /// <summary>The tab headers in the order they are shown, which dragging may have changed.</summary>
        public IEnumerable<DragablzItem> GetOrderedHeaders() =>
            Headers?.Containers.OrderBy(h => h.Order).ToList() ?? Enumerable.Empty<DragablzItem>();

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            foreach (var header in Headers?.Containers ?? Enumerable.Empty<DragablzItem>())
                header.IsSelected = Equals(header.DataContext, SelectedItem);
        }

        private void CloseItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var header = e.Parameter as DragablzItem ?? e.OriginalSource as DragablzItem
                ?? (e.OriginalSource is System.Windows.Media.Visual source ? DragablzItem.VisualParentOf<DragablzItem>(source) : null);
            if (header == null) return;
            var args = new ItemActionCallbackArgs<TabablzControl>(this, header);
            ClosingItemCallback?.Invoke(args);
            if (args.IsCancelled) return;
            var item = Headers?.ItemContainerGenerator.ItemFromContainer(header) ?? header.DataContext;
            if (ItemsSource == null) Items.Remove(item);
            else if (ItemsSource is IList list && !list.IsFixedSize && !list.IsReadOnly) list.Remove(item);
            e.Handled = true;
        }
    }
}
