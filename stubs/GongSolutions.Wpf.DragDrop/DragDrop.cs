// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), which is not served: the attached
// properties DragDrop.IsDragSource, IsDropTarget and DropHandler drag the selected items of an
// ItemsControl and hand each drag event over a drop target to its IDropTarget as an IDropInfo;
// the handler sets the effect and the adorner that marks where the items would go.
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo);
        void DragOver(IDropInfo dropInfo);
        void DragLeave(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        IEnumerable SourceCollection { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        IEnumerable TargetCollection { get; }
        DragDropEffects Effects { get; set; }
        Type DropTargetAdorner { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    internal class DragInfo : IDragInfo
    {
        public IEnumerable SourceCollection { get; set; }
        public object Data { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public IDragInfo DragInfo { get; set; }
        public IEnumerable TargetCollection { get; set; }
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
        /// <summary>Where in the target the items would go, in the target's coordinates.</summary>
        public double InsertY { get; set; }
    }

    /// <summary>Draws a line across the drop target where the dragged items would be inserted.</summary>
    internal class DropTargetInsertionAdorner : Adorner
    {
        private readonly double _y;

        public DropTargetInsertionAdorner(UIElement adornedElement, double y) : base(adornedElement)
        {
            _y = y;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext) =>
            drawingContext.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, _y), new Point(AdornedElement.RenderSize.Width, _y));
    }

    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static DragInfo _dragInfo;
        private static Point _dragStart;
        private static Adorner _adorner;
        private static bool _pressedInSelection;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= SourceMouseDown;
            element.PreviewMouseMove -= SourceMouseMove;
            element.PreviewMouseLeftButtonUp -= SourceMouseUp;
            if (!(bool)e.NewValue) return;
            element.PreviewMouseLeftButtonDown += SourceMouseDown;
            element.PreviewMouseMove += SourceMouseMove;
            element.PreviewMouseLeftButtonUp += SourceMouseUp;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragEnter -= TargetDragEnter;
            element.PreviewDragOver -= TargetDragOver;
            element.PreviewDragLeave -= TargetDragLeave;
            element.PreviewDrop -= TargetDrop;
            if (!(bool)e.NewValue) return;
            element.PreviewDragEnter += TargetDragEnter;
            element.PreviewDragOver += TargetDragOver;
            element.PreviewDragLeave += TargetDragLeave;
            element.PreviewDrop += TargetDrop;
        }

        private static void SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only from an item, not from scroll bars or empty space.
            _dragInfo = null;
            if (!(sender is ItemsControl items) || !(ItemsControl.ContainerFromElement(items, (DependencyObject)e.OriginalSource) is FrameworkElement container)) return;
            _dragStart = e.GetPosition(items);
            _dragInfo = new DragInfo { SourceCollection = items.ItemsSource ?? items.Items, Data = items.ItemContainerGenerator.ItemFromContainer(container) };
            // A press on one of several selected items keeps the selection, so that all of them can be dragged;
            // releasing without a drag then selects that item alone.
            _pressedInSelection = Selector.GetIsSelected(container) && SelectedItems(items).Count > 1 && Keyboard.Modifiers == ModifierKeys.None;
            if (_pressedInSelection) e.Handled = true;
        }

        private static void SourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_pressedInSelection && _dragInfo != null && sender is Selector selector) selector.SelectedItem = _dragInfo.Data;
            _pressedInSelection = false;
            _dragInfo = null;
        }

        private static System.Collections.Generic.List<object> SelectedItems(ItemsControl items) =>
            items is MultiSelector multi ? multi.SelectedItems.Cast<object>().ToList()
            : items is ListBox list ? list.SelectedItems.Cast<object>().ToList()
            : items is Selector single && single.SelectedItem != null ? new() { single.SelectedItem } : new();

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            var items = (ItemsControl)sender;
            if (_dragInfo == null || e.LeftButton != MouseButtonState.Pressed) return;
            var moved = e.GetPosition(items) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var selected = SelectedItems(items);
            // A drag from an unselected item carries that item alone; several items go as a list of their common type.
            if (selected.Count > 1 && selected.Contains(_dragInfo.Data)) _dragInfo.Data = TypedList(selected);
            var info = _dragInfo;
            try
            {
                System.Windows.DragDrop.DoDragDrop(items, new DataObject(DataFormat, info.Data), DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                _dragInfo = null;
                _pressedInSelection = false;
            }
        }

        private static IList TypedList(System.Collections.Generic.List<object> items)
        {
            var type = items[0].GetType();
            while (!items.All(type.IsInstanceOfType)) type = type.BaseType;
            var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));
            items.ForEach(i => list.Add(i));
            return list;
        }

        private static DropInfo Handle(object sender, DragEventArgs e, Action<IDropTarget, IDropInfo> call)
        {
            var element = (UIElement)sender;
            var ownDrag = e.Data.GetDataPresent(DataFormat);
            var dropInfo = new DropInfo
            {
                Data = ownDrag ? e.Data.GetData(DataFormat) : e.Data,
                DragInfo = ownDrag ? _dragInfo : null,
                TargetCollection = sender is ItemsControl items ? items.ItemsSource ?? items.Items : null,
                Effects = DragDropEffects.None,
            };
            if (sender is ItemsControl target && ItemsControl.ContainerFromElement(target, (DependencyObject)e.OriginalSource) is FrameworkElement container)
            {
                var top = container.TranslatePoint(new Point(), target).Y;
                dropInfo.InsertY = e.GetPosition(container).Y < container.ActualHeight / 2 ? top : top + container.ActualHeight;
            }
            var handler = GetDropHandler(element);
            // Without a DropHandler no handler is called and the effect stays None, so the drop is
            // refused. gong-wpf-dragdrop instead falls back to its default drop handler, which
            // moves or copies the items between the collections.
            if (handler != null) call(handler, dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
            return dropInfo;
        }

        private static void TargetDragEnter(object sender, DragEventArgs e) =>
            ShowAdorner(sender, Handle(sender, e, (h, i) => { h.DragEnter(i); h.DragOver(i); }));

        private static void TargetDragOver(object sender, DragEventArgs e) => ShowAdorner(sender, Handle(sender, e, (h, i) => h.DragOver(i)));

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            Handle(sender, e, (h, i) => h.DragLeave(i));
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            Handle(sender, e, (h, i) => h.Drop(i));
        }

        private static void ShowAdorner(object sender, DropInfo dropInfo)
        {
            RemoveAdorner();
            var layer = AdornerLayer.GetAdornerLayer((Visual)sender);
            // Only the insertion adorner is drawn here, and any other DropTargetAdorner type shows
            // nothing. gong-wpf-dragdrop creates an instance of whatever adorner type the handler
            // sets.
            if (layer == null || dropInfo.Effects == DragDropEffects.None || dropInfo.DropTargetAdorner != typeof(DropTargetInsertionAdorner)) return;
            _adorner = new DropTargetInsertionAdorner((UIElement)sender, dropInfo.InsertY);
            layer.Add(_adorner);
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null) return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }
    }
}
