/*
 * Wraps one TextLine with visibility and visual-lifetime state for TextContentLayer.
 * SetVisibleArea resizes the line's box to the viewport width and decides whether the line
 * overlaps the viewport. TextContentLayer then asks visible lines for a visual through
 * GetOrCreateVisual and drops the visuals of hidden ones through RemoveVisual. Selection and
 * viewport changes re-render the existing visual in place rather than creating a new one.
 */
using System.Windows;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    /// <summary>
    /// Manages the visual states of each visible line.
    /// Each formatted line contains TextLine data to generate a visual
    /// element when necesseary.
    /// This layer act as a facade to manipulate the data and the visual.
    /// </summary>
    internal class FormattedLine
    {
        private readonly TextLine _textLine;

        public bool Visible { get; private set; }
        public string Content { get { return this._textLine.Content; } }
        public Rect BoundingBox { get; private set; }
        public RenderedLineVisual Visual { get; private set; }

        public bool IsValidLine { get; set; }

        public bool IsSelected
        {
            get { return this._textLine.IsSelected; }
            set
            {
                this._textLine.IsSelected = value;
                // A selection change redraws at once so the highlight appears; with no visual yet,
                // the new state is picked up when the visual is first created.
                this.Visual?.RenderText();
            }
        }

        public FormattedLine(TextLine text)
        {
            this._textLine = text;
            // The initial width is a fixed 900 until the first SetVisibleArea call replaces it
            // with the viewport width.
            this.BoundingBox = new Rect(
                this._textLine.BoundingBox.X,
                this._textLine.BoundingBox.Y,
                900,
                this._textLine.BoundingBox.Height);
        }

        public void SetVisibleArea(Rect visibleArea)
        {
            // An empty viewport hides the line and leaves its box and the TextLine width
            // untouched.
            if (visibleArea == Rect.Empty)
            {
                this.Visible = false;
                return;
            }
            this.BoundingBox = new Rect(
                this.BoundingBox.X,
                this.BoundingBox.Y,
                visibleArea.Width,
                this.BoundingBox.Height);
            // The TextLine uses this width for its background rectangle, so highlights span the
            // whole viewport rather than just the text.
            this._textLine.SetWidth(visibleArea.Width);
            // A line counts as visible only if it overlaps the viewport by more than 0.01 px. For
            // example, with a box from y 100 to 116 and a viewport starting at 116, the bottom 116
            // is below 116.01, so the line is hidden.
            if (this.BoundingBox.Bottom < visibleArea.Top + 0.01
                || this.BoundingBox.Top > visibleArea.Bottom - 0.01)
            {
                this.Visible = false;
            }
            else
            {
                this.Visible = true;
                // This redraw lets an existing visual pick up the new background width.
                this.Visual?.RenderText();
            }
        }

        public Visual GetOrCreateVisual()
        {
            if (this.Visual == null)
            {
                // A RenderedLineVisual draws itself in its constructor, so a newly created visual
                // is ready to show.
                this.Visual = new RenderedLineVisual(this._textLine);
            }
            return this.Visual;
        }

        public void RemoveVisual()
        {
            // Only the reference is dropped; detaching the visual from the visual tree is left to
            // TextContentLayer.
            this.Visual = null;
        }

        public override string ToString()
        {
            if (this._textLine != null)
            {
                return this._textLine.Content;
            }
            return base.ToString();
        }
    }
}
