/*
 * Converts a numeric value to a WPF GridLength and back, which lets a bound number size a grid row
 * or column. The markup extension creates the converter inline from XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class IntToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed as a double, so the source must supply a boxed double.
            // GridLength(double) gives a pixel-unit length, for example 250.0 becomes 250 pixels.
            var doubleValue = (double)value;
            var gridLength = new GridLength(doubleValue);
            return gridLength;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the numeric part is returned. Whether the length was Star or Auto is lost.
            return ((GridLength)value).Value;
        }
    }
    public class IntToGridLengthConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new IntToGridLengthConverter();
        }
    }
}
