using System;
using System.Globalization;
using System.Windows.Data;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// Makes an automation id from a dialog title, e.g. "Confirmation:Delete Branch".
    /// </summary>
    public class TitleToAutomationIdConverter : IValueConverter
    {
        public string Format { get; set; } = "{0}";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(culture, Format, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
