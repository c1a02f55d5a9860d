/*
 * Groups the typeface, font size and whitespace-marker settings that each TextLine uses to build
 * its formatted text.
 */
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    internal struct LineRenderOptions
    {
        public Typeface Typeface { get; }
        public double FontSize { get; }
        public bool ShowWhitespace { get; }
        /// <summary>
        /// TextLine draws this character in place of each space when ShowWhitespace is on.
        /// </summary>
        public char WhitespaceSpaceChar { get; }

        public LineRenderOptions(Typeface typeface, double fontSize, bool showWhitespace, char whitespaceSpaceChar)
        {
            this.Typeface = typeface;
            this.FontSize = fontSize;
            this.ShowWhitespace = showWhitespace;
            this.WhitespaceSpaceChar = whitespaceSpaceChar;
        }
    }
}
