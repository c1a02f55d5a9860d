using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Utilities
{
    public static class SourceTreeVisualTreeHelper
    {
        /// <summary>
        /// The nearest visual ancestor of type T, or null when there is none.
        /// </summary>
        public static T GetVisualParent<T>(object child) where T : DependencyObject
        {
            var current = child as DependencyObject;
            while (current != null)
            {
                current = VisualTreeHelper.GetParent(current);
                if (current is T parent)
                {
                    return parent;
                }
            }
            return null;
        }
    }
}
