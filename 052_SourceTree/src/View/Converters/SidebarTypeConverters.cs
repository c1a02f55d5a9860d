/*
 * Turns a sidebar node's type into what the sidebar draws for it: whether it is shown, the path of
 * its icon, and a tree item's indent. The two visibility converters share ToVisibility, so in
 * both, IsReversed flips the answer before it is mapped and UseHidden keeps a hidden element's
 * layout space instead of collapsing it. The indent converter takes either a level number or a
 * tree item whose level it counts by walking up the visual tree.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using SourceTree.Model;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// Visible for the highlighted sidebar nodes: the current branch and the current bookmark.
    /// </summary>
    public class SidebarTypeHighlightToVisibilityConverter : IValueConverter
    {
        public SidebarTypeHighlightToVisibilityConverter(bool isReversed, bool useHidden)
        {
            IsReversed = isReversed;
            UseHidden = useHidden;
        }

        public bool IsReversed { get; set; }

        public bool UseHidden { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a SidebarNodeType counts as not highlighted, so with IsReversed
            // set it is shown.
            bool set = value is SidebarNodeType type && (type == SidebarNodeType.CurrentBranch || type == SidebarNodeType.CurrentBookmark);
            // set != IsReversed acts as exclusive or: with IsReversed true, a current branch gives
            // false and is hidden or collapsed.
            return SidebarTypeToVisibilityConverter.ToVisibility(set != IsReversed, UseHidden);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Visible when the node type is one of those the parameter names, e.g. "Branch,CurrentBranch".
    /// </summary>
    public class SidebarTypeToVisibilityConverter : IValueConverter
    {
        public SidebarTypeToVisibilityConverter(bool isReversed, bool useHidden)
        {
            IsReversed = isReversed;
            UseHidden = useHidden;
        }

        public bool IsReversed { get; set; }

        public bool UseHidden { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Commas and spaces both separate names and empty entries are dropped, so "Branch,
            // Tag" gives two names; a null or non-string parameter gives none and nothing matches.
            var names = (parameter as string ?? string.Empty).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Matching uses the enum member's name and is case-sensitive, so the parameter must
            // spell each member exactly as declared.
            bool set = value is SidebarNodeType type && names.Contains(type.ToString());
            return ToVisibility(set != IsReversed, UseHidden);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static Visibility ToVisibility(bool visible, bool useHidden) => visible ? Visibility.Visible : useHidden ? Visibility.Hidden : Visibility.Collapsed;
    }

    /// <summary>
    /// The sidebar icon of a node type.
    /// </summary>
    public class SidebarTypeToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is SidebarNodeType type))
                return null;
            string name;
            // The three branch kinds share one icon and both bookmark kinds share another; any
            // other type returns null, giving no path.
            switch (type)
            {
                case SidebarNodeType.Branch:
                case SidebarNodeType.CurrentBranch:
                case SidebarNodeType.RemoteBranch:
                    name = "branch_small";
                    break;
                case SidebarNodeType.Tag:
                    name = "tag_small";
                    break;
                case SidebarNodeType.Bookmark:
                case SidebarNodeType.CurrentBookmark:
                    name = "bookmark_small";
                    break;
                default:
                    return null;
            }
            return $"pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/{name}@1x.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The left margin of a tree item: 16 pixels for each level it lies below the top.
    /// </summary>
    public class TreeViewItemLevelToIndentConverter : IValueConverter
    {
        private const double IndentPerLevel = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An int is the level itself, a visual element is measured by LevelOf, and anything
            // else is level 0.
            int level = value is int l ? l : value is DependencyObject item ? LevelOf(item) : 0;
            // A double target gets the bare width, e.g. level 2 gives 32; any other target gets a
            // Thickness with only that left margin.
            return targetType == typeof(double) ? (object)(level * IndentPerLevel) : new Thickness(level * IndentPerLevel, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static int LevelOf(DependencyObject item)
        {
            int level = 0;
            // The walk starts at the parent, so the item's own container is not counted; it stops
            // at the enclosing TreeView, so an item under two TreeViewItems gets 2.
            for (var parent = VisualTreeHelper.GetParent(item); parent != null && !(parent is TreeView); parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is TreeViewItem)
                    level++;
            }
            return level;
        }
    }
}
