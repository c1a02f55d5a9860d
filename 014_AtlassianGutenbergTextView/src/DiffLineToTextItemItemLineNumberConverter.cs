/*
 * Builds the line-number column for a diff view, producing one TextItem per diff line in the same
 * order. Lines with a negative Line value get empty text, while others get their number
 * left-aligned in a four-character field. Every item keeps its diff line as Source and has a
 * transparent background.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    public class DiffLineToTextItemItemLineNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Accepts any IEnumerable of IDiffLine; any other value yields UnsetValue.
            if (!(value is IEnumerable<IDiffLine> lines))
            {
                return DependencyProperty.UnsetValue;
            }
            var items = new List<TextItem>();
            foreach (var line in lines.ToArray())
            {
                var background = Brushes.Transparent;
                // A negative Line marks a row with no number to show, so it gets empty text but
                // still takes a slot so rows stay aligned.
                if (line.Line < 0)
                {
                    items.Add(new TextItem("", background, line));
                }
                else
                {
                    // PadRight(4) left-aligns the number, so 7 becomes "7   " and 1234 stays as
                    // is; numbers longer than four digits are not truncated.
                    items.Add(new TextItem(line.Line.ToString().PadRight(4), background, line));
                }
            }
            return items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
