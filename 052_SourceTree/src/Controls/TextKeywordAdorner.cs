/*
 * Outlines a span of characters in a TextBox with a translucent green rectangle drawn in the
 * adorner layer above it. The constructor stores the span's start index and length. OnRender takes
 * the union of the character rectangles at the start and end indices.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace SourceTree.Controls
{
    public class TextKeywordAdorner : Adorner
    {
        private TextBox _adornedTextBox;
        private int _keywordIndex = 0;
        private int _keywordLength = 0;

        public TextKeywordAdorner(TextBox adornedElement, int keywordIndex, int keywordLength)
            : base(adornedElement)
        {
            _adornedTextBox = adornedElement;
            _keywordIndex = keywordIndex;
            _keywordLength = keywordLength;

            // Freezing the shared static pen and brush lets every instance reuse them without
            // change tracking.
            if (!_outlinePen.IsFrozen)
            {
                _outlinePen.Freeze();
            }

            if (!_outlineBrush.IsFrozen)
            {
                _outlineBrush.Freeze();
            }

            // Clicks and other mouse input pass through to the TextBox underneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var startRect = _adornedTextBox.GetRectFromCharacterIndex(_keywordIndex);
            var endRect = _adornedTextBox.GetRectFromCharacterIndex(_keywordIndex + _keywordLength);

            var rect = Rect.Union(startRect, endRect);
            drawingContext.DrawRectangle(_outlineBrush, _outlinePen, rect);
        }

        private static Pen _outlinePen =
            new Pen(new SolidColorBrush(Color.FromArgb(128, 148, 216, 88)), 1.0);

        private static SolidColorBrush _outlineBrush =
            new SolidColorBrush(Color.FromArgb(32, 113, 196, 31));
    }
}
