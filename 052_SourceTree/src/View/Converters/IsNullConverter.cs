/*
 * Returns a boxed bool that says whether the bound value is null, inverted when IsReversed is set.
 * ConvertBack always throws NotSupportedException, so it suits only one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class IsNullConverter : IValueConverter, IReversible
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Example: with IsReversed true, null gives false and any non-null value gives true.
            var goIfNull = IsReversed ? false : true;
            var goIfNotNull = IsReversed ? true : false;
            return value == null ? goIfNull : goIfNotNull;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public bool IsReversed { get; set; } = false;
    }
}
