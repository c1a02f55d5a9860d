/*
 * Turns a list of diff lines into display rows with backgrounds. Each line becomes one TextItem,
 * tinted by its modification kind, with the line itself kept as the item's Source. Empty
 * placeholder lines instead become a blank striped row whose Source is null, and
 * SideBySideDiffViewer relies on that null when it counts real lines.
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
    public class DiffLineToTextItemItemConverter : IValueConverter
    {
        /// <summary>
        /// Opaque tint used for Added lines; the next field is the tint for Removed lines.
        /// </summary>
        private readonly SolidColorBrush _addedColor = new SolidColorBrush(Color.FromArgb(255, 212, 234, 205));
        private readonly SolidColorBrush _removedColor = new SolidColorBrush(Color.FromArgb(255, 240, 214, 214));

        /// <summary>
        /// Gray hatching for placeholder rows. The gradient runs diagonally over a 4×4 px span in
        /// absolute units and repeats. The first tenth of each span is gray and the rest is
        /// transparent, which yields thin repeating diagonal gray stripes.
        /// </summary>
        private readonly LinearGradientBrush _emptyBrush = new LinearGradientBrush
        {
            GradientStops = new GradientStopCollection
            {
                new GradientStop(Color.FromArgb(255, 190, 190, 190), 0.0),
                new GradientStop(Color.FromArgb(255, 190, 190, 190), 0.1),
                new GradientStop(Colors.Transparent, 0.1),
                new GradientStop(Colors.Transparent, 1.0)
            },
            StartPoint = new Point(0, 0),
            EndPoint = new Point(4, 4),
            MappingMode = BrushMappingMode.Absolute,
            SpreadMethod = GradientSpreadMethod.Repeat
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding value must be an IList of IDiffLine; anything else gives UnsetValue, so
            // WPF falls back to the property's default.
            if (!(value is IList<IDiffLine> lines))
            {
                return DependencyProperty.UnsetValue;
            }
            var items = new List<TextItem>();
            // ToArray iterates a snapshot, so the loop enumerates a fixed copy of the list as it
            // stood when the conversion began.
            foreach (var line in lines.ToArray())
            {
                var background = Brushes.Transparent;
                if (line.Modification == DiffModification.Empty)
                {
                    // Placeholder rows show a single space and carry no Source, so line counts
                    // that skip null sources leave them out.
                    items.Add(new TextItem(" ", _emptyBrush, null));
                    continue;
                }
                else if (line.Modification == DiffModification.Removed)
                {
                    background = _removedColor;
                }
                else if (line.Modification == DiffModification.Added)
                {
                    background = _addedColor;
                }
                // Lines that are neither Added nor Removed keep a transparent background.
                items.Add(new TextItem(line.Content, background, line));
            }
            return items;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; ConvertBack throws.
            throw new NotImplementedException();
        }
    }
}
