/*
 * Inverts a boolean in both directions, so a two-way binding can store the opposite of the
 * target's value. The markup extension creates the converter inline.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToBoolean turns null into false, so null gives true. Strings must be "True"
            // or "False", ignoring case, and other strings throw FormatException. Numbers count as
            // true when they are nonzero.
            var val = System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
            
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);

            return !val;
        }
    }

    public class NegateBooleanConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NegateBooleanConverter();
        }
    }
}
