/*
 * Gives a canvas a desired size that covers its children: each child is measured unbounded, and
 * the largest left-plus-width and top-plus-height become the result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Atlassian.GutenbergTextView
{
    public class CanvasAutoSize : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            // Infinite space lets each child report its natural size rather than one limited by
            // the constraint.
            var size = new Size(double.PositiveInfinity, double.PositiveInfinity);

            double height = 0;
            double width = 0;

            foreach (UIElement child in this.InternalChildren)
            {
                if (child == null)
                    continue;

                child.Measure(size);
                var left = GetLeft(child);
                var top = GetTop(child);
                left += child.DesiredSize.Width;
                top += child.DesiredSize.Height;

                // Example: children at left 10 with width 50 and at left 40 with width 30 give
                // width 60.
                width = width < left ? left : width;
                height = height < top ? top : height;
            }

            var desiredSize = new Size { Height = height, Width = width };
            return desiredSize;
        }
    }
}
