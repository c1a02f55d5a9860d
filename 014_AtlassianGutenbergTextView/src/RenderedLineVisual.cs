using System.Windows;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    /// <summary>
    /// A visual element represent the generated visual of a line of text.
    /// This visual element is a simple concrete class to allow it to be
    /// put into the visual tree.
    /// </summary>
    internal class RenderedLineVisual : DrawingVisual
    {
        /// <summary>
        /// Holds the line data; every RenderText redraws the whole line from it.
        /// </summary>
        private TextLine _text;

        public RenderedLineVisual(TextLine text)
        {
            this._text = text;
            this.RenderText();
        }

        public int LineNumber { get { return _text.LineNumber; } }
        public Rect BoundingBox { get { return _text.BoundingBox; } }

        /// <summary>
        /// Changing the background or foreground does not redraw; call RenderText afterwards.
        /// </summary>
        public void SetBackground(Brush background)
        {
            this._text.Background = background;
        }

        public void SetForeground(SolidColorBrush brush, int startIndex, int count)
        {
            this._text.SetForeground(brush, startIndex, count);
        }

        public void RenderText()
        {
            // RenderOpen discards the previous drawing, so each call fully replaces what is shown.
            DrawingContext context = this.RenderOpen();
            this._text.Draw(context);
            context.Close();
        }

        public override string ToString()
        {
            if (this._text != null)
            {
                return this._text.Content;
            }
            return base.ToString();
        }
    }
}
