/*
 * Describes read-only text paired with the WPF brush painted behind it.
 */
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    public interface ITextItem
    {
        string Text { get; }

        Brush Background { get; }
    }
}
