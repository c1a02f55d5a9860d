/*
 * Holds one line of text as WPF FormattedText, ready to be drawn any number of times into a
 * DrawingContext. The constructor normalizes the content and sets a bounding box from the line
 * index. When ShowWhitespace is on, it also builds a faint overlay string of whitespace markers.
 * Draw paints the background, or the selection color, across the width given by SetWidth, then the
 * text and the overlay.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    /// <summary>
    /// In-memory construct of a line with all necesseary details to be
    /// drawn one or multiple times.
    /// </summary>
    internal class TextLine : IDisposable
    {
        /// <summary>
        /// After construction Content is never null or empty, because empty input becomes a single
        /// space.
        /// </summary>
        public string Content { get; private set; }
        public Rect BoundingBox { get; private set; }
        public Brush Background { get; set; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// Set through SetWidth by FormattedLine; until then it is 0 and the background rectangle
        /// has no width.
        /// </summary>
        double _width;

        #region Static Field Members

        /// <summary>
        /// One brush shared by all lines, created on first use and frozen.
        /// </summary>
        static SolidColorBrush _selectedColorBrush;

        #endregion //Static Field Members

        #region Instance Field Members

        Rect _bgBoundingBox;
        public int LineNumber { get; }

        /// <summary>
        /// Our internal composed text
        /// </summary>
        FormattedText _internalText;

        /// <summary>
        /// Hold our whitespace text, if ShowWhitespace is enabled
        /// </summary>
        FormattedText _whitespaceText;
        readonly LineRenderOptions _textSettings;

        /// <summary>
        /// Content of this length or longer is cut to 65530 characters before FormattedText is
        /// built.
        /// </summary>
        const int _maxGlyphLength = 65535;

        #endregion //Instance Field Members

        #region Instance Methods

        private static SolidColorBrush SelectedColorBrush
        {
            get
            {
                if (_selectedColorBrush == null)
                {
                    _selectedColorBrush =
                        new SolidColorBrush(
                            Color.FromArgb(128, 0, 130, 215));

                    _selectedColorBrush.Freeze();
                }

                return _selectedColorBrush;
            }
        }

        /// <summary>
        /// Creates a new internal text line ready to be drawn
        /// </summary>
        public TextLine(
            string content,
            SolidColorBrush foreground,
            int line,
            LineRenderOptions textSettings)
        {
            Content = content;
            _textSettings = textSettings;
            // if we receive an empty string, make it
            // a space
            if (string.IsNullOrEmpty(Content))
                Content = " ";

            // clamp incoming text length below the maximum glyph
            // length supported by FormattedText
            if (Content.Length >= _maxGlyphLength)
                Content = Content.Substring(0, _maxGlyphLength - 5);

            // create our internal formatted text
            _internalText = new FormattedText(
                Content,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                _textSettings.Typeface,
                _textSettings.FontSize,
                foreground);

            LineNumber = line;
            BoundingBox = new Rect(
                0,
                line * _internalText.Height,
                _internalText.Width,
                _internalText.Height);

            // create the whitespace formatted text
            if (_textSettings.ShowWhitespace)
            {
                // The whitespace brush keeps the foreground's RGB at alpha 64, about a quarter of
                // full opacity.
                _whitespaceColorBrush =
                        new SolidColorBrush(
                            Color.FromArgb(
                                64,
                                foreground.Color.R,
                                foreground.Color.G,
                                foreground.Color.B));
                _whitespaceColorBrush.Freeze();

                // This must come after the brush is created, because the overlay text is built
                // with it.
                GenerateWhitespaceCharacters();
            }
        }

        public void SetWidth(double width)
        {
            this._width = width;
        }

        public void SetForeground(SolidColorBrush brush, int startIndex, int count)
        {
            // The range indexes into Content after normalization, so callers must keep it within
            // the possibly truncated text.
            this._internalText.SetForegroundBrush(brush, startIndex, count);
        }

        private void GenerateWhitespaceCharacters()
        {
            // The overlay has the same length as Content and is drawn at the same origin. Spaces
            // become WhitespaceSpaceChar, tabs become an arrow, and every other character becomes
            // a blank.
            var result = new StringBuilder(Content.Length);

            // Find indentation
            for (int i = 0; i < Content.Length; i++)
            {
                if (Content[i] == ' ')
                    result.Append(_textSettings.WhitespaceSpaceChar);
                else if (Content[i] == '\t')
                    result.Append('→');
                else
                    result.Append(' ');
            }

            _whitespaceText = new FormattedText(
                result.ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                _textSettings.Typeface,
                _textSettings.FontSize,
                _whitespaceColorBrush);
        }

        SolidColorBrush _whitespaceColorBrush;

        /// <summary>
        /// Draws the text and, if present, the whitespace markers
        /// </summary>
        void DrawSlow(Point origin, DrawingContext drawingContext)
        {
            // draw the formatted text
            drawingContext.DrawText(_internalText, origin);

            // draw the whitespace
            if (_whitespaceText != null)
                drawingContext.DrawText(_whitespaceText, origin);
        }

        /// <summary>
        /// Draws a text line into a drawing context
        /// </summary>
        public void Draw(
            DrawingContext drawingContext)
        {
            if (drawingContext == null)
                throw new ArgumentException("drawingContext is null!");

            if (this.Content == null) {
                return;
            }

            Point origin = new Point(
                BoundingBox.TopLeft.X,
                BoundingBox.TopLeft.Y - _internalText.Height);

            if (Background != null)
            {
                this._bgBoundingBox = new Rect(
                    (int)origin.X,
                    (int)origin.Y - 1,
                    (int)_width,
                    (int)_internalText.Height + 1);

                // Selection replaces the background only when Background is set; a line with a
                // null Background shows no highlight even when selected.
                drawingContext.DrawRectangle(
                    IsSelected ? SelectedColorBrush : Background,
                    null,
                    _bgBoundingBox);
            }

            // Text is drawn 2 px higher than the background rectangle's origin.
            var offsetOrigin = new Point(
                BoundingBox.TopLeft.X - 0,
                BoundingBox.TopLeft.Y - _internalText.Height - 2);
            DrawSlow(offsetOrigin, drawingContext);
        }

        /// <summary>
        /// Nothing is released here; the line holds only managed WPF objects.
        /// </summary>
        public void Dispose()
        {

        }

        public override string ToString()
        {
            return Content;
        }

        #endregion //Instance Methods
    }
}
