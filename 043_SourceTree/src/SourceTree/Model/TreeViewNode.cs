/*
 * Provides the reactive node type for a tree view, with a link to the parent, a collection of
 * children, and state for expansion, selection, editing and errors. Setting Parent also sets Level
 * from the parent's Level. Collapsing a node clears selection in its subtree, and expanding a node
 * expands every ancestor up to the root. Each property setter goes through ReactiveUI's
 * RaiseAndSetIfChanged, so bound views are notified only when a value actually changes. The
 * extension class lazily flattens one tree or a forest breadth-first into a single sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ReactiveUI;

namespace SourceTree.Model
{
    /// <summary>
    /// Base class for all node objects
    /// </summary>
    public class TreeViewNode : ReactiveObject {

         protected TreeViewNode _parent;
         protected bool _isExpanded;
         protected bool _isLeaf;
         protected string _name;
         protected bool _isEditing;
         protected bool _isSelected;
         private bool _hasError;
         private string _errorMessage;
         protected ObservableCollection<TreeViewNode> _children = new ObservableCollection<TreeViewNode>();
         /// <summary>
         /// Kept in step with the parent by the Parent setter, but Level is also publicly settable.
         /// </summary>
         private int _level;
         /// <summary>
         /// Starts as true, so every node can be selected until a caller or subclass turns this
         /// off.
         /// </summary>
         protected bool _canSelect = true;

        /// <summary>
        /// Gets or sets the parent node
        /// </summary>
        [XmlIgnore]
        public TreeViewNode Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // Level is taken from the new parent at the moment of assignment. Under a parent
                // at Level 1 this node becomes Level 2, and with no parent it becomes 0. This
                // node's existing children are not renumbered here.
                this.RaiseAndSetIfChanged(ref _parent, value);
                if (_parent != null)
                {
                    Level = _parent.Level + 1;
                }
                else
                {
                    Level = 0;
                }

            }
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public int Level
        {
            get
            {
                return _level;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _level, value);
            }
        }
        
        /// <summary>
        /// Denotes items that appear in the existing HierarchicalDataTemplate
        /// </summary>
        public bool IsTopLevel
        {
            get
            {
                // True whenever Level is 0, which is the value the Parent setter assigns when the
                // parent is null.
                return (Level == 0);
            }
        }

        public virtual bool ShowIcon
        {
            get
            {
                // Root nodes show an icon whether or not they have children. Deeper nodes show one
                // only when they have at least one child.
                return (IsTopLevel || HasChildren);
            }
        }

        public virtual bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Collapsing clears selection on this node and on every descendant before the
                // change is raised, so no hidden node stays selected. Expanding leaves selection
                // alone.
                if (HasChildren && !value)
                {
                    DeselectChildrenRecursive(this);
                }
                
                this.RaiseAndSetIfChanged(ref _isExpanded, value);
                // Expanding recurses upward: each parent's setter expands its own parent in turn,
                // up to the root, so the node becomes visible.
                if (Parent != null && value)
                    Parent.IsExpanded = true;
            }
        }

        public bool IsLeaf
        {
            get
            {
                return _isLeaf;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isLeaf, value);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _name, value);
            }
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <value>The children.</value>
        public ObservableCollection<TreeViewNode> Children
        {
            get
            {
                return _children;
            }
        }

        /// <summary>
        /// Gets whether this node has any children
        /// </summary>
        public virtual bool HasChildren
        {
            // The null check covers a subclass that sets the protected _children field to null.
            get { return (Children != null && Children.Any()); }
        }

        /// <summary>
        /// Gets or sets whether this node is being edited (ie showing edit controls)
        /// </summary>
        [XmlIgnore]
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                // The old value is captured before the set so that FinishEditing runs only on a
                // true-to-false change. Setting false when the node is not editing does nothing.
                var wasEditing = _isEditing;
                this.RaiseAndSetIfChanged(ref _isEditing, value);
                if (!value && wasEditing)
                    FinishEditing();

            }
        }

        /// <summary>
        /// Gets or sets whether the node is selected or not
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                // When CanSelect is false this reads false, but the stored flag is kept. If
                // CanSelect becomes true again, the earlier selection reappears.
                return CanSelect ? _isSelected : false;
            }
            set
            {
                // The setter does not check CanSelect, so the flag can be stored even while the
                // getter masks it.
                this.RaiseAndSetIfChanged(ref _isSelected, value);
            }
        }

        public virtual bool CanSelect
        {
            get { return _canSelect; }
            set { this.RaiseAndSetIfChanged(ref _canSelect, value); }
        }

        public bool HasError
        {
            get { return _hasError; }
            set { this.RaiseAndSetIfChanged(ref _hasError, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { this.RaiseAndSetIfChanged(ref _errorMessage, value); }
        }

        public TreeViewNode()
        {
            _children = new ObservableCollection<TreeViewNode>();
        }

        public TreeViewNode(TreeViewNode parent)
        {
            _parent = parent;
            _children = new ObservableCollection<TreeViewNode>();
        }

        /// <summary>
        /// Branch children are handled by the recursive call, which clears their own flag at its
        /// end. Leaf children are cleared directly. The node passed in is cleared last, so a call
        /// on this node also deselects this node.
        /// </summary>
        public void DeselectChildrenRecursive(TreeViewNode node)
        {
            if (node.HasChildren)
            {
                foreach (var child in node.Children)
                {
                    if (child.HasChildren)
                        DeselectChildrenRecursive(child);
                    else
                        child.IsSelected = false;
                }
            }
            node.IsSelected = false;
        }

        /// <summary>
        /// Called after IsEditing becomes false, overrides should reset the edit control back to the title control
        /// </summary>
        protected virtual void FinishEditing()
        {
        }

        /// <summary>
        /// Checks for ancestor
        /// </summary>
        public virtual bool HasAncestor(TreeViewNode n)
        {
            // The walk starts at this node, so a node counts as its own ancestor. Passing null
            // returns false, because the loop stops before t can equal null.
            for (var t = this; t != null; t = t.Parent)
            {
                if (t == n)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true even when the value was unchanged and no notification was raised.
        /// </summary>
        public bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null) {
            this.RaiseAndSetIfChanged(ref storage, value, propertyName);
            return true;
        }

        /// <summary>Notifies of property changed.</summary>
        public void OnPropertyChanged(string property)
        {
            // Lets callers raise a notification for a computed property such as HasChildren or
            // ShowIcon, which have no setter of their own.
            this.RaisePropertyChanged(property);
        }
    }

    /// <summary>
    /// Both methods yield lazily from a queue, so the tree is walked while the caller enumerates
    /// and is never copied into a list.
    /// </summary>
    public static class TreeViewNodeExtensions
    {
        /// <summary>
        /// Flattens the branches to the root node at same level, into an enumerable
        /// </summary>
        /// <returns>The branches.</returns>
        /// <param name="rootNodes">Root nodes.</param>
        public static IEnumerable<TreeViewNode> FlattenBookmarks(this IEnumerable<TreeViewNode> rootNodes)
        {
            // Every root is queued before any child, so all roots come out first, then level by
            // level. For roots A (with children A1, A2) and B (with child B1) the order is A, B,
            // A1, A2, B1.
            var Q = new Queue<TreeViewNode>();

            foreach (var node in rootNodes)
            {
                Q.Enqueue(node);
            }
            while (Q.Count > 0)
            {
                var node = Q.Dequeue();
                yield return node;

                foreach (var child in node.Children)
                {
                    Q.Enqueue(child);
                }

            }
        }


        /// <summary>
        /// Flattens the specified root node (along with all children) into an enumerable
        /// </summary>
        /// <param name="root">Root.</param>
        public static IEnumerable<TreeViewNode> Flatten(this TreeViewNode root)
        {
            // A leaf yields only itself. Otherwise the subtree is walked breadth-first starting at
            // root, so for A with children A1 and A2 the order is A, A1, A2 followed by their
            // children.
            if (!root.HasChildren)
            {
                yield return root;
            }
            else
            {
                var Q = new Queue<TreeViewNode>();
                Q.Enqueue(root);

                while (Q.Count > 0)
                {
                    var node = Q.Dequeue();
                    yield return node;

                    foreach (var child in node.Children)
                    {
                        Q.Enqueue(child);
                    }

                }
            }
        }



    }
}
