using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Atlassian.GutenbergTextView;
using SourceTree.Model;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// Gives a hunk's lines to the text view through DiffLineToTextItemItemConverter, each as an IDiffLine added or
    /// removed by its prefix; a line selected in the view (SelectedValuePath IsSelected) selects its hunk line.
    /// </summary>
    public class DiffHunkLinesToTextItemsConverter : IValueConverter
    {
        private readonly DiffLineToTextItemItemConverter _converter = new DiffLineToTextItemItemConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => _converter.Convert((value as IEnumerable<DiffHunkLine>)?.Select(l => (IDiffLine)new HunkDiffLine(l)).ToList(), targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private class HunkDiffLine : IDiffLine
        {
            private readonly DiffHunkLine _line;

            public HunkDiffLine(DiffHunkLine line)
            {
                _line = line;
                Content = line.Line;
                Modification = line.Prefix == '+' ? DiffModification.Added : line.Prefix == '-' ? DiffModification.Removed : DiffModification.None;
            }

            public string Content { get; set; }

            public int Line { get; set; }

            public DiffModification Modification { get; set; }

            public bool IsSelected
            {
                get => _line.IsSelected;
                set => _line.IsSelected = value;
            }
        }
    }
}
