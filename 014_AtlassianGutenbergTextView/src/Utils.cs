/*
 * Walks up the visual tree from an element to the nearest ancestor with the given name and type,
 * returning null when none matches or the start is null.
 */
using System.Windows;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    public class Utils
    {
        public static T FindParent<T>(DependencyObject child, string parentName) where T : DependencyObject
        {
            if (child == null)
                return null;

            T parent = null;

            var parentObject = VisualTreeHelper.GetParent(child);

            while (parentObject != null)
            {

                var parentElement = parentObject as FrameworkElement;
                // Only framework elements carry a name here, so other visual ancestors are passed
                // over and the walk continues.
                if (parentElement != null && parentElement.Name == parentName && parentObject is T)
                {
                    parent = (T) parentObject;
                    break;
                }

                parentObject = VisualTreeHelper.GetParent(parentObject);
            }

            return parent;
        }
    }
}
