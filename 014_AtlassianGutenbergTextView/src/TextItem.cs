/*
 * Fixed row of text with a background brush. Source holds the originating object, or null for
 * placeholder rows that line counts skip.
 */
using System.Windows;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    public class TextItem : ITextItem
    {
        public string Text { get; private set; }
        public Brush Background { get; private set; }
        public object Source { get; private set; }
        public TextItem(string text, Brush background, object source)
        {
            this.Text = text;
            this.Background = background;
            this.Source = source;
        }
    }
}
