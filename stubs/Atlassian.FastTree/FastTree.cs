// Stand-in for Atlassian.FastTree, which is not served: a tree shown as a flat, virtualizing list.
// VirtualizingTreeView shows RootItems and, below each expanded item, its Children, one TreeNode
// per row (TreeNode.Item is the shown item); an item's IsExpanded property, where it has one, holds
// whether it is expanded, and its IsSelected property whether its row is selected. TreeItemPresenter draws a row: indent, expander and the item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Atlassian.FastTree
{
    public class TreeNode : INotifyPropertyChanged
    {
        private readonly VirtualizingTreeView _tree;
        private readonly PropertyInfo _isExpandedProperty;
        private INotifyCollectionChanged _children;
        private bool _isExpanded;
        private int _level;

        internal TreeNode(VirtualizingTreeView tree, object item)
        {
            _tree = tree;
            Item = item;
            _isExpandedProperty = item?.GetType().GetProperty("IsExpanded", typeof(bool));
            if (_isExpandedProperty?.CanWrite != true) _isExpandedProperty = null;
            if (item is INotifyPropertyChanged observable) observable.PropertyChanged += ItemPropertyChanged;
            WatchChildren();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Item { get; }

        public int Level
        {
            get => _level;
            internal set { if (_level != value) { _level = value; Raise(nameof(Level)); } }
        }

        public bool HasChildren => ChildItems.Cast<object>().Any();

        public bool IsExpanded
        {
            get => _isExpandedProperty != null ? (bool)_isExpandedProperty.GetValue(Item) : _isExpanded;
            set
            {
                if (value == IsExpanded || (value && !HasChildren)) return;
                if (_isExpandedProperty != null) _isExpandedProperty.SetValue(Item, value);
                else { _isExpanded = value; Raise(nameof(IsExpanded)); _tree.Refresh(); }
            }
        }

        internal IEnumerable ChildItems => Item?.GetType().GetProperty("Children")?.GetValue(Item) as IEnumerable ?? Array.Empty<object>();

        internal void SetItemSelected(bool value)
        {
            if (Item?.GetType().GetProperty("IsSelected", typeof(bool)) is { CanWrite: true } property) property.SetValue(Item, value);
        }

        internal void Detach()
        {
            if (Item is INotifyPropertyChanged observable) observable.PropertyChanged -= ItemPropertyChanged;
            if (_children != null) _children.CollectionChanged -= ChildrenChanged;
        }

        private void WatchChildren()
        {
            if (_children != null) _children.CollectionChanged -= ChildrenChanged;
            _children = ChildItems as INotifyCollectionChanged;
            if (_children != null) _children.CollectionChanged += ChildrenChanged;
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Children") WatchChildren();
            else if (e.PropertyName != "IsExpanded") return;
            Raise(e.PropertyName == "Children" ? nameof(HasChildren) : nameof(IsExpanded));
            _tree.Refresh();
        }

        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Raise(nameof(HasChildren));
            _tree.Refresh();
        }

        private void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public class VirtualizingTreeView : ListBox
    {
        public static readonly DependencyProperty RootItemsProperty = DependencyProperty.Register(
            nameof(RootItems), typeof(IEnumerable), typeof(VirtualizingTreeView), new PropertyMetadata(null, OnRootItemsChanged));

        private readonly ObservableCollection<TreeNode> _rows = new ObservableCollection<TreeNode>();
        private readonly Dictionary<object, TreeNode> _nodes = new Dictionary<object, TreeNode>(ReferenceEqualityComparer.Instance);

        public VirtualizingTreeView()
        {
            SelectionMode = SelectionMode.Extended;
            ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(TreeItemPresenter)) };
            ItemsSource = _rows;
        }

        public IEnumerable RootItems
        {
            get => (IEnumerable)GetValue(RootItemsProperty);
            set => SetValue(RootItemsProperty, value);
        }

        private static void OnRootItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (VirtualizingTreeView)d;
            if (e.OldValue is INotifyCollectionChanged oldRoots) oldRoots.CollectionChanged -= tree.RootsChanged;
            if (e.NewValue is INotifyCollectionChanged newRoots) newRoots.CollectionChanged += tree.RootsChanged;
            tree.Refresh();
        }

        private void RootsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        /// <summary>
        /// Lays the rows out again; only the changed stretch of rows is replaced, so the rows before and
        /// after it keep their containers and selection.
        /// </summary>
        internal void Refresh()
        {
            var rows = new List<TreeNode>();
            void Add(IEnumerable items, int level)
            {
                foreach (var item in items)
                {
                    if (!_nodes.TryGetValue(item, out var node)) _nodes[item] = node = new TreeNode(this, item);
                    node.Level = level;
                    rows.Add(node);
                    if (node.IsExpanded) Add(node.ChildItems, level + 1);
                }
            }
            Add(RootItems ?? Array.Empty<object>(), 0);
            int start = 0;
            while (start < rows.Count && start < _rows.Count && rows[start] == _rows[start]) start++;
            int end = 0;
            while (end < rows.Count - start && end < _rows.Count - start && rows[rows.Count - 1 - end] == _rows[_rows.Count - 1 - end]) end++;
            for (int i = _rows.Count - end - 1; i >= start; i--) _rows.RemoveAt(i);
            for (int i = start; i < rows.Count - end; i++) _rows.Insert(i, rows[i]);
            var shown = new HashSet<TreeNode>(rows);
            foreach (var gone in _nodes.Where(n => !shown.Contains(n.Value)).ToList())
            {
                gone.Value.Detach();
                _nodes.Remove(gone.Key);
            }
        }

        /// <summary>Selecting a row selects its item, where the item has an IsSelected property.</summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            foreach (var node in e.RemovedItems.OfType<TreeNode>()) node.SetItemSelected(false);
            foreach (var node in e.AddedItems.OfType<TreeNode>()) node.SetItemSelected(true);
            base.OnSelectionChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SelectedItem is TreeNode node && (e.Key == Key.Right || e.Key == Key.Left) && node.HasChildren)
            {
                node.IsExpanded = e.Key == Key.Right;
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }

    public class TreeItemPresenter : ContentControl
    {
        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register(
            nameof(IsExpandable), typeof(bool), typeof(TreeItemPresenter), new PropertyMetadata(false, (d, e) => ((TreeItemPresenter)d).UpdateExpander()));

        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded), typeof(bool), typeof(TreeItemPresenter), new PropertyMetadata(false, (d, e) => ((TreeItemPresenter)d).UpdateExpander()));

        private const double IndentPerLevel = 16;
        private TreeNode _node;
        private TextBlock _expander;

        static TreeItemPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeItemPresenter), new FrameworkPropertyMetadata(typeof(TreeItemPresenter)));
        }

        public TreeItemPresenter()
        {
            DataContextChanged += (s, e) => Attach(e.NewValue as TreeNode);
        }

        public bool IsExpandable
        {
            get => (bool)GetValue(IsExpandableProperty);
            set => SetValue(IsExpandableProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>The shown item as text.</summary>
        public string Text => _node?.Item?.ToString() ?? string.Empty;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_expander != null) _expander.MouseLeftButtonDown -= ExpanderClicked;
            _expander = GetTemplateChild("PART_Expander") as TextBlock;
            if (_expander != null) _expander.MouseLeftButtonDown += ExpanderClicked;
            UpdateExpander();
        }

        private void ExpanderClicked(object sender, MouseButtonEventArgs e)
        {
            if (_node == null || !_node.HasChildren) return;
            _node.IsExpanded = !_node.IsExpanded;
            e.Handled = true;
        }

        private void Attach(TreeNode node)
        {
            if (_node != null) _node.PropertyChanged -= NodeChanged;
            _node = node;
            if (_node != null) _node.PropertyChanged += NodeChanged;
            Content = _node?.Item;
            NodeChanged(null, null);
        }

        private void NodeChanged(object sender, PropertyChangedEventArgs e)
        {
            IsExpandable = _node?.HasChildren == true;
            IsExpanded = _node?.IsExpanded == true;
            Padding = new Thickness((_node?.Level ?? 0) * IndentPerLevel, 0, 0, 0);
        }

        private void UpdateExpander()
        {
            if (_expander != null) _expander.Text = !IsExpandable ? "" : IsExpanded ? "\u25BE" : "\u25B8";
        }
    }
}
