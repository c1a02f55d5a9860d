/*
 * Outlines the adorned element during a drag with a translucent gray rounded rectangle and a
 * 2-unit gray border, drawn in the adorner layer.
 */
namespace SourceTree.Controls
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class DragOverFolderAdorner : Adorner
    {
        private readonly SolidColorBrush _dragBrush;
        private readonly Pen _dragPen;

        public DragOverFolderAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            _dragBrush = new SolidColorBrush(Colors.Gray)
            {
                Opacity = 0.2
            };
            _dragBrush.Freeze();

            var dragFillBrush = new SolidColorBrush(Colors.Gray);
            dragFillBrush.Freeze();
            _dragPen = new Pen(dragFillBrush, 2);
            // Leaves the overlay out of hit testing so drag and drop events reach the element
            // beneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var rect = new Rect(AdornedElement.RenderSize);
            // Trims 4 units off the right edge, so a 200x24 element gets a 196x24 box.
            rect.Width -= 4;
            drawingContext.DrawRoundedRectangle(_dragBrush, _dragPen, rect, 2, 2);
        }
    }
}
