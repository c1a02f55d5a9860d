/*
 * Marks a drop point under the adorned element with a 2-unit gray line along its bottom edge and a
 * short vertical tick at each end, with no hit testing.
 */
namespace SourceTree.Controls
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class DragOverNodeAdorner : Adorner
    {
        private readonly Pen _dragPen;

        public DragOverNodeAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            var fillBrush = new SolidColorBrush(Colors.Gray);
            fillBrush.Freeze();

            _dragPen = new Pen(fillBrush, 2);
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(AdornedElement.RenderSize);
            // Trims 4 units on the right, so a 200x24 element gets a line from (0,24) to (196,24).
            rect.Width -= 4;

            drawingContext.DrawLine(_dragPen, rect.BottomLeft, rect.BottomRight);
            // Each tick runs from 4 above to 4 below the bottom edge, so half of it extends past
            // the element's bounds.
            drawingContext.DrawLine(
                _dragPen,
                new Point(rect.BottomLeft.X, rect.BottomLeft.Y + 4),
                new Point(rect.BottomLeft.X, rect.BottomLeft.Y - 4));
            drawingContext.DrawLine(
                _dragPen,
                new Point(rect.BottomRight.X, rect.BottomRight.Y + 4),
                new Point(rect.BottomRight.X, rect.BottomRight.Y - 4));
        }
    }
}
